// Stand-in for TextMeshPro's TMP_Dropdown, written from this project's calls: options, the chosen value and a list shown from a template.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only pointer clicks open the list in this stub; TextMeshPro's TMP_Dropdown also implements
    /// ISubmitHandler and ICancelHandler.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// Holds only a text in this stub; TextMeshPro's OptionData also carries an image, which
        /// the caption and items show.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        // The list's template (kept inactive): it holds a Toggle with a text label, the item cloned for each option.
        [SerializeField] private RectTransform m_Template;
        // The text that shows the chosen option.
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject m_Dropdown;
        private GameObject m_Blocker;

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        // The index of the chosen option, kept within the options.
        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        private void SetValue(int newValue, bool sendCallback)
        {
            newValue = Mathf.Clamp(newValue, 0, Mathf.Max(0, m_Options.Count - 1));
            if (m_Value == newValue)
                return;

            m_Value = newValue;
            RefreshShownValue();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
                return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? string.Empty : string.Empty;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
                m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        // Opens the list: a clone of the template with one item per option (clicking one chooses it), and a
        // blocker over the rest of the canvas that closes the list.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null)
                return;

            Canvas rootCanvas = GraphicRaycaster.RootCanvasOf(gameObject);

            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);

            Toggle itemToggle = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (itemToggle != null)
            {
                GameObject item = itemToggle.gameObject;
                for (int i = 0; i < m_Options.Count; i++)
                    CreateItem(item, i);
                item.SetActive(false);
            }

            if (rootCanvas != null)
                m_Blocker = CreateBlocker(rootCanvas);
        }

        private void CreateItem(GameObject itemTemplate, int index)
        {
            GameObject item = Instantiate(itemTemplate, itemTemplate.transform.parent);
            item.name = "Item " + index + ": " + m_Options[index].text;
            item.SetActive(true);

            TMP_Text label = item.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
                label.text = m_Options[index].text;

            Toggle toggle = item.GetComponent<Toggle>();
            toggle.isOn = index == m_Value;
            // A click on the item, whichever way it flips the toggle, chooses its option.
            toggle.onValueChanged.AddListener(isOn =>
            {
                value = index;
                Hide();
            });
        }

        /// <summary>
        /// The list is destroyed at once in this stub, while TextMeshPro's dropdown fades it out
        /// and destroys it after a short delay.
        /// </summary>
        public void Hide()
        {
            if (m_Dropdown != null)
                DestroyDropdownList(m_Dropdown);
            if (m_Blocker != null)
                DestroyBlocker(m_Blocker);
            m_Dropdown = null;
            m_Blocker = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            return Instantiate(template, template.transform.parent, false);
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }

        // A full-canvas button drawn just under the list: a click anywhere else closes the list.
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            // This stub's blocker has no Canvas of its own, so it draws by hierarchy order;
            // TextMeshPro gives it an override-sorting Canvas one sorting order below the list.
            var blocker = new GameObject("Blocker");
            RectTransform blockerRect = blocker.AddComponent<RectTransform>();
            blockerRect.SetParent(rootCanvas.transform, false);
            blockerRect.anchorMin = Vector2.zero;
            blockerRect.anchorMax = Vector2.one;
            blockerRect.sizeDelta = Vector2.zero;
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }

        protected virtual void DestroyBlocker(GameObject blocker)
        {
            Destroy(blocker);
        }
    }
}
