/*
 * Six formation kinds, numbered 0 to 5; allAtCenter is the default.
 */
namespace CryingSuns.Fight
{
    public enum SquadronFormationType
    {
        allAtCenter,
        arrowhead,
        grid,
        hexa,
        line,
        circle
    }
}
