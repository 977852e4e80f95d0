// Stand-in for UnityEngine.UI's Selectable, ColorBlock, Navigation, Button, Toggle and Slider (Unity UI package, not available here):
// real in their values and events; a click comes only from code that sends the pointer event.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock
    {
        [SerializeField] Color m_NormalColor;
        [SerializeField] Color m_HighlightedColor;
        [SerializeField] Color m_PressedColor;
        [SerializeField] Color m_SelectedColor;
        [SerializeField] Color m_DisabledColor;
        [SerializeField] float m_ColorMultiplier;
        [SerializeField] float m_FadeDuration;

        /// <summary>
        /// Only the normal colour has a setter in this stub; Unity's ColorBlock lets every colour,
        /// the multiplier and the fade duration be set.
        /// </summary>
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor => m_HighlightedColor;
        public Color pressedColor => m_PressedColor;
        public Color selectedColor => m_SelectedColor;
        public Color disabledColor => m_DisabledColor;
        public float colorMultiplier => m_ColorMultiplier;
        public float fadeDuration => m_FadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color(1f, 1f, 1f, 1f),
            m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
            m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
            m_SelectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
            m_DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };
    }

    [Serializable]
    public partial struct Navigation
    {
        /// <summary>
        /// Only None and Automatic exist in this stub; Unity's Navigation.Mode also has Horizontal,
        /// Vertical and Explicit, and here no neighbouring selectable is ever found to move to.
        /// </summary>
        [Flags] public enum Mode { None = 0, Automatic = 3 }

        [SerializeField] Mode m_Mode;

        public Mode mode => m_Mode;
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [DisallowMultipleComponent]
    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;

        bool isPointerInside, isPointerDown, hasSelection;

        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public Graphic targetGraphic => m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        /// <summary>
        /// Unity's Selectable also reports false when an enclosing CanvasGroup blocks interaction;
        /// this stub looks only at its own flag.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            InstantClearState();
            base.OnDisable();
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = false; isPointerDown = false; hasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
        }

        // Colour tint goes to the target graphic's renderer colour.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Colour tint is the only transition in this stub; Unity's Selectable can also swap
            // sprites or drive an Animator.
            if (!gameObject.activeInHierarchy || m_TargetGraphic == null) return;
            Color tint;
            switch (state)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                default: tint = m_Colors.normalColor; break;
            }
            m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        void EvaluateAndTransitionToSelectionState() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransitionToSelectionState(); }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }

        /// <summary>
        /// Unlike Unity's Button, this one has no submit handler, so only a pointer click reaches
        /// onClick.
        /// </summary>
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public partial class ToggleEvent : UnityEvent<bool> { }

        /// <summary>
        /// The stub has no ToggleGroup, so turning one toggle on leaves the others as they are,
        /// unlike a grouped toggle in Unity.
        /// </summary>
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn { get => m_IsOn; set => Set(value); }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            PlayEffect(toggleTransition == ToggleTransition.None);
            onValueChanged.Invoke(m_IsOn);
        }

        void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            PlayEffect(true);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
    }

    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// The stub has no fill, handle or direction and handles no pointer drag, so only code
        /// changes the value, unlike Unity's Slider.
        /// </summary>
        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public SliderEvent onValueChanged => m_OnValueChanged;

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        // The value is clamped (and rounded for whole numbers); listeners hear only a change.
        protected virtual void Set(float input)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            m_OnValueChanged.Invoke(newValue);
        }
    }
}
