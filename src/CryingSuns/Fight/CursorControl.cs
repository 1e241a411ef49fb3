using UnityEngine;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Test helper that places the mouse cursor, as a player would, for the play-mode scene tests.
    /// </summary>
    public static class CursorControl
    {
        /// <summary>Moves the cursor to that point of the game's window (screen pixels, origin bottom-left).</summary>
        public static void SetLocalCursorPos(Vector2 _position)
        {
            // The position is given in screen pixels of the game window.
            Input.MoveMouse(_position);
        }
    }
}
