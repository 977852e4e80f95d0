// Stand-in for UnityEngine.UI.InputField (Unity UI package, not available here): real in its text, caret, selection, focus and end-edit event;
// it reads no keyboard itself, keys reach it only through ProcessEvent.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IPointerClickHandler
    {
        public enum LineType { SingleLine, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum InputType { Standard, Password }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        protected enum EditState { Continue, Finish }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_ShouldActivateOnSelect = true;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;
        bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;
        bool m_WasCanceled;
        string m_OriginalText = "";

        public SubmitEvent onEndEdit => m_OnEndEdit;
        public bool readOnly => m_ReadOnly;
        public bool isFocused => m_AllowInput;

        public string text { get => m_Text; set => SetText(value); }

        protected int caretPositionInternal { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        protected int caretSelectPositionInternal { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int caretPosition { get => m_CaretSelectPosition; set { selectionAnchorPosition = value; selectionFocusPosition = value; } }
        public int selectionAnchorPosition { get => m_CaretPosition; set => caretPositionInternal = value; }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => caretSelectPositionInternal = value; }
        bool hasSelection => m_CaretPosition != m_CaretSelectPosition;

        // Null, NUL characters and (single line) line breaks are dropped, the limit applies, the caret stays in the text.
        void SetText(string value)
        {
            // Text changes here only refresh the label; the stub has no onValueChanged event,
            // unlike Unity's InputField, which raises it whenever the text changes.
            if (m_Text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterValidation != CharacterValidation.None)
            {
                string validated = "";
                foreach (char c in value) { char v = Validate(validated, validated.Length, c); if (v != 0) validated += v; }
                value = validated;
            }
            m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            else if (m_CaretSelectPosition > m_Text.Length) m_CaretSelectPosition = m_Text.Length;
            UpdateLabel();
        }

        protected void SendOnSubmit() => m_OnEndEdit?.Invoke(m_Text);

        public void ForceLabelUpdate() => UpdateLabel();

        // The label shows the text (masked for passwords); the placeholder shows while the text is empty.
        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent == null) return;
            m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_ShouldActivateNextUpdate = true;
        }

        // Focus takes effect at the next LateUpdate: the field becomes selected, takes input and selects all its text.
        void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null) return;
            if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            SelectAll();
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (IsInteractable())
            {
                if (m_WasCanceled) SetText(m_OriginalText);
                m_CaretPosition = m_CaretSelectPosition = 0;
                SendOnSubmit();
            }
            UpdateLabel();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!isFocused) ActivateInputFieldInternal();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            m_ShouldActivateNextUpdate = false;
            base.OnDisable();
        }

        protected void SelectAll()
        {
            caretPositionInternal = m_Text.Length;
            caretSelectPositionInternal = 0;
        }

        public void MoveTextEnd(bool shift)
        {
            if (shift) caretSelectPositionInternal = m_Text.Length;
            else caretPositionInternal = caretSelectPositionInternal = m_Text.Length;
            UpdateLabel();
        }

        public void MoveTextStart(bool shift)
        {
            if (shift) caretSelectPositionInternal = 0;
            else caretPositionInternal = caretSelectPositionInternal = 0;
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (m_ShouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>
        /// A click here only starts editing: the stub has no pointer-down or drag handling of its
        /// own, so the caret is not placed under the pointer as Unity places it.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        // One key event: editing keys, Ctrl shortcuts, Return/Escape, or a typed character.
        public void ProcessEvent(Event e) => KeyPressed(e);

        /// <summary>
        /// Up and Down arrows are not handled, and Ctrl with Left or Right moves one character
        /// rather than a word, unlike Unity; Ctrl+C in a password field leaves the clipboard as it
        /// was, where Unity empties it.
        /// </summary>
        protected EditState KeyPressed(Event e)
        {
            bool ctrl = e.control;
            switch (e.keyCode)
            {
                case KeyCode.Backspace: Backspace(); return EditState.Continue;
                case KeyCode.Delete: ForwardSpace(); return EditState.Continue;
                case KeyCode.Home: MoveTextStart(e.shift); return EditState.Continue;
                case KeyCode.End: MoveTextEnd(e.shift); return EditState.Continue;
                case KeyCode.LeftArrow: MoveCaret(-1, e.shift); return EditState.Continue;
                case KeyCode.RightArrow: MoveCaret(1, e.shift); return EditState.Continue;
                case KeyCode.A when ctrl: SelectAll(); return EditState.Continue;
                case KeyCode.C when ctrl: if (m_InputType != InputType.Password) GUIUtility.systemCopyBuffer = SelectedText(); return EditState.Continue;
                case KeyCode.V when ctrl: Append(GUIUtility.systemCopyBuffer ?? ""); return EditState.Continue;
                case KeyCode.X when ctrl:
                    if (m_InputType != InputType.Password) GUIUtility.systemCopyBuffer = SelectedText();
                    Delete(); UpdateLabel();
                    return EditState.Continue;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (m_LineType != LineType.MultiLineNewline) return EditState.Finish;
                    break;
                case KeyCode.Escape:
                    m_WasCanceled = true;
                    return EditState.Finish;
            }
            char c = e.character;
            if (m_LineType == LineType.SingleLine && (c == '\t' || c == '\r' || c == '\n')) return EditState.Continue;
            if (c == '\r' || c == (char)3) c = '\n';
            if (c != 0) Append(c);
            return EditState.Continue;
        }

        string SelectedText()
        {
            if (!hasSelection) return "";
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition), end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            return m_Text.Substring(start, end - start);
        }

        void MoveCaret(int step, bool shift)
        {
            if (hasSelection && !shift)
            {
                int p = step < 0 ? Math.Min(m_CaretPosition, m_CaretSelectPosition) : Math.Max(m_CaretPosition, m_CaretSelectPosition);
                caretPositionInternal = caretSelectPositionInternal = p;
                return;
            }
            caretSelectPositionInternal = m_CaretSelectPosition + step;
            if (!shift) caretPositionInternal = m_CaretSelectPosition;
        }

        void Delete()
        {
            if (m_ReadOnly || !hasSelection) return;
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition), end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            m_Text = m_Text.Substring(0, start) + m_Text.Substring(end);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        void ForwardSpace()
        {
            if (m_ReadOnly) return;
            if (hasSelection) Delete();
            else if (m_CaretPosition < m_Text.Length) m_Text = m_Text.Remove(m_CaretPosition, 1);
            else return;
            UpdateLabel();
        }

        void Backspace()
        {
            if (m_ReadOnly) return;
            if (hasSelection) Delete();
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
            }
            else return;
            UpdateLabel();
        }

        protected virtual void Append(string input)
        {
            if (m_ReadOnly) return;
            foreach (char c in input)
                if (c >= ' ' || c == '\t' || c == '\r' || c == 10 || c == '\n') Append(c);
        }

        protected virtual void Append(char input)
        {
            // The stub has no onValidateInput hook; Unity's InputField calls that delegate, when
            // set, in place of the built-in validation.
            if (char.IsSurrogate(input) || m_ReadOnly) return;
            if (m_CharacterValidation != CharacterValidation.None) input = Validate(m_Text, m_CaretPosition, input);
            if (input == 0) return;
            Insert(input);
        }

        // Replaces the selection, or inserts at the caret while under the limit.
        void Insert(char c)
        {
            if (m_ReadOnly) return;
            if (hasSelection) Delete();
            else if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) return;
            m_Text = m_Text.Insert(m_CaretPosition, c.ToString());
            m_CaretPosition = m_CaretSelectPosition = m_CaretPosition + 1;
            UpdateLabel();
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && !text.StartsWith("-")) return ch;
                    return (char)0;
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && !text.StartsWith("-")) return ch;
                    if ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
                    return (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
                // Unity's Name validation also sets letter case (a capital at the start or after a
                // space, lower case elsewhere) and refuses repeated spaces and apostrophes; here
                // any letter passes as typed.
                case CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : (char)0;
                // Unity accepts at most one '@' and no dot straight after another; this stub lets
                // both through.
                case CharacterValidation.EmailAddress:
                    return ch < 128 && (char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) ? ch : (char)0;
                default:
                    return ch;
            }
        }

        protected override void Start()
        {
            base.Start();
            UpdateLabel();
        }
    }
}
