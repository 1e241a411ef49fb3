namespace CryingSuns
{
    /// <summary>
    /// Names of PlayMaker states and events that the code uses.
    /// </summary>
    public static class MagicPlaymakerNames
    {
        // States
        public const string MainMusic = "MainMusic";

        // Events of the root scene's fsm
        public const string restartGame = "restartGame";
        /// <summary>
        /// These strings must match the names in the FSM exactly, since a mismatch is not caught at
        /// compile time.
        /// </summary>
        public const string returnToMenu = "returnToMenu";
    }
}
