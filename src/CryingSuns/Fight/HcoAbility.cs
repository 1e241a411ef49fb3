/*
 * Base class for abilities on a hex cell object, built around a charge timer that Update raises
 * from zero to TimerDuration. Kind decides what a full timer does. Status abilities activate and
 * stop charging while active, Action abilities call Act and start over, and Passive ones never
 * charge. Subclasses override the duration, speed factor, reset condition, Act and the
 * added/removed hooks. OnAbilityAdded runs from this base constructor, before any subclass
 * constructor body, and activation changes go out through OnAbilityActivationChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    public abstract class HcoAbility
    {
        private HcoAbilityKind kind;
        protected HcoAbilityName abilityName;
        private float timer;
        private bool isActive;
        protected HexCellObject hco;

        public event UnityAction<HcoAbility> OnAbilityActivationChanged;

        public HcoAbilityKind Kind => kind;
        public HcoAbilityName AbilityName => abilityName;
        /// <summary>
        /// This ratio only makes sense when a subclass sets a positive duration, e.g. 3 of 6
        /// seconds gives 0.5.
        /// </summary>
        public float TimerPercent => timer / TimerDuration;

        public virtual bool TimerIsActive => true;
        public virtual float TimerDuration => -1;
        public virtual float TimerSpeedFactor => 1;

        public bool IsActive => isActive;
        public bool IsStateActive => kind == HcoAbilityKind.Status && isActive;
        public HexCellObject AbilityOwner => hco;

        public HcoAbility(HcoAbilityKind _type, HcoAbilityName _name, HexCellObject _self)
        {
            kind = _type;
            hco = _self;
            abilityName = _name;
            // Running the hook here gives every subclass setup at construction; hco and
            // abilityName are already set, but nothing a subclass constructor body assigns is.
            OnAbilityAdded();
        }

        public bool TryActivate()
        {
            if (!IsActive)
            {
                Activate();
                return true;
            }
            return false;
        }
        public bool TryDeactivate()
        {
            if (IsActive)
            {
                Deactivate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each tick charges the timer unless the ability is Passive, an active Status, on a
        /// deactivated owner, or has its timer off. It then resets if ShouldResetTimer holds, and
        /// otherwise acts on a full timer. Charging is scaled by TimerSpeedFactor and capped at
        /// TimerDuration: duration 5, timer 4.8, delta 0.5 and factor 1 give 5.
        /// </summary>
        public virtual void Update(float _deltaTime)
        {
            // TIMER PASSING
            if (kind != HcoAbilityKind.Passive && !IsStateActive && !hco.IsDeactivated && TimerIsActive)
                timer = Math.Min(timer + _deltaTime * TimerSpeedFactor, TimerDuration);

            // RESET TIMER
            if (ShouldResetTimer())
            {
                ResetTimer();
            }
            // DO STUFF WHEN TIMER ENDED
            else if (timer >= TimerDuration)
            {
                // A full Status timer turns the ability on. Activate pins the timer at full, and
                // charging is skipped while the ability stays active.
                if (kind == HcoAbilityKind.Status && !isActive)
                {
                    TryActivate();
                }
                else if (kind == HcoAbilityKind.Action && CanAct())
                {
                    // An Action waits at full charge until CanAct allows it, then fires once and
                    // charges again from zero.
                    Act();
                    ResetTimer();
                }
            }
        }

        protected virtual bool CanAct()
        {
            // Actions fire only while the battle runs at normal or fast speed.
            return Battlefield.IsPlayingNormalSpeed || Battlefield.IsFastForward;
        }


        protected virtual void OnAbilityAdded() { }
        protected virtual void OnAbilityRemoved() { }

        protected void ResetTimer()
        {
            // Deactivate also zeroes the timer and notifies listeners, so resetting an active
            // ability ends it.
            timer = 0;
            if (isActive)
            {
                Deactivate();
            }
        }

        protected virtual bool ShouldResetTimer()
        {
            // By default the timer is held at zero on every tick the owner stays deactivated.
            return hco.IsDeactivated;
        }

        protected virtual void Act()
        {
        }

        protected virtual void Activate()
        {
            isActive = true;
            // Starting at full charge keeps timer >= TimerDuration, so a Status ability stays on
            // until a reset or deactivation.
            timer = TimerDuration;
            NotifyOnActivationChange();
        }

        protected virtual void Deactivate()
        {
            isActive = false;
            timer = 0;
            NotifyOnActivationChange();
        }

        private void NotifyOnActivationChange()
        {
            OnAbilityActivationChanged?.Invoke(this);
        }
    }
}
