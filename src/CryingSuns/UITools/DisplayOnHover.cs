/*
 * Shows a UIGroupManager when the pointer enters, passing showDelay to Show, and hides it when the
 * pointer leaves. The group is the assigned one, or else one found on this object or its children,
 * inactive ones included. Awake and OnDisable hide it at once. The forced flag set by ForceShow
 * makes all of these leave the group alone until ForceHide clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CryingSuns.UITools
{
    /// <summary>
    /// Shows a group while the pointer is over this object, as long as this component is enabled (disabling it hides
    /// the group). ForceShow keeps the group shown whatever the pointer does, until ForceHide.
    /// </summary>
    public class DisplayOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private UIGroupManager target;
        [SerializeField]
        private float showDelay = 0f;

        private bool forced;

        private void Awake()
        {
            if (target == null)
            {
                target = GetComponentInChildren<UIGroupManager>(true);
            }
            // forced can already be true here if ForceShow was called before this component's
            // Awake.
            if (target != null && !forced)
            {
                target.InstantHide();
            }
        }

        private void OnDisable()
        {
            if (target != null && !forced)
            {
                target.InstantHide();
            }
        }

        public void OnPointerEnter(PointerEventData _eventData)
        {
            if (enabled && !forced && target != null)
            {
                target.Show(showDelay);
            }
        }

        public void OnPointerExit(PointerEventData _eventData)
        {
            if (enabled && !forced && target != null)
            {
                target.Hide();
            }
        }

        public void ForceShow(bool _instantly = false)
        {
            forced = true;
            if (target == null)
            {
                return;
            }

            if (_instantly)
            {
                target.InstantShow();
            }
            else
            {
                // Passes no delay, unlike a hover, which passes showDelay.
                target.Show(0f);
            }
        }

        public void ForceHide(bool _instantly = false)
        {
            // Cleared before the null check, so pointer events take over again even when no target
            // was found.
            forced = false;
            if (target == null)
            {
                return;
            }

            if (_instantly)
            {
                target.InstantHide();
            }
            else
            {
                target.Hide();
            }
        }
    }
}
