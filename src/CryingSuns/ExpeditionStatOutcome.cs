/*
 * Three grades ordered Bad, Medium, Great, so their integer values rise with quality.
 */
namespace CryingSuns
{
    public enum ExpeditionStatOutcome
    {
        Bad,
        Medium,
        Great
    }
}
