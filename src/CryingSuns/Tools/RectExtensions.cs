using UnityEngine;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Extensions of rectangles.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// A random point of the rectangle.
        /// </summary>
        public static Vector2 ERandomPosition(this Rect _rect)
        {
            // Draws from Unity's shared random state; the edges of the rectangle can be returned.
            return new Vector2(Random.Range(_rect.xMin, _rect.xMax), Random.Range(_rect.yMin, _rect.yMax));
        }
    }
}
