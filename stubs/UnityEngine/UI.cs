// Stand-in for the Unity engine (UnityEngine.UI): controls as plain state with their change
// events, raised only when a value changes, as in Unity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        /// <summary>
        /// Estimated: a character is half the font size wide.
        /// </summary>
        public float preferredWidth
        {
            get { return m_Text.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f; }
        }

        /// <summary>
        /// Estimated: a line is the font size high.
        /// </summary>
        public float preferredHeight
        {
            get { return m_Text.Split('\n').Length * m_FontSize; }
        }
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color disabledColor;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public bool IsInteractable()
        {
            // Only the flag counts here; Unity also returns false when an enclosing CanvasGroup
            // forbids interaction.
            return m_Interactable;
        }

        public void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// A press selects the control, as a click does in Unity.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable()) Select();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        /// <summary>
        /// Turning on turns the group's other active toggles off first.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // Turning off always succeeds here; in Unity, a toggle in a group that does not
                // allow switch-off, which is the default, stays on when it is the last one on.
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    foreach (Toggle other in Engine.FindObjects(typeof(Toggle)).Cast<Toggle>().Where(t => t != this && t.m_Group == m_Group))
                    {
                        other.isOn = false;
                    }
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Toggles whose group it is: at most one of them is on.
    /// </summary>
    public class ToggleGroup : MonoBehaviour
    {
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; this.value = m_Value; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        /// <summary>
        /// Clamped to minValue..maxValue; the event comes only when the clamped value differs.
        /// </summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                // System.Math.Clamp throws when minValue exceeds maxValue, so setting minValue
                // above maxValue throws here; Unity's Mathf.Clamp does not throw.
                float clamped = System.Math.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = System.Math.Clamp(value, 0f, 1f);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        /// <summary>
        /// A different value is clamped into the options and always raises the event, even when
        /// the clamp lands on the current one; with no options nothing changes.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = System.Math.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options.Select(x => new OptionData(x)));
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            // Setting text raises no event here; Unity's InputField raises onValueChanged when the
            // text changes.
            set { m_Text = value ?? ""; }
        }
    }

    /// <summary>
    /// A change of its vertical scrollbar raises onValueChanged with the new position.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        private void OnEnable()
        {
            m_VerticalScrollbar?.onValueChanged.AddListener(onScrollbar);
        }

        private void OnDisable()
        {
            m_VerticalScrollbar?.onValueChanged.RemoveListener(onScrollbar);
        }

        private void onScrollbar(float value)
        {
            // Here x is always 0 and the event comes at once; Unity reports the full normalized
            // position and raises the event in its LateUpdate.
            onValueChanged.Invoke(new Vector2(0, value));
        }
    }
}
