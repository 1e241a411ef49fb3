/*
 * Handles pointer clicks on its GameObject through the EventSystem, branching on left versus right
 * button; other buttons fall through the switch.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Tutorial
{
    public class TutorialShowButton : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            switch(eventData.button)
            {
                case PointerEventData.InputButton.Left:
                {

                    break;
                }
                case PointerEventData.InputButton.Right:
                {

                    break;
                }
            }
        }
    }
}
