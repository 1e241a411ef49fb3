namespace CryingSuns.UI
{
    /// <summary>
    /// Each corner or side value combines one vertical and one horizontal Direction flag. Default
    /// has none.
    /// </summary>
    public enum Positionning
    {
        Default = 0,
        TopLeft = (int)(Direction.Top | Direction.Left),
        TopCenter = (int)(Direction.Top | Direction.Center),
        TopRight = (int)(Direction.Top | Direction.Right),

        MiddleLeft = (int)(Direction.Middle | Direction.Left),
        /// <summary>
        /// The order of the OR does not matter.
        /// </summary>
        MiddleCenter = (int)(Direction.Center | Direction.Middle),
        MiddleRight = (int)(Direction.Middle | Direction.Right),

        BottomLeft = (int)(Direction.Bottom | Direction.Left),
        BottomCenter = (int)(Direction.Bottom | Direction.Center),
        BottomRight = (int)(Direction.Bottom | Direction.Right),

        // The side of the panel anchored to its target: a panel on the top is anchored by its bottom, and so on.
        BottomAnchored = (int)Direction.Top,
        /// <summary>
        /// The anchored values hold a single flag, so no combined value equals them.
        /// </summary>
        RightAnchored = (int)Direction.Left,
        MiddleHorizontalAnchored = (int)Direction.Center,
        MiddleVerticalAnchored = (int)Direction.Middle
    }
}
