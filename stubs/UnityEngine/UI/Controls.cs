// Stand-in for Unity's UI controls: Selectable, Button, Toggle, ToggleGroup, InputField, Slider, Dropdown, ScrollRect.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(gameObject, false);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                Join();
            }
        }

        void OnEnable() => Join();
        void Join()
        {
            if (m_Group == null || !IsActive()) return;
            m_Group.RegisterToggle(this);
            if (m_IsOn) m_Group.NotifyToggleOn(this);
        }

        void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.IsActive() && IsActive() && (value || !m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            // When the group refuses a switch-off, the toggle stays on and no callback is sent;
            // Unity's Toggle still invokes onValueChanged, with true.
            if (sendCallback && m_IsOn == value) onValueChanged.Invoke(m_IsOn);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        [System.NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
        public bool AnyTogglesOn() => toggles.Exists(t => t != null && t.isOn);

        /// <summary>
        /// A toggle outside this group is accepted here, whereas Unity's ToggleGroup throws an
        /// ArgumentException for it.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            toggles.RemoveAll(t => t == null);
            foreach (var t in toggles.ToArray())
                if (t != toggle)
                {
                    if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public Text textComponent;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => m_Text;
            set
            {
                // The value is stored as given. Unity's InputField also strips line breaks from
                // single-line fields, validates characters and cuts the text to the character
                // limit.
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                UpdateLabel();
                onValueChanged.Invoke(value);
            }
        }

        void OnEnable() => UpdateLabel();
        void UpdateLabel()
        {
            if (textComponent != null) textComponent.text = m_Text;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = System.MathF.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public Text captionText;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Awake() => RefreshShownValue();

        void Set(int input, bool sendCallback)
        {
            if (m_Options.Count == 0 || (input = Mathf.Clamp(input, 0, m_Options.Count - 1)) == m_Value) return;
            m_Value = input;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
        }
    }

    /// <summary>
    /// All four drag handlers are empty, so dragging never moves content, while Unity's ScrollRect
    /// scrolls it.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public void OnInitializePotentialDrag(PointerEventData eventData) { }
        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData) { }
    }
}
