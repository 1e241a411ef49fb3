/*
 * Shared checks for AI actions that use support docks and deployable officers on the AI
 * battleship. They read AIBattleshipState to decide whether a support dock can deploy and has
 * something to back up, which officer is free to deploy, and which officer suits the room a dock
 * supports. FindUsefullOfficerAndDock joins these tests into one search over support docks and
 * returns a matching dock and officer together.
 */
using CryingSuns.PlayerStatus;
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public abstract class AbstractSupportDockCombatAction : AbstractCombatAction
	{
		/// <summary>
		/// Returns true as soon as one dock is deploying or deployed; an empty sequence gives
		/// false.
		/// </summary>
		private bool HasDockDeployedOrDeploying(IEnumerable<Dock> _docks)
		{
			foreach(var dock in _docks)
			{
				if (dock.State == DockState.deploying || dock.State == DockState.deployed)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Nothing is worth supporting once the AI battleship is dead. Hull support always applies,
		/// squadron support needs a squadron ready to deploy or one already on the field, and
		/// weapon support needs a weapon dock that is deploying or deployed.
		/// </summary>
		protected bool SupportDockHasSomethingToSupport(Dock _dock)
		{
			if (!AIBattleshipState.BattleshipLife.IsAlive())
				return false;

			switch(_dock.dockType)
			{
				case DockType.supportHull :
					return true;
				case DockType.supportSquadron :
					return 
						AIBattleshipState.GetSquadronsThatCanDeployCount() > 0 ||
						AIController.Fleet.SquadronsInBattlefield.Count > 0;
				case DockType.supportWeapon :
					return HasDockDeployedOrDeploying(AIBattleshipState.WeaponDocks);
				default :
					// Dock types without a case fail the assertion where assertions are kept, and
					// fall back to false.
					UnityEngine.Assertions.Assert.IsTrue(false, "Unimplemented AI SupportDockHasSomethingToSupport for dockType " + _dock.dockType);
					return false;
			}
		}

		public bool AnOfficerWillBeAvailable()
		{
			// True when some support dock is undeploying; every support dock search in this class
			// passes BattleshipRoom.None as the room filter.
			return AIBattleshipState.GetFirstSupportDock((_dock) => _dock.State == DockState.undeploying, BattleshipRoom.None) != null;
		}

		public DeployableOfficer GetAvailableOfficer()
		{
			foreach(var officer in AIBattleshipState.DeployableOfficers)
			{
				if (officer.CanDeploy())
				{
					return officer;
				}
			}
			return null;
		}

		public bool HasAvailableOfficer()
		{
			return GetAvailableOfficer() != null;
		}

		public DeployableOfficer GetDeployedOfficer()
		{
			// The as cast yields null when the first occupied support dock holds something other
			// than a DeployableOfficer.
			return AIBattleshipState.GetFirstSupportDock((_dock) => _dock.CurrentDeployable != null, BattleshipRoom.None)
									.CurrentDeployable
									as DeployableOfficer;
		}

		protected bool IsSupportDockUsefull(Dock _dock)
		{
			var supportDockIsAvailable = _dock.CanDeploy(true);
			// The && order means SupportDockHasSomethingToSupport is only asked once the dock can
			// deploy.
			var somethingToSupport = supportDockIsAvailable && SupportDockHasSomethingToSupport(_dock);

			return supportDockIsAvailable && somethingToSupport;
		}

		protected Dock GetUsefullSupportDock()
		{
			return AIBattleshipState.GetFirstSupportDock(IsSupportDockUsefull, BattleshipRoom.None);
		}

		protected bool IsOfficerUsefullFor(DeployableOfficer _deployableOfficer, BattleshipRoom _room)
		{
			// An officer counts as useful if its ability boosts the room, or if the room has a
			// critical effect whatever the officer's ability is.
			return _deployableOfficer.OfficerAbilityType.IsBoostingRoom(_room) ||
						AIBattleshipForFight.HasCriticalEffect(null, _room);
		}
		
		protected DeployableOfficer GetUsefullOfficerFor(BattleshipRoom _room)
		{
			foreach (var deployableOfficer in AIBattleshipState.DeployableOfficers)
			{
				if (IsOfficerUsefullFor(deployableOfficer, _room) && deployableOfficer.CanDeploy())
				{
					return deployableOfficer;
				}
			}
			return null;
		}

		protected bool FindUsefullOfficerAndDock(out Dock _dock, out DeployableOfficer _officer)
		{
			var validOfficer = null as DeployableOfficer;
			// validOfficer is captured by the predicate and reassigned for each dock tested, so
			// its final value comes from the last dock GetFirstSupportDock evaluated.
			_dock = AIBattleshipState.GetFirstSupportDock((_dockToTest) =>
				{
					bool dockIsValid = IsSupportDockUsefull(_dockToTest);
					validOfficer = GetUsefullOfficerFor(_dockToTest.dockType.GetSupportedRoom());
					return dockIsValid && validOfficer != null;
				},
			BattleshipRoom.None);

			_officer = validOfficer;
			return _dock != null && _officer != null;
		}
	}
}
