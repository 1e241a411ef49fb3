namespace CryingSuns.UI
{
    public enum Positionning
    {
        Default = 0,
        TopLeft = (int)(Direction.Top | Direction.Left),
        TopCenter = (int)(Direction.Top | Direction.Center),
        TopRight = (int)(Direction.Top | Direction.Right),

        MiddleLeft = (int)(Direction.Middle | Direction.Left),
        MiddleCenter = (int)(Direction.Center | Direction.Middle),
        MiddleRight = (int)(Direction.Middle | Direction.Right),

        BottomLeft = (int)(Direction.Bottom | Direction.Left),
        BottomCenter = (int)(Direction.Bottom | Direction.Center),
        BottomRight = (int)(Direction.Bottom | Direction.Right)
    }
}
