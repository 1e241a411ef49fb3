/*
 * Presents a battleship weapon as a deployable unit, backed by a Weapon built from its
 * definition's data. Deploying sets the weapon's source to its team's deploy cell and registers it
 * with the battlefield. Undeploying clears the source, resets the timer and unregisters it. Timer
 * and delay come from the weapon's readiness. Each StartFiringAt listens for one outcome, a
 * projectile being created or firing being canceled, and either one removes both subscriptions.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    public class DeployableWeapon : Deployable<BattleshipWeaponState>, ISelectable, IBattleshipWeapon
    {
        public Weapon Weapon { get; private set; }
        public WeaponData WeaponData { get; private set; }
        public WeaponViz WeaponViz { get; private set; }

        public event UnityAction<ISelectable> OnSelectionChanged;
        private bool selected;
        bool ISelectable.Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    if (OnSelectionChanged != null) OnSelectionChanged(this);
                }
            }
        }

        public event UnityAction<ISelectable> OnHasActionPendingChanged;
        public bool HasPendingAction
        {
            get { return hasPendingAction; }
            set
            {
                if (value != hasPendingAction)
                {
                    hasPendingAction = value;
                    if (OnHasActionPendingChanged != null) OnHasActionPendingChanged(this);
                }
            }
        }

        public bool IsSelectable
        {
            // Unlike squadrons, a weapon can be selected only once its dock has fully deployed.
            get { return LinkedDock != null && LinkedDock.State == DockState.deployed; }
        }

        public override float ActionDelay
        {
            get { return Weapon.FullReadynessDuration; }
        }

        public override float ActionTimer
        {
            // Reports elapsed charge time. For example, with 8 seconds to be fully ready and 3
            // left, the timer reads 5. The timer is driven by the weapon, so setting it only fails
            // an assertion.
            get { return Weapon.FullReadynessDuration - Weapon.TimeLeft; }
            protected set { Assert.IsTrue(false, "should not happen"); }
        }

        public float FireBySecond
        {
            get { return Weapon.FireBySecond; }
        }
        public float BaseFireBySecond
        {
            get { return Weapon.baseFireBySeconds; }
        }

        private bool hasPendingAction;

        public IFleetMember Owner
        {
            get;
            private set;
        }

        public void SetOwner(IFleetMember _fleetMember)
        {
            // The constructor passes Owner while it is still null, so the owner reaches the weapon
            // only through this call.
            Owner = _fleetMember;
            Weapon.SetOwner(Owner);
        }
        public override void ResetTimer()
        {
            Weapon.ResetTimer();
        }

        public DeployableWeapon(BattleshipWeaponState _state) : base(_state)
        {
            WeaponData = _state.GetDefinition().WeaponData;
            WeaponViz = _state.GetDefinition().WeaponViz;
            Weapon = new Weapon(WeaponData, Owner, null, this);
        }

        public bool HasPersistantDamage()
        {
            return WeaponData.ProjectileData.HasSpawnedDOT();
        }

        public bool IsBoosted { get { return Weapon != null && Weapon.IsBoosted; } }
        public bool IsDown { get { return Weapon != null && Weapon.IsDown; } }

        public override Sprite GetIcon()
        {
            return DeployableState.GetDefinition().Icon;
        }

        protected override void DeployForFight()
        {
            var cell = Battlefield.Instance.GetDeployCell(DeployableState.Team);
            Weapon.source = cell;

            if (Battlefield.HasInstance)
            {
                Battlefield.Instance.WeaponUnDeployed(Weapon);
                Battlefield.Instance.WeaponDeployed(Weapon);
            }
            // Gives the weapon its own child randomizer from the battlefield for working out its
            // area pattern.
            Weapon.InitComputedGabarit(Battlefield.Instance.randomizer.CreateChild(-1));
        }

        public bool HasAreaOfEffect()
        {
            // A weapon has an area effect when its pattern covers more than one cell.
            return WeaponData.ProjectileData.gabarit.CellCount > 1;
        }

        protected override void UnDeployFightSpecifics()
        {
            // Clearing the source and the timer means a redeployed weapon starts charging from
            // empty.
            Weapon.source = null;
            ResetTimer();
            if (Battlefield.HasInstance)
                Battlefield.Instance.WeaponUnDeployed(Weapon);
        }

        public void StartFiringAt(HexCell _cell)
        {
            Weapon.OnProjectileCreated += OnProjectileCreatedCb;
            Weapon.OnFiringCanceled += OnFiringCanceledCb;
            // Only the player's weapons mark their target cell.
            if (Team == PlayerStatus.Team.player)
            {
                _cell.ToggleTargetWithWeapon(Weapon, true);
            }
            Weapon.StartFiring(_cell, true);
        }

        private void OnProjectileCreatedCb(Weapon _weapon, Projectile _projectile)
        {
            // The subscriptions are removed before the sound plays, so a later shot needs a new
            // StartFiringAt to be heard.
            CleanupProjectileFireDelegates();
            Tools.Audio.WwiseEventLinks.TriggerContextualLink(DeployableState.GetDefinition(), "weapon");
        }

        private void OnFiringCanceledCb(Weapon _weapon)
        {
            CleanupProjectileFireDelegates();
        }

        private void CleanupProjectileFireDelegates()
        {
            Weapon.OnProjectileCreated -= OnProjectileCreatedCb;
            Weapon.OnFiringCanceled -= OnFiringCanceledCb;
        }

        public override bool HasAction()
        {
            return true;
        }

        public override void Update(float _time)
        {
            // ShouldUpdate decides whether the weapon charges this frame.
            if (ShouldUpdate())
            {
                Weapon.Update(_time);
            }
        }

        public override void CleanAfterFight()
        {
            base.CleanAfterFight();
            // The inherited cleanup does not cover the weapon's own timer, so it is reset here as
            // well.
            Weapon.ResetTimer();
        }

        public override void InstantCharge()
        {
            Weapon.InstantCharge();
        }

        public BattleshipWeaponDefinition GetDefinition()
        {
            return DeployableState.GetDefinition();
        }
    }
}
