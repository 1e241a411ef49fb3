/*
 * An Animator state behaviour: on leaving its state, it tells the nearest parent
 * BattleshipDoorController that its doors are now closed.
 */
using UnityEngine;

namespace CryingSuns.Battleships
{
    public class OnClosingDoors : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponentInParent<BattleshipDoorController>().SetDoorsAsClosed();
        }
    }
}
