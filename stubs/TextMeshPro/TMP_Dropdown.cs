// Stand-in for TextMeshPro's dropdown: options, the selected value (raising onValueChanged), the caption and the list it opens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;

        /// <summary>The list object cloned (through CreateDropdownList) when the dropdown opens.</summary>
        public RectTransform template { get => m_Template; set => m_Template = value; }
        /// <summary>Shows the selected option's text.</summary>
        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Setting a different index (clamped to the options) refreshes the caption and raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        /// <summary>A click opens the list, or closes it when it is open.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A click that finds the list open closes it here. TextMeshPro's dropdown only calls
            // Show on a click and closes the list through a blocker it makes behind the list,
            // which this stub never makes.
            if (m_Dropdown != null) Hide();
            else Show();
        }

        public void Show()
        {
            if (m_Dropdown != null || m_Template == null || !IsInteractable()) return;
            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            if (m_Dropdown != null)
            {
                m_Dropdown.transform.SetParent(m_Template.parent, false);
                m_Dropdown.SetActive(true);
                AddItems(m_Dropdown.GetComponentInChildren<Toggle>(true));
            }
        }

        // As the dropdown's list does: a copy of the template's item (a toggle) for each option, labelled with it; choosing one
        // selects that option and closes the list.
        private void AddItems(Toggle item)
        {
            if (item == null) return;
            for (var i = 0; i < m_Options.Count; i++)
            {
                var index = i;
                var toggle = Instantiate(item, item.transform.parent);
                toggle.gameObject.name = $"Item {i}: {m_Options[i].text}";
                toggle.SetIsOnWithoutNotify(i == m_Value);
                var label = toggle.GetComponentInChildren<TMP_Text>(true);
                if (label != null) label.text = m_Options[i].text;
                toggle.onValueChanged.AddListener(_ =>
                {
                    value = index;
                    Hide();
                });
            }
            item.gameObject.SetActive(false);
        }

        public void Hide()
        {
            if (m_Dropdown == null) return;
            // The list is destroyed at once here, while TextMeshPro fades it out and destroys it
            // after a short delay.
            DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);
    }
}
