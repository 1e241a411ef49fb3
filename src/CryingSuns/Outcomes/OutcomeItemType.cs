/*
 * Lists the kinds of outcome item. Its extension methods sort the kinds into groups (resource,
 * squadron, officer, stackable, icon source) and turn a kind into a per-unit scrap value from the
 * shop configuration. Every group test compares with ==, so a value that combines several flags
 * matches no group. All members are powers of two except Fuel, which is 0.
 */
using System;

using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Outcomes
{
    [Flags]
    public enum OutcomeItemType
    {
        Commando = 1,
        Fuel = 0,
        Scrap = 4,

        BattleshipWeapon = 8,
        Squadron = 16,
        WreckSquadron = 32,
        HealSquadron = 64,
        Officer = 128,
        HurtOfficer = 256,
        KillOfficer = 512,
        AuxiliarySystem = 1024,
        Upgrade = 2048,

        Fight = 4096,
        Event = 8192,

        HullChange = 16384,
        AlertChange = 32768,
        Quest = 65536,
        ScrapStolen = 131072,
        HealOfficer = 262144,
    }

    public static class OutcomeItemTypeExtensions
    {
        /// <summary>
        /// Builds the translation key from the member name, e.g. Scrap gives cs.outcome.type.Scrap,
        /// so renaming a member changes its key.
        /// </summary>
        public static string I8nName(this OutcomeItemType _type)
        {
            return i18n.t("cs.outcome.type." + _type.ToString());
        }


        /// <summary>
        /// Returns the worth of one unit in scrap. Gains are positive; wrecks, injuries, kills and
        /// alert rises are negative. Shop prices use the local _sector, which is 1, and only Fight
        /// uses _sectorNumber.
        /// </summary>
        public static float EquivalentScrapValue(this OutcomeItemType _type, int _sectorNumber = 1 )
        {
            ShopConfiguration shopConfig = GameConfig.Configuration.ShopConfiguration;
            int _sector = 1;
            float _return = 0;
            switch (_type)
            {
                // Every member has its own case, so this is reached only by values that match no
                // single member, such as combined flags.
                default: throw new Exception("unkown outcom item type" + _type.ToString() + ", impossible to convert to scrap value");
                case OutcomeItemType.Fuel: _return = shopConfig.FuelCost; break;
                case OutcomeItemType.Scrap: case OutcomeItemType.ScrapStolen: _return = 1; break;
                case OutcomeItemType.Commando: _return = shopConfig.CommandoCost; break;

                case OutcomeItemType.HullChange: _return = shopConfig.BattleshipRepairCost; break;
                case OutcomeItemType.Officer: _return = shopConfig.GetOfficerPrice(_sector); break;
                case OutcomeItemType.Squadron: _return = shopConfig.GetSquadronPrice(_sector); break;
                case OutcomeItemType.WreckSquadron: _return = -shopConfig.SquadronRepairCost; break;
                case OutcomeItemType.HealSquadron: _return = shopConfig.SquadronRepairCost; break;
                case OutcomeItemType.HurtOfficer: _return = -shopConfig.OfficerHealCost; break;
                case OutcomeItemType.KillOfficer: _return = -shopConfig.GetOfficerPrice(_sector); break;
                case OutcomeItemType.HealOfficer: _return = shopConfig.OfficerHealCost; break;
                case OutcomeItemType.BattleshipWeapon: _return = shopConfig.GetBattleshipWeaponPrice(_sector); break;
                case OutcomeItemType.AuxiliarySystem: _return = shopConfig.GetAuxiliarySystemPrice(_sector); break;
                case OutcomeItemType.AlertChange: _return = -shopConfig.TurnScrapEquivalence; break;
                
                case OutcomeItemType.Quest: _return = 0; break;
                // Event leaves the starting value of 0.
                case OutcomeItemType.Event: break;
                // Fight is valued as the average scrap equivalent of the tag filter whose id
                // RunState.GetFightOutcomeId returns for the sector.
                case OutcomeItemType.Fight: string _fightKey = RunState.GetFightOutcomeId(_sectorNumber); _return = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _fightKey).Filter.GetScrapEquivalentAverage(); break;

                // After the assertion fails this returns 0;
                // OutcomeItemGenerator.AverageEquivalentScrapValue handles Upgrade before it
                // reaches this method.
                case OutcomeItemType.Upgrade: _return = 0; UnityEngine.Assertions.Assert.IsTrue(false, "Scrap value for Upgrade OutcomeItem cannot be computed without the type of upgrade"); break; // must be computed in the generator
            }
            return _return;
        }

        public static bool IsSquadron(this OutcomeItemType _type)
        {
            return _type == OutcomeItemType.Squadron
                || _type == OutcomeItemType.WreckSquadron
                || _type == OutcomeItemType.HealSquadron;
        }
        public static bool IsOfficer(this OutcomeItemType _type)
        {
            return _type == OutcomeItemType.Officer
                 || _type == OutcomeItemType.HurtOfficer
                 || _type == OutcomeItemType.KillOfficer
                 || _type == OutcomeItemType.HealOfficer;
        }
        public static bool IsResource(this OutcomeItemType _type)
        {
            return _type == OutcomeItemType.Fuel
                || _type == OutcomeItemType.Commando
                || _type == OutcomeItemType.Scrap;
        }
        /// <summary>
        /// Maps exactly the three IsResource kinds to a ResourceType and returns null for every
        /// other kind.
        /// </summary>
        public static ResourceType? ToResourceType(this OutcomeItemType _type)
        {
            switch(_type)
            {
                case OutcomeItemType.Commando: return ResourceType.Commando;
                case OutcomeItemType.Fuel: return ResourceType.Fuel;
                case OutcomeItemType.Scrap: return ResourceType.Scrap;
                default: return null;
            }
        }

        // shown with item icon in outcome popup
        public static bool IsInPrefabDatabase(this OutcomeItemType _type)
        {
            return _type.IsResource()
                || _type == OutcomeItemType.Upgrade
                || _type == OutcomeItemType.AlertChange
                || _type == OutcomeItemType.Quest
                || _type == OutcomeItemType.HullChange
                || _type == OutcomeItemType.ScrapStolen;
        }

        // provide a summary content description
        public static bool NeedSummaryContent(this OutcomeItemType _type)
        {
            return _type != OutcomeItemType.Fight 
                && _type != OutcomeItemType.Event;
        }

        /// <summary>
        /// These are the kinds whose icon comes from their definition. The set shares no member
        /// with IsInPrefabDatabase.
        /// </summary>
        public static bool HasDefinitionWithIcon(this OutcomeItemType _type)
        {
            return _type == OutcomeItemType.Squadron
                || _type == OutcomeItemType.WreckSquadron
                || _type == OutcomeItemType.Officer
                || _type == OutcomeItemType.HurtOfficer
                || _type == OutcomeItemType.KillOfficer
                || _type == OutcomeItemType.AuxiliarySystem
                || _type == OutcomeItemType.BattleshipWeapon
                || _type == OutcomeItemType.HealOfficer
                || _type == OutcomeItemType.HealSquadron;
        }

        // Has definition or defined in prefab database
        public static bool HasIcon(this OutcomeItemType _type)
        {
            // Only Fight and Event get false here, since every other kind is in one of the two
            // groups.
            return _type.HasDefinitionWithIcon()
                || _type.IsInPrefabDatabase();
        }

        /// <summary>
        /// The stackable kinds are exactly Fuel, Commando, Scrap, HullChange, AlertChange, Quest
        /// and ScrapStolen. A new member counts as stackable unless it is added to this list.
        /// </summary>
        public static bool IsStackable(this OutcomeItemType _type)
        {
            return _type != OutcomeItemType.Squadron
                && _type != OutcomeItemType.WreckSquadron
                && _type != OutcomeItemType.HealSquadron
                && _type != OutcomeItemType.Officer
                && _type != OutcomeItemType.HurtOfficer
                && _type != OutcomeItemType.KillOfficer
                && _type != OutcomeItemType.HealOfficer
                && _type != OutcomeItemType.BattleshipWeapon
                && _type != OutcomeItemType.AuxiliarySystem
                && _type != OutcomeItemType.Upgrade
                && _type != OutcomeItemType.Fight
                && _type != OutcomeItemType.Event;
        }
    }
}
