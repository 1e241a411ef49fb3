/*
 * Base class for an officer's timed action in one battleship room. While the room has a critical
 * effect, the action becomes a repair: the timer, the delay and the timed action all redirect to
 * the battleship state's repair timer and to clearing that effect. Otherwise, subclasses supply
 * the room action through the virtual members. Update re-evaluates readiness on each call while a
 * battlefield exists.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public abstract class OfficerAction
    {
        public abstract BattleshipRoom BattleshipRoom { get; }

        protected DeployableOfficer officer;
        protected bool isInitialized;

        float actionTimer = 0;

        /// <summary>
        /// The officer is ready only when its own room needs no repair, its linked dock is not
        /// recovering from a critical, and the hull has no damages critical effect.
        /// </summary>
        public bool IsReady => !MustRepair && !officer.LinkedDock.IsRecoveringFromCritical && !HasHullDamages;
        public bool HasHullDamages => officer.BattleshipStateForFight != null && officer.BattleshipStateForFight.HasCriticalEffect(CriticalEffectType.damages, BattleshipRoom.Hull);
        public bool MustRepair => officer.BattleshipStateForFight != null && officer.BattleshipStateForFight.HasCriticalEffect(null, BattleshipRoom);

        public virtual bool HasAutoAction => MustRepair;

        /// <summary>
        /// Time before officer's action is available again. If officer's action must be repaired, return total repair time
        /// </summary>
        public float ActionTimer
        {
            // While a repair is pending, both get and set go to the room's repair timer in the
            // battleship state, and the local actionTimer is left untouched.
            get => MustRepair ? officer.BattleshipStateForFight.GetRepairTimerForRoom(BattleshipRoom) : actionTimer;
            set
            {
                if (MustRepair)
                    officer.BattleshipStateForFight.SetRepairTimerForRoom(BattleshipRoom, value);
                else
                    actionTimer = value;
            }
        }

        public OfficerAction(DeployableOfficer _officer)
        {
            officer = _officer;
        }

        public float GetActionDelay()
        {
            // During a repair, the delay is the officer's repair time instead of the room's action
            // delay.
            if (MustRepair)
                return officer.RepairTime;

            return GetRoomActionDelay();
        }

        /// <summary>
        /// In the base class, CanDoRoomAction is false and HasAutoAction equals MustRepair, so
        /// without overrides only repairs are timed actions.
        /// </summary>
        public bool CanDoTimedAction() => MustRepair || CanDoRoomAction();
        // Virtual for unitTests
        public virtual bool CanDoRoomAction() => false;
        public virtual float GetRoomActionDelay() => 0;
        public virtual void DoRoomAutoAction() { }

        public void DoTimedAction()
        {
            // Nothing happens without a battleship state or a battlefield. A pending repair takes
            // priority, and clearing the critical effect ends repair mode.
            if (officer.BattleshipStateForFight != null && Battlefield.HasInstance)
            {
                if (MustRepair)
                    officer.BattleshipStateForFight.RemoveCriticalEffect(null, BattleshipRoom);
                else if (HasAutoAction)
                    DoRoomAutoAction();
            }
        }

        public virtual void OnOfficerReady()
        {
        }

        public virtual void OnOfficerNotReady()
        {
        }

        public void RefreshReadyness()
        {
            // The hooks run on every call, not only when readiness changes, so OnOfficerReady
            // repeats each Update while the officer stays ready. isInitialized records the latest
            // result.
            if (IsReady)
            {
                OnOfficerReady();
                isInitialized = true;
            }
            else
            {
                OnOfficerNotReady();
                isInitialized = false;
            }
        }

        public virtual void Update(float _time)
        {
            if (Battlefield.HasInstance)
            {
                RefreshReadyness();
            }
        }
    }
}
