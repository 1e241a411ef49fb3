/*
 * Four cell risk kinds, numbered 0 to 3, with Skirmish first.
 */
namespace CryingSuns.Fight
{
    public enum CellRiskType
    {
        Skirmish,
        Ranged,
        DOT,
        Other
    }
}
