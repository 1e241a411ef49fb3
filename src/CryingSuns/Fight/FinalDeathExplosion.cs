/*
 * Raises three events that mark the stages of a final death explosion so listeners can react to
 * each one. CompleteAnimation also destroys this object.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight{

	public class FinalDeathExplosion : MonoBehaviour{

		public event UnityAction BattleshipDisappearanceRequested;
		public event UnityAction MainBlowCompleted;
		public event UnityAction AnimationCompleted;

		public void MakeBattleshipDisappear(){
			if(BattleshipDisappearanceRequested != null){
				BattleshipDisappearanceRequested.Invoke();
			}
		}

		public void CompleteMainBlow(){
			if(MainBlowCompleted != null){
				MainBlowCompleted.Invoke();
			}
		}

		public void CompleteAnimation(){
			// Unity defers Destroy until the end of the frame, so the object still exists while
			// the AnimationCompleted listeners below run.
			GameObject.Destroy(this.gameObject);
			if(AnimationCompleted != null){
				AnimationCompleted.Invoke();
			}
		}

	}

}
