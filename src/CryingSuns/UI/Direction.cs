/*
 * Each member is a distinct power of two, so combinations made with bitwise OR stay unambiguous.
 */
namespace CryingSuns.UI
{
    public enum Direction
    {
        Top    = 1,
        Left   = 2,
        Center = 4,
        Middle = 8,
        Right  = 16,
        Bottom = 32
    }
}
