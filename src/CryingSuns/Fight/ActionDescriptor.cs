/*
 * Describes one combat order as a value. A static factory fills only the fields its order type
 * needs and clears isEmpty. IsValid checks that those fields still point at live objects, and
 * CanApply adds whether the actor can act now. Apply then dispatches to the unit, weapon or dock
 * and stamps ExecutedAt. A descriptor made with the bare constructor stays empty and is never
 * valid, and equality compares the order type and actors, ignoring when an order ran or which path
 * a move takes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight
{
    /// <summary>
    /// A command given to a unit by the player or the AI: what to do, with what, and where.
    /// Built by the Build* factories, checked with IsValid/CanApply, then applied.
    /// </summary>
    public class ActionDescriptor
    {
        private IMovable movable;
        private IList<HexCell> path;
        private HexCellObject targetHco;
        private DeployableWeapon weapon;
        private AbstractDeployable deployable;
        private Dock dock;
        private HexCell targetedCell;
        /// <summary>
        /// Only the move and deploy factories set this; the others keep true, and Apply reads it
        /// only for those two orders.
        /// </summary>
        private bool fromUser = true;
        /// <summary>
        /// True until a factory builds the descriptor; IsValid rejects an empty one and ToString
        /// prints it as no action.
        /// </summary>
        private bool isEmpty = true;

        public CombatActionType ActionType { get; private set; }
        /// <summary>
        /// Stays -1 until Apply runs, then holds the Time.time of that call.
        /// </summary>
        public float ExecutedAt { get; private set; } = -1f;
        /// <summary>
        /// For a chase this follows the chased object's current main cell on each read, not a cell
        /// fixed at build time.
        /// </summary>
        public HexCell TargetedCell => targetHco != null ? targetHco.MainCell : targetedCell;
        public Dock SourceDock => dock;

        public static ActionDescriptor BuildMoveType(IMovable _movable, HexCell _destination, bool _fromUser = true)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.MoveSquadron,
                movable = _movable,
                targetedCell = _destination,
                fromUser = _fromUser,
                isEmpty = false
            };
        }

        public static ActionDescriptor BuildMoveType(IMovable _movable, IList<HexCell> _path, bool _fromUser = true)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.MoveSquadron,
                movable = _movable,
                path = _path,
                targetedCell = _path != null && _path.Count > 0 ? _path[_path.Count - 1] : null,
                fromUser = _fromUser,
                isEmpty = false
            };
        }

        public static ActionDescriptor BuildChaseType(IMovable _movable, HexCellObject _hcoToChase)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.ChaseSquadron,
                movable = _movable,
                targetHco = _hcoToChase,
                isEmpty = false
            };
        }

        public static ActionDescriptor BuildFireWeaponType(DeployableWeapon _weapon, HexCell _targetCell)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.FireWeapon,
                weapon = _weapon,
                dock = _weapon != null ? _weapon.LinkedDock : null,
                targetedCell = _targetCell,
                isEmpty = false
            };
        }

        public static ActionDescriptor BuildDeployType(AbstractDeployable _deployable, Dock _dock, bool _fromUser = true)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.Deploy,
                deployable = _deployable,
                dock = _dock,
                fromUser = _fromUser,
                isEmpty = false
            };
        }

        public static ActionDescriptor BuildUnDeployType(Dock _dock)
        {
            return new ActionDescriptor
            {
                ActionType = CombatActionType.UnDeploy,
                deployable = _dock != null ? _dock.CurrentDeployable : null,
                dock = _dock,
                isEmpty = false
            };
        }

        /// <summary>
        /// The action names an actor and a target that still exist.
        /// </summary>
        public bool IsValid()
        {
            if (isEmpty)
            {
                return false;
            }
            switch (ActionType)
            {
                case CombatActionType.MoveSquadron:
                    // Each case checks only the fields its factory set; a move built from a null
                    // or empty path has no targetedCell and fails here.
                    return movable != null && movable.IsSelectable && targetedCell != null;
                case CombatActionType.ChaseSquadron:
                    return movable != null && movable.IsSelectable && targetHco != null && !targetHco.ShouldBeRemoved;
                case CombatActionType.FireWeapon:
                    return weapon != null && weapon.LinkedDock != null && targetedCell != null;
                case CombatActionType.Deploy:
                    return deployable != null && dock != null;
                case CombatActionType.UnDeploy:
                    return dock != null && dock.CurrentDeployable != null;
            }
            return false;
        }

        /// <summary>
        /// The action is valid and its actor can do it now.
        /// </summary>
        public bool CanApply()
        {
            if (!IsValid())
            {
                return false;
            }
            // IsValid has passed, so the fields read below are not null.
            switch (ActionType)
            {
                case CombatActionType.MoveSquadron:
                case CombatActionType.ChaseSquadron:
                    return movable.CanMove();
                case CombatActionType.FireWeapon:
                    // A weapon fires only when its dock is deployed and undamaged and the weapon
                    // reports that it is ready.
                    return weapon.GetDockState() == DockState.deployed && !weapon.LinkedDock.Damaged && weapon.Weapon.IsReadyToFire();
                case CombatActionType.Deploy:
                    return dock.CanDeploy() && deployable.CanDeploy();
                case CombatActionType.UnDeploy:
                    return dock.CanUnDeploy();
            }
            return false;
        }

        /// <summary>
        /// Apply does no checks of its own, so on a descriptor that fails IsValid the fields it
        /// dereferences can be null; CanApply is the guard to call first.
        /// </summary>
        public void Apply()
        {
            switch (ActionType)
            {
                case CombatActionType.MoveSquadron:
                    // A path from the path factory takes priority; otherwise the unit goes to the
                    // single destination cell.
                    if (path != null)
                    {
                        movable.MovePath(path, fromUser);
                    }
                    else
                    {
                        movable.MoveTo(targetedCell, fromUser);
                    }
                    break;
                case CombatActionType.ChaseSquadron:
                    movable.Chase(targetHco);
                    break;
                case CombatActionType.FireWeapon:
                    weapon.StartFiringAt(targetedCell);
                    break;
                case CombatActionType.Deploy:
                    dock.TryDeploying(deployable, false, fromUser);
                    break;
                case CombatActionType.UnDeploy:
                    dock.StartUndeploying();
                    break;
            }
            // Stamped after the dispatch, whatever the order type.
            ExecutedAt = Time.time;
        }

        /// <summary>
        /// Two descriptors are equal when they give the same order to the same actor.
        /// </summary>
        public override bool Equals(object _other)
        {
            ActionDescriptor other = _other as ActionDescriptor;
            // path, fromUser and ExecutedAt are left out, so two moves to the same cell by
            // different paths are equal, as are an applied order and a fresh copy of it.
            return other != null
                && other.isEmpty == isEmpty
                && other.ActionType == ActionType
                && other.movable == movable
                && other.targetHco == targetHco
                && other.weapon == weapon
                && other.deployable == deployable
                && other.dock == dock
                && other.targetedCell == targetedCell;
        }

        public override int GetHashCode()
        {
            // Uses a subset of the fields that Equals compares, so equal descriptors always hash
            // alike; with all four actors null the hash is just the order type's number.
            int hash = (int)ActionType;
            hash = hash * 31 + (movable != null ? movable.GetHashCode() : 0);
            hash = hash * 31 + (weapon != null ? weapon.GetHashCode() : 0);
            hash = hash * 31 + (deployable != null ? deployable.GetHashCode() : 0);
            hash = hash * 31 + (dock != null ? dock.GetHashCode() : 0);
            return hash;
        }

        public override string ToString()
        {
            // e.g. an empty descriptor prints "[no action]", and a deploy, which has no target
            // cell, prints "[Deploy]".
            return isEmpty ? "[no action]" : "[" + ActionType + (TargetedCell != null ? " -> " + TargetedCell : "") + "]";
        }
    }
}
