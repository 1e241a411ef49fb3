/*
 * Presents an officer as a unit that can be deployed to a ship room during a fight. On deploy it
 * picks an officer action class from the dock's type and sends its timer, delay, readiness and
 * per-frame updates to that action. Life is stored in the officer state. Changing it raises
 * OnLifeChanged with the difference and puts the officer out of combat at zero or below. Criticals
 * on the officer take off a configured amount of life. When the state goes out of combat, the
 * officer asks for its own removal only if the state reports it has died.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Expedition;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    public class DeployableOfficer : Deployable<OfficerState>, IOfficer
    {
        public float RepairTime
        {
            get
            {
                OfficerConfiguration config = GameConfig.Configuration.OfficerConfiguration;
                // A specialist with the speedUpCriticalRepair ability scales the configured repair
                // time by its factor. For example, a time of 10 with a factor of 0.5 gives 5.
                // Every other officer uses the plain time.
                return OfficerAbilityType == OfficerAbilityType.speedUpCriticalRepair
                    ? config.CriticalRepairTime * config.SpecialistOfficerCriticalRepairTimeFactor
                    : config.CriticalRepairTime;
            }
        }

        public Tools.ModifiableAttributes<OfficerAttributes> Attributes
        {
            get { return attributes; }
        }

        public override float ActionSpeedFactor
        {
            // The constructor sets ActionSpeed's base value to 1, so with no modifiers the
            // inherited factor passes through unchanged.
            get { return base.ActionSpeedFactor * Attributes.GetValue(OfficerAttributes.ActionSpeed); }
        }

        public override string Name
        {
            get
            {
                string name = base.Name;
                if (DeployableState.Damaged)
                    name += " (bleeding)";
                return name;
            }
        }

        public event UnityAction<IOfficer, float> OnLifeChanged;

        public bool Dead
        {
            get { return DeployableState.IsOutOfCombat; }
        }

        public OfficerAbilityType OfficerAbilityType
        {
            get { return DeployableState.GetDefinition().OfficerAbillity; }
        }

        public override float ActionDelay
        {
            // There is no action while the officer is not deployed, so the delay and timer read 0
            // and the timer setter drops the value.
            get { return officerAction == null ? 0 : officerAction.GetActionDelay(); }
        }

        public override bool HasAutoAction
        {
            get { return officerAction != null && officerAction.HasAutoAction; }
        }

        public override float ActionTimer
        {
            get { return officerAction == null ? 0 : officerAction.ActionTimer; }
            protected set
            {
                if (officerAction != null)
                    officerAction.ActionTimer = value;
            }
        }

        /// <summary>
        /// DeployUnit looks up LinkedDock.dockType here. Only these three support dock types can
        /// take an officer; any other type makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<DockType, Type> officerActions = new Dictionary<DockType, Type>
        {
            {DockType.supportHull, typeof (OfficerActionOnHullRoom)},
            {DockType.supportSquadron, typeof (OfficerActionOnSquadronRoom)},
            {DockType.supportWeapon, typeof (OfficerActionOnWeaponRoom)}
        };

        private Tools.ModifiableAttributes<OfficerAttributes> attributes = new Tools.ModifiableAttributes<OfficerAttributes>();

        private OfficerAction officerAction;

        public DeployableOfficer(OfficerState _state) : base(_state)
        {
            Attributes.SetBaseValue(OfficerAttributes.ActionSpeed, 1);
            // The handler removes itself once the officer has died, so removal is requested at
            // most once.
            DeployableState.OnOutOfCombat += RemoveDeployable;
        }

        public OfficerJob Job
        {
            get { return DeployableState.Job; }
        }

        public bool Damaged
        {
            get { return DeployableState.Damaged; }
        }

        public List<OfficerSkill> Skills
        {
            get { return DeployableState.Skills; }
        }

        public float Life
        {
            get { return DeployableState.Life; }
            private set
            {
                if (DeployableState.Life != value)
                {
                    // Holds the old life, so the event gets new minus old. For example, going from
                    // 30 to 20 reports -10. Setting the same value raises nothing.
                    float delta = DeployableState.Life;
                    DeployableState.Life = value;
                    if (OnLifeChanged != null)
                    {
                        OnLifeChanged(this, DeployableState.Life - delta);
                    }
                    // Listeners see the life change before the state is put out of combat.
                    if (DeployableState.Life <= 0f)
                    {
                        DeployableState.SetOutOfCombat();
                    }
                }
            }
        }

        public float LifeMax
        {
            get
            {
                if (DeployableState.IsOutOfCombat) return 0;
                // An out-of-combat officer has a cap of 0. Otherwise a damaged officer is capped
                // at HurtLife and a healthy one at FullLife.
                return DeployableState.Damaged ? HurtLife : FullLife;
            }
        }

        public float HurtLife
        {
            get { return GetDefinition().HurtLife; }
        }

        public float FullLife
        {
            get { return GetDefinition().FullLife; }
        }

        private bool hovered;

        public override bool Hovered
        {
            get { return hovered; }
            set
            {
                if (hovered != value)
                {
                    hovered = value;
                    ((IHoverable)DeployableState).Hovered = value;
                    TriggerOnHoveredChanged();
                }
            }
        }

        public override bool CanDoTimedAction()
        {
            return officerAction != null && officerAction.CanDoTimedAction();
        }

        public override void DoTimedAction()
        {
            if (officerAction != null)
                officerAction.DoTimedAction();
        }

        public override void CleanAfterFight()
        {
            base.CleanAfterFight();
            ResetTimer();
            Attributes.ClearModifiers();
            // Modifiers are cleared before refilling. An officer still out of combat has a LifeMax
            // of 0 and so stays at 0.
            Life = LifeMax;
        }

        public void RemoveDeployable(FleetUnitState _state)
        {
            // Going out of combat alone does not remove the officer; only a state that reports
            // death does.
            if (DeployableState.HasDied)
            {
                DeployableShouldBeRemoved();
                DeployableState.OnOutOfCombat -= RemoveDeployable;
            }
        }

        public override Sprite GetIcon()
        {
            return DeployableState.GetDefinition().Icon;
        }

        public override bool HasAction()
        {
            // Officers never take a direct order, unlike squadrons and weapons, which return true.
            return false;
        }

        public OfficerDefinition GetDefinition()
        {
            return DeployableState.GetDefinition();
        }

        public override void DeployUnit()
        {
            base.DeployUnit();
            Type type = officerActions[LinkedDock.dockType];
            // The old action is told the officer is no longer ready before it is replaced, so the
            // room it served stops counting on it.
            if (officerAction != null)
                officerAction.OnOfficerNotReady();
            // Built by reflection, so each mapped action class needs a constructor that accepts
            // this officer as its only argument.
            officerAction = (OfficerAction)Activator.CreateInstance(type, new object[] { this });
            officerAction.RefreshReadyness();
        }

        public override bool StartUnDeployingUnit()
        {
            // Expects DeployUnit to have created the action. Returning true means undeploying
            // finishes at once, with no travel to wait for.
            officerAction.OnOfficerNotReady();
            officerAction = null;
            return true;
        }

        public override void Update(float _time)
        {
            base.Update(_time);
            if (officerAction != null)
            {
                officerAction.Update(_time);
            }
        }

        public override void OnRecoveringFromCriticalChanged()
        {
            // A room leaving or entering recovery from a critical can change whether the action is
            // ready.
            if (officerAction != null)
                officerAction.RefreshReadyness();
        }

        public void ReactToCritical(CriticalEffect effect)
        {
            // Goes through the Life setter, so the loss raises OnLifeChanged and can put the
            // officer out of combat.
            Life -= GameConfig.Configuration.OfficerConfiguration.OfficerHealthLostByCritics;
        }
    }
}
