using UnityEngine;
using CryingSuns.Serialization.Navigation;

namespace CryingSuns.Navigation {
	/// <summary>
	/// Mediator between model logic and SO representing the map.
	/// </summary>
	public class NavigationModel {

		/// <summary>
		/// The index of the current game turn.
		/// </summary>
		public int CurrentTurn { get; private set; }

		/// <summary>
		/// The logical entities behind the graph of NavigationSystems.
		/// </summary>
		public NavigationGraph Graph { get; private set; }

		public NavigationModel(NavigationGraph _graph) {
			Graph = _graph;
			CurrentTurn = 0;
		}

		/// <summary>
		/// Get if the passed destination system is an appropriate destination,
		/// in terms of visiblity and reachability.
		/// </summary>
		public bool IsDestinationValid(NavigationSystem _destSystem) {

			// A destination is valid only when it connects directly to the player's current
			// system.
			return GameState.PlayerState.CurrentSystem.IsConnectedTo(_destSystem);
		}

		public bool HostileAlertIsHere() {
			// With a configured value of 5, this is true from turn 5 onward.
			return GameConfig.Configuration.NavigationConfiguration.turnsBeforeHostileAtEntrance <= CurrentTurn;
		}

		public bool HostileAlertWillBeHere() {
			// True only on the single turn before arrival, for example turn 4 when the configured
			// value is 5.
			return GameConfig.Configuration.NavigationConfiguration.turnsBeforeHostileAtEntrance == CurrentTurn + 1;
		}

		public void NextTurn(NavigationSystem _currentPlayerSystem) {
			// planif - spread of this turn
			// compute alert level for each system (prior to spread new alert level)
			// We must naw commit alert levels
			CurrentTurn++;

			// We cannot spread CURRENT system to exclude it from spreading

			foreach (var system in Graph) {
				// The player's system does not spread, but it still commits and starts a new turn
				// below.
				if (system != _currentPlayerSystem) {
					system.SpreadAlertLevel();
				}
			}

			// Separate passes ensure every system has spread before any system commits, and every
			// commit happens before NewTurn.
			foreach (var system in Graph) {
				system.CommitAlertLevel();
			}

			foreach (var system in Graph) {
				system.NewTurn();
			}

		}

		public SerializableNavigationModel ToSerializableData() {
			return new SerializableNavigationModel {
				currentTurn = this.CurrentTurn,
				graph = this.Graph.ToSerializableData()
			};
		}

		/// <summary>
		/// The initializer overrides the constructor's reset of CurrentTurn to 0.
		/// </summary>
		public static NavigationModel CreateFromData(SerializableNavigationModel _serializedModel, Vector2 _size) {
			return new NavigationModel(NavigationGraph.CreateFromData(_serializedModel.graph, _size)) {
				CurrentTurn = _serializedModel.currentTurn
			};
		}
	}
}
