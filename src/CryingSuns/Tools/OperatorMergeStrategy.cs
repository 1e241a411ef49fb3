/*
 * Two merge strategy options, MinMax and MulPlus, valued 0 and 1.
 */
namespace CryingSuns.Tools
{
    public enum OperatorMergeStrategy
    {
        MinMax,
        MulPlus,
    }
}
