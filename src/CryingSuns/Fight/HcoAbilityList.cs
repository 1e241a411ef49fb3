/*
 * Keeps the abilities of one hex cell object and gives lookups by ability name over them.
 * AddAbilityType looks up the concrete class for a name in a fixed table and creates it by
 * reflection with the owner as its only constructor argument. It then relays the new ability's
 * activation-changed event through this list's own event. Lookups scan the list in insertion order
 * and act on the first ability with a matching name. Update forwards the frame's delta time to
 * each ability in that same order.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Events;


namespace CryingSuns.Fight
{
    public class HcoAbilityList
    {
        #region Members

        /// <summary>
        /// Owner shared by the list and every ability it creates, since each one is built with this
        /// object as its constructor argument.
        /// </summary>
        private          HexCellObject hco      = default;
        public  readonly List<HcoAbility> abilities = new List<HcoAbility>();

        /// <summary>
        /// AddAbilityType indexes this table directly, so a name missing from it throws
        /// KeyNotFoundException. Each mapped class needs a public constructor taking a single
        /// HexCellObject for Activator.CreateInstance to find.
        /// </summary>
        public readonly Dictionary<HcoAbilityName, Type> abilityTypeToAbilityClass = new Dictionary<HcoAbilityName, Type>()
        {
            { HcoAbilityName.ShieldGenerator  , typeof(HcoAbilityShieldGenerator)},
            { HcoAbilityName.Stealth          , typeof(HcoAbilityStealth)},
            { HcoAbilityName.Regen            , typeof(HcoAbilityRegen)},
            { HcoAbilityName.Kamikaze         , typeof(HcoAbilityKamikaze)},
            { HcoAbilityName.Decoy            , typeof(HcoAbilityDecoy)},
            { HcoAbilityName.Stasis           , typeof(HcoAbilityStasis)},
            { HcoAbilityName.Nano             , typeof(HcoAbilityNano)},
            { HcoAbilityName.Guerilla         , typeof(HcoAbilityGuerilla)},
            { HcoAbilityName.StealthEmp       , typeof(HcoAbilityStealthEmp)},
            { HcoAbilityName.SuperStealth     , typeof(HcoAbilitySuperStealth)},
            { HcoAbilityName.Mago             , typeof(HcoAbilityMago)},
            { HcoAbilityName.Bull             , typeof(HcoAbilityBull)},
            { HcoAbilityName.SuperLongRange   , typeof(HcoAbilitySuperLongRange)},
            { HcoAbilityName.Replicant        , typeof(HcoAbilityReplicant)},
            { HcoAbilityName.BasicTechnology  , typeof(HcoAbilityBasicTechnology)},
            { HcoAbilityName.ScrapStealer     , typeof(HcoAbilityScrapStealer)},
            { HcoAbilityName.AutoShield       , typeof(HcoAbilityAutoShield)},
            { HcoAbilityName.TeleportEmp      , typeof(HcoAbilityTeleportEmp)},
            { HcoAbilityName.Recycling        , typeof(HcoAbilityRecycling)}
        };

        #endregion


        #region events

        /// <summary>
        /// Raised whenever any contained ability raises its own activation-changed event, so
        /// listeners subscribe once here instead of to every ability.
        /// </summary>
        public event UnityAction<HcoAbility> OnAbilityActivationChanged = default;

        #endregion


        #region properties

        /// <summary>
        /// Holds the last non-passive ability added, or null if none has been added. Adding a
        /// second non-passive ability replaces the first here, although both stay in the list.
        /// </summary>
        public HcoAbility TimedAbility { get; private set; }

        #endregion


        #region Init

        public HcoAbilityList(HexCellObject _hco)
            => this.hco = _hco;

        /// <summary>
        /// No duplicate check is made. Adding the same name twice stores two instances, and every
        /// name-based lookup below only ever reaches the first.
        /// </summary>
        public HcoAbility AddAbilityType(HcoAbilityName _typeToAdd)
        {
            var ability = (HcoAbility)Activator.CreateInstance(
                this.abilityTypeToAbilityClass[_typeToAdd], this.hco);

            // The relay is subscribed once per ability and never removed by this class, so the
            // ability keeps the list reachable for as long as it lives.
            ability.OnAbilityActivationChanged += this.OnAbilityActivationChangedCb;

            this.abilities.Add(ability);

            // Both Action and Status kinds pass this test. For example, Mago (Action) and Stealth
            // (Status) each become TimedAbility when added.
            if (ability.Kind != HcoAbilityKind.Passive)
                this.TimedAbility = ability;

            return ability;
        }

        #endregion


        #region Helpers

        public bool Has(HcoAbilityName _type)
        {
            foreach (var ability in abilities)
                if (ability.AbilityName == _type)
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the first match's state, and false when no ability has the name, so "absent" and
        /// "inactive" both read as false.
        /// </summary>
        public bool IsActive(HcoAbilityName _type)
        {
            foreach (var ability in abilities)
                if (ability.AbilityName == _type)
                    return ability.IsActive; 
            
            return false;
        }

        /// <summary>
        /// The result is whatever TryActivate returns on the first ability with this name, or false
        /// if none matches.
        /// </summary>
        public bool Activate(HcoAbilityName _abilityName)
        {
            foreach (var ability in this.abilities)
            {
                if (ability.AbilityName == _abilityName)
                    return ability.TryActivate();
            }
            return false;
        }

        public HcoAbility GetAbility(HcoAbilityName _abilityName)
        {
            foreach (var ability in this.abilities)
            {
                if (ability.AbilityName == _abilityName)
                    return ability;
            }

            return null;
        }

        /// <summary>
        /// Calls TryDeactivate on every ability and ignores each result.
        /// </summary>
        public void DeactivateAllAbilities()
        {
            foreach (var ability in this.abilities)
                ability.TryDeactivate();
        }

        public bool Deactivate(HcoAbilityName _abilityName)
        {
            foreach (var ability in this.abilities)
            {
                if (ability.AbilityName == _abilityName)
                    return ability.TryDeactivate();
            }

            return false;
        }

        public bool Contains(HcoAbilityName _abilityName)
        {
            foreach (var ability in this.abilities)
                if (ability.AbilityName == _abilityName)
                    return true;

            return false;
        }

        public void Update(float _deltaTime)
        {
            foreach (var ability in this.abilities)
                ability.Update(_deltaTime);
        }

        #endregion


        #region Events

        /// <summary>
        /// Relays the ability's own event argument unchanged. With no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        private void OnAbilityActivationChangedCb(HcoAbility _ability)
        {
            this.OnAbilityActivationChanged?.Invoke(_ability);
        }

        #endregion
    }
}
