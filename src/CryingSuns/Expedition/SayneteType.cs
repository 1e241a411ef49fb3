/*
 * Expedition scene kinds with explicit values: artefacts use 1 to 5 and predicaments use 101 to
 * 106.
 */
namespace CryingSuns.Expedition
{
    public enum SayneteType
    {
        /// <summary>
        /// No member is 0, so a default-initialized SayneteType holds a value not named here.
        /// </summary>
        ArtefactCryopod = 1,
        ArtefactAirbase = 2,
        ArtefactTurret = 3,
        ArtefactRefinery = 4,
        ArtefactBattleship = 5,
        PredicamentAmbushSoldiers = 101,
        PredicamentAmbushMonsters = 102,
        PredicamentSandworm = 103,
        PredicamentRobot = 104,
        PredicamentFlyingMonster = 105,
        PredicamentTornado = 106,
    }
}
