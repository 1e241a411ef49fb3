/*
 * Authored setup for one fight on a 14 by 10 grid. It holds a forced reward, an AI configuration
 * id, a tag filter for the enemy battleship, reinforcements, starting squadrons for both sides and
 * a battleground id. The enemy battleship is chosen by a filtered GameConfig query, narrowed by
 * faction. The AI configuration and battleground are resolved by id, and only the battleground is
 * cached. Static helpers check whether a grid coordinate is free of battleship parts and of
 * squadrons already placed in configuration lists.
 */
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using CryingSuns.Fight.AI;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "defaultFightConfig", menuName = "Crying Suns/Definitions/Fight")]
    public class FightDefinition : GenericDefinition
    {
        public const int GRID_HEIGHT = 10;
        public const int GRID_WIDTH = 14;

        [Multiline]
        public string debugDescription = null;

        [SerializeField, GenericDatabaseId(DatabaseType.Outcomes, requiredReference: true)] private string forcedRewardId;
        public string ForcedRewardId => forcedRewardId;

        [SerializeField, GenericDatabaseId(DatabaseType.AiConfigs, requiredReference: true), Tooltip("readonly: Will be overrided by the fightConfig Ai.")]
        private string aiConfigurationId;

        public AIConfig AiConfiguration
        {
            get
            {
                // A null or empty id means no AI. That is asserted to be allowed only in confined
                // mode, and null is returned.
                if (aiConfigurationId == "" || aiConfigurationId == null)
                {
                    Assert.IsTrue(RootScene.GameInConfinedMode, "Passive Ai is only allowed in confined mode.");
                    return null;
                }
                return GameConfig.GetDefinition<AIConfig>(DatabaseType.AiConfigs, aiConfigurationId, _source: this);
            }
        }

        [Header("Enemy")]
        [SerializeField, TagFilter(DatabaseType.Battleships)] private string enemyBattleshipDefinitionFilter;

        public string GetBattleshipDefinitionIdFromFaction(SeededRandomizer _randomizer, string _faction = null)
        {
            string filter = enemyBattleshipDefinitionFilter;
            // An explicit faction argument takes precedence over the fight's own "faction" tag.
            string faction = _faction != null ? _faction : GetTagValue("faction");
            if (faction != null)
                filter = $"({filter}) && (faction={faction} || !faction)";

            var def = GameConfig.GetDefinitionFromFilter<BattleshipDefinition>(DatabaseType.Battleships, filter, _randomizer, this);
            Assert.IsTrue(def != null, $"Unable to find enemy battleship from faction: \" {_faction}\" and filter {filter} for fight def {this}");
            // If nothing matches, the assert fires and the method returns null instead of an id.
            return def != null ? def.Id : null;
        }

        [SerializeField] public List<SquadronReinforcement> enemySquadronReinforcements;
        public List<SquadronConfiguration> enemySquadronsAtStart;

        [Header("Player")]
        public List<SquadronConfiguration> playerSquadronsAtStart;

        [Header("Battleground")]
        [SerializeField, GenericDatabaseId(DatabaseType.Battlegrounds, requiredReference: true)] string battlegroundDefinitionId;
        BattlegroundDefinition battlegroundDefinition = null;

        public BattlegroundDefinition BattlegroundDefinition
        {
            get
            {
                // An empty id returns null without touching the cached value.
                if (string.IsNullOrEmpty(battlegroundDefinitionId))
                    return null;

                // The battleground is resolved on the first access only, and later accesses reuse
                // the cached definition.
                if (battlegroundDefinition == null)
                    battlegroundDefinition = GameConfig.GetDefinition<BattlegroundDefinition>(DatabaseType.Battlegrounds, battlegroundDefinitionId, _source: this);
                return battlegroundDefinition;
            }
        }

        private void Awake()
        {
            // Clearing the cache when the asset wakes forces the next access to resolve the id
            // again.
            battlegroundDefinition = null;
        }

        private static bool CheckCoordsAvailabilibity(Coords _coords, List<SquadronConfiguration> _enemySquadrons, List<SquadronConfiguration> _playerSquadrons, List<SquadronConfiguration> _tempSquadrons)
        {
            bool isAvailable = true;
            // This reads the live battlefield grid, so it needs Battlefield.Instance. The type
            // comparison is exact, so only HcoBattleshipPart itself blocks the cell, not a
            // subclass of it.
            foreach (var occupant in Battlefield.Instance.HexGrid.GetCellAt(_coords).GetOccupants())
            {
                if (occupant.GetType() == typeof(HcoBattleshipPart))
                {
                    isAvailable = false;
                    break;
                }
            }

            if (isAvailable)
            {
                // A coordinate is available only if none of the three squadron lists already uses
                // it.
                isAvailable &= CheckCoordsAvailabilityInList(_coords, _enemySquadrons);
                isAvailable &= CheckCoordsAvailabilityInList(_coords, _playerSquadrons);
                isAvailable &= CheckCoordsAvailabilityInList(_coords, _tempSquadrons);
            }

            return isAvailable;
        }

        private static bool CheckCoordsAvailabilityInList(Coords _coords, List<SquadronConfiguration> _listToCheck)
        {
            bool isAvailable = true;
            // A null or empty list never blocks a coordinate.
            if (_listToCheck != null && _listToCheck.Count > 0)
            {
                foreach (var squadron in _listToCheck)
                {
                    if (squadron.squadronCoords == _coords)
                    {
                        isAvailable = false;
                        break;
                    }
                }
            }

            return isAvailable;
        }
    }
}
