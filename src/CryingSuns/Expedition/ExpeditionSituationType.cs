/*
 * Five expedition situation kinds, numbered 0 to 4 as listed.
 */
namespace CryingSuns.Expedition
{
    public enum ExpeditionSituationType
    {
        Treasure,
        Danger,
        Artefact,
        Predicament,
        Final
    }
}
