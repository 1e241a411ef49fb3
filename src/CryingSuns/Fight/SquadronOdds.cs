/*
 * Odds valued -1, 0 and 1, so the sign gives the direction and neutral is the default.
 */
namespace CryingSuns.Fight
{
    public enum SquadronOdds
    {
        weak = -1,
        neutral = 0,
        positive = 1
    }
}
