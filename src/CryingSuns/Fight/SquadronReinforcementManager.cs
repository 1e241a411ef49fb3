/*
 * Holds the pending reinforcements in an updatable list ticked by Update. It forwards each arrival
 * to its own OnReinforcementArrived and reports which pending reinforcement arrives first.
 */
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight{
	public class SquadronReinforcementManager : Hoverable, IUpdatable{
		public UnityAction<SquadronReinforcement> OnReinforcementArrived;

		private UpdatableList updatableList = new UpdatableList();

		public void Update(float _deltaTime){
			updatableList.Update(_deltaTime);
		}

		public void Add(SquadronReinforcement _squadronReinforcement){
			updatableList.Add(_squadronReinforcement);
			// A reinforcement's content is frozen as soon as it is added.
			_squadronReinforcement.FreezeContent();
			_squadronReinforcement.OnReinforcementArrived += OnReinforcementArrivedCb;
		}

		private void OnReinforcementArrivedCb(SquadronReinforcement _squadronReinforcement){
			if(OnReinforcementArrived != null){
				OnReinforcementArrived.Invoke(_squadronReinforcement);
			}
		}

		/// <summary>
		/// Scans linearly for the smallest arriveIn. Because the comparison is strict, the first of
		/// tied entries wins. Returns null when the list is empty.
		/// </summary>
		public SquadronReinforcement GetNextReinforcement(){
			float closestArrival = float.MaxValue;
			SquadronReinforcement reinforcement = null;
			foreach(SquadronReinforcement squadReinforcement in updatableList){
				if(squadReinforcement.arriveIn < closestArrival){
					closestArrival = squadReinforcement.arriveIn;
					reinforcement = squadReinforcement;
				}
			}
			return reinforcement;
		}
	}
}
