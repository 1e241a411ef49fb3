/*
 * Base state for a unit that belongs to a battleship. It holds the unit's database key, a link to
 * the owning ship and an out-of-combat flag. SetOutOfCombat and Restore flip the flag and raise
 * the matching event. Subclasses must override GetGenericDefinition to supply their configuration
 * entry.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus
{
    public abstract class FleetUnitState : IBattleshipProp, ITeamed
    {
        [SerializeField]
        private string id;
        /// <summary>
        /// This link is skipped by serialization, so it must be set again after the unit is loaded.
        /// </summary>
        [NonSerialized]
        public BattleshipState battleship;
        public string Id => id;
        public BattleshipState Battleship => battleship;
        public bool IsOutOfCombat { get; private set; }
        /// <summary>
        /// Falls back to none when no ship is linked, for example after deserialization.
        /// </summary>
        public Team Team => Battleship == null ? Team.none : Battleship.Team;

        public event UnityAction<FleetUnitState> OnOutOfCombat;
        public event UnityAction<FleetUnitState> OnBackToCombat;

        public FleetUnitState(string _key, BattleshipState _battleshipState)
        {
            Assert.IsFalse(string.IsNullOrEmpty(_key), "A Fleet unit state should have a valid key");
            id = _key;
            battleship = _battleshipState;
            IsOutOfCombat = false;
        }
        public virtual void SetOutOfCombat()
        {
            // The flag is set before the event fires, so listeners see the new state.
            IsOutOfCombat = true;
            OnOutOfCombat?.Invoke(this);
        }
        public PrefabDefinition GetTierIconPrefab()
        {
            // Depends on a subclass override, because the base GetGenericDefinition returns null.
            return GetGenericDefinition().GetTierIconPrefab();
        }

        public virtual GenericDefinition GetGenericDefinition()
        {
            Assert.IsTrue(false, "Trying to get definition of " + this);
            return null;
        }

        public virtual void Restore()
        {
            IsOutOfCombat = false;
            OnBackToCombat?.Invoke(this);
        }
    }
}
