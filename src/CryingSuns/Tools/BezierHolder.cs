/*
 * Pairs a Bezier curve with a separately stored length value.
 */
namespace CryingSuns.Tools
{
    public struct BezierHolder
    {
        public Bezier bezier;
        public float  bezierLength;
    }
}
