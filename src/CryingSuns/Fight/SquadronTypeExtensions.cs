/*
 * Holds the rules and assets tied to each squadron type. A fixed strength table drives
 * StrongAgainst and, through it, OddsAgainst. Icons are loaded from prefabs whose names are built
 * from the lowercased enum name. ToDestructionSizeCoef gives each type a size factor for its
 * destruction.
 */
using CryingSuns.Fight;

using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    public static class SquadronTypeExtensions
    {
        /// <summary>
        /// Frigate beats fighter, fighter beats drone and drone beats frigate, and all three beat
        /// cruiser. Cruiser beats none, and unlisted types also return false.
        /// </summary>
        public static bool StrongAgainst(this SquadronType _currentSquadronType, SquadronType _otherSquadronType)
        {
            switch (_currentSquadronType)
            {
                case SquadronType.frigate:
                    return _otherSquadronType == SquadronType.fighter
                        || _otherSquadronType == SquadronType.cruiser;
                case SquadronType.drone:
                    return _otherSquadronType == SquadronType.frigate
                        || _otherSquadronType == SquadronType.cruiser;
                case SquadronType.fighter:
                    return _otherSquadronType == SquadronType.drone
                        || _otherSquadronType == SquadronType.cruiser;
                case SquadronType.cruiser:
                    return false;
                default:
                    return false;
            }
        }

        public static GameObject IconGameObject(this SquadronType _currentSquadronType)
        {
            // The prefab name is the lowercased enum name plus "-type-icon", for example
            // "drone-type-icon" for drone.
            return GameConfig.ProdDefinitions.Prefabs.GetGameObject(_currentSquadronType.ToString().ToLower() + "-type-icon");
        }
        public static Sprite IconSprite(this SquadronType _currentSquadronType)
        {
            // Requires the icon prefab to carry an Image component, and reads the sprite from it.
            return GameConfig.ProdDefinitions.Prefabs.GetGameObject(_currentSquadronType.ToString().ToLower() + "-type-icon").GetComponent<Image>().sprite; ;
        }

        /// <summary>
        /// The strength table has no mutual pairs, so at most one branch can match. For example,
        /// cruiser against frigate returns weak, and the same type on both sides returns neutral.
        /// </summary>
        public static SquadronOdds OddsAgainst(this SquadronType _currentSquadronType, SquadronType _otherSquadronType)
        {
            if (_currentSquadronType.StrongAgainst(_otherSquadronType))
            {
                return SquadronOdds.positive;
            }
            else if (_otherSquadronType.StrongAgainst(_currentSquadronType))
            {
                return SquadronOdds.weak;
            }
            return SquadronOdds.neutral;
        }

        public static float ToDestructionSizeCoef(this SquadronType _squadronType)
        {
            switch (_squadronType)
            {
                case SquadronType.cruiser:
                    return 3f;
                case SquadronType.drone:
                    return 1f;
                case SquadronType.fighter:
                    return 1.5f;
                case SquadronType.frigate:
                    return 2.2f;
            }
            // Any type not handled above logs a warning and falls back to a factor of 1.
            Debug.LogWarning("Unkown Squadron type :" + _squadronType.ToString());
            return 1f;
        }
    }
}
