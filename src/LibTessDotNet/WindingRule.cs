/*
 * Winding rules that decide which regions count as inside, valued 0 to 4.
 */
namespace LibTessDotNet
{
    public enum WindingRule
    {
        EvenOdd = 0,
        NonZero = 1,
        Positive = 2,
        Negative = 3,
        AbsGeqTwo = 4
    }
}
