/*
 * Three levels of job fit, from Nonexistent at 0 to Perfect at 2.
 */
namespace CryingSuns.Expedition
{
    public enum JobAdequation
    {
        Nonexistent,
        Partial,
        Perfect
    }
}
