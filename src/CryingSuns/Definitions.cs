/*
 * Holds one reference to each content database as a ScriptableObject asset, exposed through
 * read-only properties, plus a shop price list. Callers reach a database either by its typed
 * property or by a DatabaseType value. A DatabaseType value is resolved by reflection, matching
 * the enum member's name to a public instance property name. HasDatabase, Find and GetDatabaseType
 * build on that lookup: each walks the DatabaseType values in declaration order and stops at the
 * first present database that matches.
 */
using CryingSuns.Achievements;
using CryingSuns.Dialogs;
using CryingSuns.Events;
using CryingSuns.Expedition;
using CryingSuns.Fight;
using CryingSuns.Outcomes;
using CryingSuns.Space;
using CryingSuns.Tools;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    [CreateAssetMenu(menuName = "Crying Suns/Definitions/Databases/Definitions Holder", fileName = "Definitions")]
    public class Definitions : ScriptableObject
    {
        /// <summary>
        /// Only public instance members are searched, so the lookup sees the properties and never
        /// the private serialized fields behind them. GetProperty without IgnoreCase also makes the
        /// name match case-sensitive.
        /// </summary>
        private const BindingFlags BINDINGS = BindingFlags.Instance | BindingFlags.Public;

        #region PUBLIC            
        #region public Generic databases
        /// <summary>
        /// The property names below are what a DatabaseType member must spell exactly to be reached
        /// through GetDatabase.
        /// </summary>
        [Header("Generic Databases")]
        [SerializeField] BattleshipDatabase battleships;
        public BattleshipDatabase Battleships => battleships;

        [SerializeField] BattleshipWeaponDatabase battleshipWeapons;
        public BattleshipWeaponDatabase BattleshipWeapons => battleshipWeapons;

        [SerializeField] DialogDatabase dialogs;
        public DialogDatabase Dialogs => dialogs;

        [SerializeField] EventDatabase events;
        public EventDatabase Events => events;

        [SerializeField] FightDatabase fightConfigurations;
        public FightDatabase FightConfigurations => fightConfigurations;

        [SerializeField] OfficerDatabase officers;
        public OfficerDatabase Officers => officers;

        [SerializeField] OutcomeDatabase outcomes;
        public OutcomeDatabase Outcomes => outcomes;

        [SerializeField] PrefabDatabase prefabs;
        public PrefabDatabase Prefabs => prefabs;

        [SerializeField] SquadronDatabase squadrons;
        public SquadronDatabase Squadrons => squadrons;

        [SerializeField] SystemAmbianceDatabase systemAmbiances;
        public SystemAmbianceDatabase SystemAmbiances => systemAmbiances;

        [SerializeField] AiConfigDatabase aiConfigs;
        public AiConfigDatabase AiConfigs => aiConfigs;

        [SerializeField] TagFilterDatabase tagFilters;
        public TagFilterDatabase TagFilters => tagFilters;

        [SerializeField] ShopDatabase shops;
        public ShopDatabase Shops => shops;

        [SerializeField] BattlegroundDatabase battlegrounds;
        public BattlegroundDatabase Battlegrounds => battlegrounds;

        [SerializeField] EnvironmentDatabase environments;
        public EnvironmentDatabase Environments => environments;

        [SerializeField] AuxiliarySystemDatabase auxiliarySystems;
        public AuxiliarySystemDatabase AuxiliarySystems => auxiliarySystems;

        [SerializeField] ExpeditionModifierDatabase expeditionModifiers;
        public ExpeditionModifierDatabase ExpeditionModifiers => expeditionModifiers;

        [SerializeField] BossSuperPowerDatabase bossSuperPower;
        public BossSuperPowerDatabase BossSuperPower => bossSuperPower;

        [SerializeField] AchievementDatabase achievements;
        public AchievementDatabase Achievements => achievements;
        #endregion public Generic databases

        #region the rest
        [Header("Other Definitions")]

        [SerializeField] Shop priceList;
        public Shop PriceList => priceList;

        #endregion the rest

        /// <summary>
        /// Resolves _type by name, so a member named Battleships would read the Battleships
        /// property. A missing property fails an assertion, and the result stays null. A null field
        /// also fails an assertion. A database of another type fails a third assertion and comes
        /// back null through the as cast.
        /// </summary>
        public T GetDatabase<T>(DatabaseType _type) where T : GenericDefinition
        {
            Type myType = typeof(Definitions);
            T result = null;
            PropertyInfo p = myType.GetProperty(_type.ToString(), BINDINGS);
            if (p == null)
            {
                // Because of the surrounding check, the message string is only built once the
                // lookup has already failed.
                Assert.IsNotNull(p, "This type of database is not recognized : " + _type.ToString());
            }
            else
            {
                var val = p.GetValue(this);
                if (val == null)
                {
                    Assert.IsNotNull(val, $"Database is null for type {_type} on Definitions holder \"{this}");
                }
                if (!(val is T))
                {
                    Assert.IsTrue(val is T, $"Generic Type parameter is wrong for type {_type} on Definitions holder \"{this}\", Generic Type parameter was {typeof(T)} database was {val}");
                }
                result = val as T;
            }
            return result;
        }
        /// <summary>
        /// Asks for the common base type so callers can use the abstract database API without
        /// knowing the entry type.
        /// </summary>
        public GenericDatabase GetDatabase(DatabaseType _type)
        {
            return GetDatabase<GenericDatabase>(_type);
        }
        /// <summary>
        /// Unlike GetDatabase, this never asserts. It returns false both for an enum member with no
        /// matching property and for an unassigned field, which lets the scans below skip those
        /// values.
        /// </summary>
        public bool HasDatabase(DatabaseType _type)
        {
            Type myType = typeof(Definitions);
            var val = myType.GetProperty(_type.ToString(), BINDINGS);
            return val != default && val.GetValue(this) != null;
        }

        /// <summary>
        /// Returns the first database, in enum declaration order, whose entry list holds _def, and
        /// sets _index to its position there. If no database holds it, the result is
        /// DatabaseType.none and _index stays -1. A definition listed in two databases is reported
        /// only for the earlier enum value.
        /// </summary>
        public DatabaseType Find(GenericDefinition _def, out int _index)
        {
            DatabaseType type = DatabaseType.none;
            _index = -1;
            foreach (DatabaseType t in Enum.GetValues(typeof(DatabaseType)))
            {
                if (HasDatabase(t))
                {
                    _index = GetDatabase(t).GetDefinitionIndex(_def);
                    if (_index >= 0)
                    {
                        type = t;
                        break;
                    }
                }
            }
            return type;
        }
        /// <summary>
        /// Matches by type, not by membership. It reads the first generic argument of each present
        /// database's direct base class and compares it to _def's exact runtime type, so a subclass
        /// of the entry type does not match. This relies on each present database deriving directly
        /// from a generic base such as GenericDatabase&lt;T&gt;; otherwise generics has no element
        /// 0.
        /// </summary>
        public DatabaseType GetDatabaseType(GenericDefinition _def)
        {
            DatabaseType type = DatabaseType.none;
            foreach (DatabaseType t in Enum.GetValues(typeof(DatabaseType)))
            {
                if (HasDatabase(t))
                {
                    var db = GetDatabase(t);
                    var dbT = db.GetType();
                    var parent = dbT.BaseType;
                    var generics = parent.GetGenericArguments();
                    var definitionT = _def.GetType();
                    if (generics[0] == definitionT)
                    {
                        type = t;
                        break;
                    }
                }
            }
            return type;
        }
        #endregion PUBLIC

    }

}
