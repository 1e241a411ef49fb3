// Stand-in for Unity's Toggle, written from this project's calls: a left click flips isOn; a change calls onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group == value)
                    return;
                if (m_Group != null)
                    m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn)
                        m_Group.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn)
                    m_Group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        /// <summary>
        /// A refused switch-off sends no callback here; Unity turns the toggle back on and still
        /// calls onValueChanged with true.
        /// </summary>
        internal void Set(bool value, bool sendCallback)
        {
            // In a group that must keep one toggle on, the last one on stays on.
            if (!value && m_IsOn && m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                && !m_Group.allowSwitchOff && !m_Group.AnyOtherToggleOn(this))
                return;

            if (m_IsOn == value)
                return;

            m_IsOn = value;
            if (m_IsOn && m_Group != null && m_Group.isActiveAndEnabled && IsActive())
                m_Group.NotifyToggleOn(this, sendCallback);

            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>
        /// Unity's Toggle also flips on a submit event; this stub handles only the click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!IsActive() || !IsInteractable())
                return;

            isOn = !isOn;
        }
    }
}
