/*
 * Links a squadron's stored state to its battlefield object, an HcoSquadron. While the squadron is
 * not deployed, moves only record a destination cell, and stats and life come from the definition
 * and state. Once it is on the grid in a fight, they are taken from the live squadron instead.
 * DeployForFight creates or reuses that squadron, places it and subscribes to its events, passing
 * selection, hover, life and pending-action changes on as this object's own.
 * UnDeployFightSpecifics removes those subscriptions. Undeploying is asynchronous: the squadron
 * flies the safest path back to its team's deploy cell and finishes when it reaches the dock. A
 * destination the player sets on or away from that cell starts undeploying or redeploying through
 * the linked dock.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    public class DeployableSquadron : Deployable<SquadronState>, IMovable, IWithPosition, ISelectable, ISquadron
    {
        public event UnityAction<ISquadron, float> OnLifeChanged;
        public event UnityAction<ISelectable> OnSelectionChanged;
        public event UnityAction<ISelectable> OnHasActionPendingChanged;

        /// <summary>
        /// Created by the first DeployForFight and kept across undeploys so a redeploy reuses it.
        /// CleanAfterFight drops it.
        /// </summary>
        private HcoSquadron squadron;
        public HcoSquadron Squadron
        {
            get { return squadron; }
        }

        public SquadronType Type
        {
            get { return GetDefinition().Type; }
        }

        public SquadronDefinition GetDefinition()
        {
            return DeployableState.GetDefinition();
        }

        public float WreckedLife
        {
            get { return DeployableState.WreckedLife; }
        }

        public bool HasLinkedDock
        {
            get { return LinkedDock != null; }
        }

        public float Speed
        {
            // Speed and both DPS values come from the live squadron only while it is deployed,
            // otherwise from the definition. The Base variants always read the definition.
            get { return HasSquadronDeployed ? Squadron.Speed : GetDefinition().Speed; }
        }
        public float BaseSpeed
        {
            get { return GetDefinition().Speed; }
        }

        public float SkirmishDps
        {
            get { return HasSquadronDeployed ? Squadron.SkirmishDps : BaseSkirmishDps; }
        }
        public float BaseSkirmishDps
        {
            get { return GetDefinition().SkirmishDps; }
        }

        public float RangedDps
        {
            get { return HasSquadronDeployed ? Squadron.RangedDps : BaseRangedDps; }
        }
        public float BaseRangedDps
        {
            get { return GetDefinition().BaseRangedDps; }
        }

        public float RangedDamage
        {
            get { return GetDefinition().RangedWeapon.ProjectileData.damages; }
        }

        public float SkirmishDamage
        {
            get { return GetDefinition().SkirmishWeapon.ProjectileData.damages; }
        }

        public bool Healing { get; set; }

        /// <summary>
        /// These check only that a squadron exists, not that it is deployed, so a squadron off the
        /// grid still reports its boost and down flags.
        /// </summary>
        public bool IsBoosted { get { return Squadron != null && Squadron.IsBoosted; } }
        public bool IsDown { get { return Squadron != null && Squadron.IsDown; } }

        public bool IsDeactivated
        {
            get { return HasSquadronDeployed ? Squadron.IsDeactivated : false; }
        }


        /// <summary>
        /// Set by StartUnDeployingUnit to the full length of the return path, and used as the
        /// divisor below.
        /// </summary>
        public float amountToMoveBeforeAsyncUndeploying;
        public override float PercentAsyncUnDeploying
        {
            // Gives the share of the return path still to fly, falling toward 0 as the squadron
            // nears the dock. For example, a 6-unit path with 1.5 left gives 0.25. Needs a live
            // squadron.
            get { return GetPathDistance(Squadron.Position, Squadron.CellsPath) / amountToMoveBeforeAsyncUndeploying; }
        }

        public bool HasPendingAction
        {
            get { return Squadron != null && Squadron.HasPendingAction; }
            set { Squadron.HasPendingAction = value; }
        }

        public HexCell DestinationCell { get { return destinationCell; } }
        public List<HexCell> CellsPath
        {
            get
            {
                // With no squadron the assertion fails, and the fallback path holds only the
                // stored destination.
                if (Squadron != null) return Squadron.CellsPath;
                Assert.IsFalse(true, "This call should never occur, if it occurs with purpose, the code below must be reimplemented to avoid using 'new'");
                return new List<HexCell>() { destinationCell };
            }
        }

        public float InitialLife
        {
            get
            {
                if (DeployableState.IsOutOfCombat) return 0;
                // Used as the life a new squadron is created with: 0 when out of combat, the
                // wrecked life when wrecked, else LifeMax.
                return DeployableState.Wrecked ? DeployableState.WreckedLife : LifeMax;
            }
        }

        public float Life
        {
            get { return Squadron != null ? Squadron.Life : InitialLife; }
        }

        public bool IsAtMaxLife
        {
            // CurrentMaxLife is the wrecked cap for a wrecked squadron, so a wrecked one counts as
            // full at WreckedLife.
            get { return Life >= CurrentMaxLife; }
        }

        public float CurrentMaxLife
        {
            get { return !Wrecked ? LifeMax : WreckedLife; }
        }

        public float LifeMax
        {
            get { return Squadron != null ? Squadron.LifeMax : DeployableState.LifeMax; }
        }

        public bool Wrecked
        {
            get { return DeployableState.Wrecked; }
        }

        private bool selected;
        bool ISelectable.Selected
        {
            get { return selected; }
            set
            {
                // The deployed squadron raises its own selection event back into this setter. This
                // equality check ends that round trip.
                if (selected != value)
                {
                    selected = value;
                    if (HasSquadronDeployed)
                    {
                        Squadron.Selected = value;
                    }
                    if (OnSelectionChanged != null)
                    {
                        OnSelectionChanged(this);
                    }
                }
            }
        }

        public bool IsSelectable
        {
            get
            {
                // A squadron still being deployed by its dock can be selected before it is on the
                // grid. Orders given then are stored as destinationCell.
                return HasSquadronDeployed && Squadron.IsSelectable
                    || LinkedDock != null && LinkedDock.State == DockState.deploying;
            }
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
                    if (HasSquadronDeployed)
                    {
                        Squadron.Hovered = value;
                    }
                    TriggerOnHoveredChanged();
                }
            }
        }

        public Vector3 Position
        {
            get
            {
                if (HasSquadronDeployed) return Squadron.Position;

                // Off the grid, the squadron is shown at its team's deploy cell, or at the origin
                // if there is none.
                var position = Vector3.zero;
                var cell = Battlefield.Instance.GetDeployCell(DeployableState.Team);
                if (cell != null) position = cell.Position;
                return position;
            }
        }

        public bool HasSquadronDeployed
        {
            // All three conditions are needed: a fight is running, the squadron object exists, and
            // it occupies a cell.
            get { return GameState.IsInFight && Squadron != null && Squadron.MainCell != null; }
        }

        /// <summary>
        /// Set from Time.time whenever the squadron reports a positive life change.
        /// </summary>
        public float LastHealAt { get; private set; }

        public int Tier
        {
            get { return DeployableState.Tier; }
        }

        public HexCellObject TargetToChase
        {
            get { return null; }
        }

        private HexCell destinationCell;

        public override Sprite GetIcon()
        {
            return DeployableState.GetDefinition().Icon;
        }

        public HcoSquadron GetHcoSquadron()
        {
            return HasSquadronDeployed ? squadron : null;
        }

        public override void CleanAfterFight()
        {
            base.CleanAfterFight();
            if (squadron != null)
            {
                squadron.OnLifeChanged -= OnSquadronLifeChangedCb;
                squadron.PlanRemoval();
            }
            // Read before the squadron is dropped: Life reads the squadron until then and
            // InitialLife afterwards, and restoring an out-of-combat state can change InitialLife
            // from 0. Any difference is reported as one life change.
            float previousLife = Life;
            squadron = null;
            if (DeployableState.IsOutOfCombat)
            {
                DeployableState.Restore();
            }
            if (previousLife != Life && OnLifeChanged != null)
            {
                OnLifeChanged(this, Life - previousLife);
            }
            destinationCell = null;
        }

        public void RefreshWreckedLife()
        {
            // A zero delta lets listeners re-read life values that changed without a hit or heal.
            if (OnLifeChanged != null)
                OnLifeChanged(this, 0f);
        }

        public DeployableSquadron(SquadronState _state) : base(_state)
        {
        }

        public override bool StartUnDeployingUnit()
        {
            // With no squadron there is nothing to fly home, so undeploying completes at once.
            bool result = true;
            if (Squadron != null)
            {
                var deployCell = Battlefield.Instance.GetDeployCell(DeployableState.Team);
                // Suppresses OnDestinationChangedCb while the squadron is sent home, so the new
                // destination does not tell the dock to start undeploying again.
                undeployCallFromDock = true;
                var path = new List<HexCell>();
                Battlefield.Instance.HexGrid.FillWithSafestPathBetween(path, Squadron.MainCell, deployCell, Squadron.Team);
                Squadron.MovePath(path, true);
                amountToMoveBeforeAsyncUndeploying = GetPathDistance(Squadron.Position, Squadron.CellsPath);
                // False makes completion wait for OnDockReached, which leads to
                // SquadronDidReachDock and CompleteAsyncUndeploy.
                result = false;
                undeployCallFromDock = false;
            }
            return result;
        }

        /// <summary>
        /// Adds up the straight segments from the start point through each cell in turn. For
        /// example, from (0,0) through (3,4) then (3,10) gives 5 + 6 = 11. An empty path gives 0.
        /// </summary>
        public float GetPathDistance(Vector2 _position, IEnumerable<HexCell> _path)
        {
            Vector2 position = _position;
            var distance = 0f;
            foreach (var cell in _path)
            {
                distance += Vector2.Distance(position, cell.Position);
                position = cell.Position;
            }
            return distance;
        }

        private void SquadronDidReachDock()
        {
            CompleteAsyncUndeploy();
        }
        private bool undeployCallFromDock = false;

        protected override void DeployForFight()
        {
            // A destination the player picked while the squadron was off the grid wins over the
            // team's default deploy destination.
            if (destinationCell == null)
            {
                destinationCell = Battlefield.Instance.GetDeployDestCell(DeployableState.Team);
            }
            // A squadron kept from an earlier deploy is re-placed and registered with the
            // battlefield again. Its life subscription from creation is still in place, since only
            // CleanAfterFight removes it.
            if (Squadron != null)
            {
                Squadron.ChangeStateIf(HcoState.idle, HcoState.beingRemoved);
                Squadron.SetPosition(destinationCell);

                Squadron.AddWeaponsListener();

                Battlefield.Instance.HcoCreated(Squadron);
            }
            else
            {
                // A new squadron starts with the state's wrecked flag and InitialLife. This is the
                // only place the life callback is added.
                squadron = HcoSquadronFactory.CreateFromDefinition(DeployableState.Team, destinationCell, GetDefinition(), "", DeployableState.Wrecked, InitialLife);
                squadron.OnLifeChanged += OnSquadronLifeChangedCb;
            }

            Squadron.MoveTo(destinationCell, false);
            destinationCell = null;

            // A selection made before deployment is carried over to the new battlefield object.
            if (selected)
            {
                Squadron.Selected = true;
            }

            // Each of these is removed in UnDeployFightSpecifics, so a redeploy adds them again
            // without doubling.
            Squadron.OnSelectionChanged += OnSquadronSelectionChangedCb;
            Squadron.OnHoveredChanged += OnHoveredChangedCb;
            Squadron.OnDockReached += SquadronDidReachDock;
            Squadron.OnRemove += SquadronRemoved;
            Squadron.OnHasActionPendingChanged += OnHasActionPendingChangedCb;
            Squadron.OnDestinationChanged += OnDestinationChangedCb;

            // Only enemy squadrons with either stealth ability trigger the stealth notification.
            if (Team == Team.enemy && (Squadron.Abilities.Has(HcoAbilityName.Stealth) || Squadron.Abilities.Has(HcoAbilityName.SuperStealth)))
            {
                if (Battlefield.HasInstance)
                    Battlefield.Instance.RequireNotification(UI.NotificationType.StealthDetected);
            }
        }

        private void OnDestinationChangedCb(HexCellObject _hco)
        {
            // Handles destinations set by the player. Ending on the deploy cell starts
            // undeploying. A destination elsewhere, while the squadron is not sitting on the
            // deploy cell, starts redeploying if the dock allows it.
            if (!undeployCallFromDock)
            {
                var deployCell = Battlefield.Instance.GetDeployCell(DeployableState.Team);
                if (_hco.DestinationCell == deployCell && LinkedDock.CanUnDeploy())
                {
                    LinkedDock.StartUndeploying();
                }
                else if ((_hco.DestinationCell != deployCell && _hco.MainCell != deployCell) && LinkedDock.CanDeploy(false))
                {
                    LinkedDock.StartDeploying(this, false, true);
                }
            }
        }

        private void OnHasActionPendingChangedCb(ISelectable _selectable)
        {
            if (OnHasActionPendingChanged != null) OnHasActionPendingChanged(this);
        }

        private void OnSquadronSelectionChangedCb(ISelectable _selectable)
        {
            ((ISelectable)this).Selected = _selectable.Selected;
        }
        private void OnHoveredChangedCb(IHoverable _hovered)
        {
            Hovered = _hovered.Hovered;
        }

        private void OnSquadronLifeChangedCb(ISquadron _squadron, float _deltaLife)
        {
            if (_deltaLife > 0)
                LastHealAt = Time.time;
            // Passes on the battlefield squadron as the sender, not this object.
            if (OnLifeChanged != null)
                OnLifeChanged(Squadron, _deltaLife);
        }

        protected override void UnDeployFightSpecifics()
        {
            if (Squadron != null)
            {
                Squadron.OnSelectionChanged -= OnSquadronSelectionChangedCb;
                Squadron.OnHoveredChanged -= OnHoveredChangedCb;
                squadron.OnDockReached -= SquadronDidReachDock;
                squadron.OnRemove -= SquadronRemoved;
                squadron.OnHasActionPendingChanged -= OnHasActionPendingChangedCb;
                squadron.OnDestinationChanged -= OnDestinationChangedCb;
            }
        }

        public void SquadronRemoved(IRemovableUpdatable _updatable)
        {
            ((ISelectable)this).Selected = false;
            if (squadron.Life <= 0f)
            {
                squadron.Life = 0f;
                DeployableState.SetOutOfCombat();
                if (!squadron.Abilities.Has(HcoAbilityName.BasicTechnology))
                    squadron.Wrecked = true;
            }
        }

        public override bool HasAction()
        {
            return true;
        }

        public bool DockStateAllowsFreeAction()
        {
            // The squadron can act freely while its dock is deploying, or while undeploying if the
            // squadron is still on the grid.
            bool result = false;
            if (LinkedDock != null)
            {
                var case1 = LinkedDock.State == DockState.deploying;
                var case2 = LinkedDock.State == DockState.undeploying && HasSquadronDeployed;
                result = (case1 || case2);
            }
            return result;
        }

        #region IMovable

        bool IMovable.CanMove()
        {
            // A squadron that is not deployed can always take a move, which is only stored.
            return !HasSquadronDeployed || Squadron.CanMove();
        }

        public void MoveTo(HexCell _destination, bool _fromUser)
        {
            if (HasSquadronDeployed)
            {
                Squadron.MoveTo(_destination, _fromUser);
            }
            else
            {
                destinationCell = _destination;
            }
        }

        public void MovePath(IList<HexCell> _destination, bool _fromUser = false)
        {
            if (HasSquadronDeployed)
            {
                Squadron.MovePath(_destination, _fromUser);
            }
            else
            {
                // Off the grid, only the last cell of the path is kept, so the list must not be
                // empty.
                destinationCell = _destination[_destination.Count - 1];
            }
        }

        void IMovable.Chase(HexCellObject _hcoToChase)
        {
            if (HasSquadronDeployed)
            {
                Squadron.Chase(_hcoToChase);
            }
            else
            {
                // Off the grid, chasing becomes a move to the target's current cell.
                destinationCell = _hcoToChase.MainCell;
            }
        }

        #endregion
    }
}
