/*
 * Runs one battleship module destruction effect: Init snaps it to its parent's origin, plays the
 * explosion sound and toggles listed objects by destruction kind, while an animation event or
 * disabling the object raises OnDestructionTriggered with this instance.
 */
#region

using System.Collections.Generic;
using CryingSuns.Tools.Audio;
using UnityEngine;
using UnityEngine.Events;

#endregion

namespace CryingSuns.Fight
{
    public class BattleshipModuleDestruction : MonoBehaviour
    {
        [SerializeField] private List<GameObject> toDeactivateForFinalDestruction;
        public event UnityAction<BattleshipModuleDestruction> OnDestructionTriggered;

        public void OnAnimationTriggerDestruction()
        {
            OnDestructionTriggered?.Invoke(this);
        }

        private void OnDisable()
        {
            // Unity defers Destroy to the end of the frame, so the event below still fires from a
            // live component.
            Destroy(gameObject);
            OnDestructionTriggered?.Invoke(this);
        }

        public void Init(bool _isFinalDestruction)
        {
            transform.localPosition = Vector3.zero;

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Battleship_Dying_Explosion, null);

            
            if (toDeactivateForFinalDestruction != null)
            {
                foreach(var _gameObject in toDeactivateForFinalDestruction )
                {
                    // Hidden for a final destruction, and explicitly re-enabled otherwise, e.g.
                    // true gives SetActive(false).
                    _gameObject.SetActive(!_isFinalDestruction);
                }
            }
        }
    }
}
