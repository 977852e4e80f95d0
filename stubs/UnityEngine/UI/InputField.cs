// Stand-in for UnityEngine.UI.InputField (Unity UI package, not available here): real in its text, caret, selection, focus and events;
// it reads no keyboard itself, keys reach it only through ProcessEvent.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum InputType { Standard, AutoCorrect, Password }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        protected enum EditState { Continue, Finish }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        OnValidateInput m_OnValidateInput;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_ShouldActivateOnSelect = true;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;
        bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;
        bool m_WasCanceled;
        string m_OriginalText = "";

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; if (value == ContentType.Password) m_InputType = InputType.Password; } }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text.Substring(0, m_CharacterLimit), true); }
        }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool shouldActivateOnSelect { get => m_ShouldActivateOnSelect; set => m_ShouldActivateOnSelect = value; }
        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected int caretPositionInternal { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        protected int caretSelectPositionInternal { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int caretPosition { get => m_CaretSelectPosition; set { selectionAnchorPosition = value; selectionFocusPosition = value; } }
        public int selectionAnchorPosition { get => m_CaretPosition; set => caretPositionInternal = value; }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => caretSelectPositionInternal = value; }
        bool hasSelection => m_CaretPosition != m_CaretSelectPosition;

        // Null, NUL characters and (single line) line breaks are dropped, the limit applies, the caret stays in the text.
        void SetText(string value, bool sendCallback)
        {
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
            if (sendCallback) SendOnValueChanged();
            UpdateLabel();
        }

        protected void SendOnValueChanged() => m_OnValueChanged?.Invoke(m_Text);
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
                if (m_WasCanceled) SetText(m_OriginalText, true);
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
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) m_ShouldActivateNextUpdate = true;
        }

        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        // One key event: editing keys, Ctrl shortcuts, Return/Escape, or a typed character.
        public void ProcessEvent(Event e) => KeyPressed(e);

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
                    Delete(); SendOnValueChanged(); UpdateLabel();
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
            if (!multiLine && (c == '\t' || c == '\r' || c == '\n')) return EditState.Continue;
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
            SendOnValueChanged();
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
            SendOnValueChanged();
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
            if (char.IsSurrogate(input) || m_ReadOnly) return;
            if (m_OnValidateInput != null) input = m_OnValidateInput(m_Text, m_CaretPosition, input);
            else if (m_CharacterValidation != CharacterValidation.None) input = Validate(m_Text, m_CaretPosition, input);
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
            SendOnValueChanged();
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
                case CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : (char)0;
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
