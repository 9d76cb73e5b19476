// Stand-in for TextMeshPro's input field: text, focus, caret/selection and the events it raises; the host hands it typed characters, Backspace and Enter.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_OnFocusSelectAll = true;
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        private int m_AnchorPosition, m_FocusPosition;
        private bool m_HasFocus, m_SelectOnLateUpdate;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; ForceLabelUpdate(); } }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        /// <summary>Called for each typed character; returns the character to insert, or '\0' to drop it.</summary>
        public OnValidateInput onValidateInput { get; set; }

        /// <summary>Setting a different text updates the label and raises onValueChanged.</summary>
        public string text { get => m_Text; set => SetText(value, true); }

        /// <summary>0 means no limit; a lower limit cuts the current text.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text, true); }
        }

        public bool isFocused => m_HasFocus;

        public int caretPosition { get => m_FocusPosition; set { selectionAnchorPosition = value; selectionFocusPosition = value; } }
        public int selectionAnchorPosition { get => m_AnchorPosition; set => m_AnchorPosition = Math.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_FocusPosition; set => m_FocusPosition = Math.Clamp(value, 0, m_Text.Length); }

        private void SetText(string value, bool sendCallback)
        {
            value = (value ?? "").Replace("\0", string.Empty);
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_AnchorPosition = Math.Min(m_AnchorPosition, m_Text.Length);
            m_FocusPosition = Math.Min(m_FocusPosition, m_Text.Length);
            ForceLabelUpdate();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Makes the field the EventSystem's selected object and gives it keyboard focus (at once; Unity waits for the next
        /// frame): at the frame's LateUpdate, as in Unity, the focus selects all the text then in it (m_OnFocusSelectAll) or puts the
        /// caret at its end.</summary>
        public void ActivateInputField()
        {
            if (!IsInteractable() || m_HasFocus) return;
            var system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject != gameObject && !system.alreadySelecting) system.SetSelectedGameObject(gameObject);
            if (m_HasFocus) return; // the selection (OnSelect) gave it
            m_HasFocus = true;
            m_SelectOnLateUpdate = true;
        }

        private void LateUpdate()
        {
            if (!m_SelectOnLateUpdate) return;
            m_SelectOnLateUpdate = false;
            m_AnchorPosition = m_OnFocusSelectAll ? 0 : m_Text.Length;
            m_FocusPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            m_HasFocus = false;
            if (clearSelection) m_AnchorPosition = m_FocusPosition;
        }

        /// <summary>Copies the text to the text component.</summary>
        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        public void MoveTextStart(bool shift)
        {
            m_FocusPosition = 0;
            if (!shift) m_AnchorPosition = 0;
        }

        /// <summary>Stand-in only: a typed character: validated (onValidateInput), kept within the character limit, put in place of the selection.</summary>
        public void TypeCharacter(char input)
        {
            int start = Math.Min(m_AnchorPosition, m_FocusPosition), end = Math.Max(m_AnchorPosition, m_FocusPosition);
            if (onValidateInput != null) input = onValidateInput(m_Text, start, input);
            if (input == '\0' || (m_CharacterLimit > 0 && m_Text.Length - (end - start) >= m_CharacterLimit)) return;
            ReplaceSelection(start, end, input.ToString());
        }

        /// <summary>Stand-in only: Backspace deletes the selection, or the character before the caret.</summary>
        public void Backspace()
        {
            int start = Math.Min(m_AnchorPosition, m_FocusPosition), end = Math.Max(m_AnchorPosition, m_FocusPosition);
            if (start == end) start = Math.Max(0, start - 1);
            if (start < end) ReplaceSelection(start, end, "");
        }

        /// <summary>Stand-in only: Enter in a single-line field: it gives up the keyboard focus and raises onSubmit.</summary>
        public void Submit()
        {
            DeactivateInputField();
            m_OnSubmit.Invoke(m_Text);
        }

        private void ReplaceSelection(int start, int end, string replacement)
        {
            m_AnchorPosition = m_FocusPosition = start + replacement.Length;
            SetText(m_Text.Substring(0, start) + replacement + m_Text.Substring(end), true);
        }

        /// <summary>A left click gives the field the keyboard focus, also when it is already selected (after a submit took the focus).</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
