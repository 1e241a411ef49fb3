/*
 * Applies the model side of a move: StartMoving spends one fuel through a move outcome and logs a
 * resources summary, and FinalizeMovementTo sets the player's current system.
 */
using CryingSuns.Outcomes;
using CryingSuns.Serialization;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Navigation {
	public class NavigationPlayerController {

		public NavigationPlayerController() {
		}

		public void StartMoving() {
			GameState.CurrentRunState.CreateSimpleOutcomeAndApply(OutcomeContext.MoveBetweenSystem, OutcomeItemType.Fuel, -1);
			CryingSuns.Analytics.AnalyticsHelper.LeaveResourcesSummary();
		}

		public void FinalizeMovementTo(NavigationSystem _system) {
			GameState.PlayerState.ChangeCurrentSystem(_system);
		}

		public bool HasFuel { get { return GameState.PlayerState.HasFuel; } }
	}
}
