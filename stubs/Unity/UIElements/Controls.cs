// Stand-in for the UnityEngine.UIElements controls (Label, Button, fields, Foldout, ScrollView, Image; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    // Sends ChangeEvent<T> for a value change on an element that is in a panel, as Unity's controls do.
    internal static class ValueChange
    {
        internal static void Set<T>(VisualElement element, INotifyValueChanged<T> control, T newValue)
        {
            T previous = control.value;
            if (EqualityComparer<T>.Default.Equals(previous, newValue))
            {
                return;
            }
            control.SetValueWithoutNotify(newValue);
            if (element.panel == null)
            {
                return;
            }
            using (ChangeEvent<T> evt = ChangeEvent<T>.GetPooled(previous, control.value))
            {
                evt.target = element;
                element.SendEvent(evt);
            }
        }
    }

    // What UIHost.Type needs from a text field: set its value from typed text.
    internal interface IHostTextInput
    {
        void HostType(string text);
    }

    public class TextElement : BindableElement
    {
        public virtual string text { get; set; } = string.Empty;

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "text")
            {
                text = value;
            }
        }
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty)
        {
        }

        public Label(string text)
        {
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        Clickable m_Clickable;

        public Button() : this(null)
        {
        }

        public Button(Action clickEvent)
        {
            // No USS class such as "unity-button" is added, unlike Unity's Button, so stylesheet
            // selectors on that class match nothing here.
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                if (m_Clickable != null && m_Clickable.target == this)
                {
                    this.RemoveManipulator(m_Clickable);
                }
                m_Clickable = value;
                if (m_Clickable != null)
                {
                    this.AddManipulator(m_Clickable);
                }
            }
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null)
                {
                    clickable = new Clickable(value);
                }
                else
                {
                    m_Clickable.clicked += value;
                }
            }
            remove
            {
                if (m_Clickable != null)
                {
                    m_Clickable.clicked -= value;
                }
            }
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public Sprite sprite { get; set; }
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        TValueType m_Value;

        protected BaseField(string label)
        {
            focusable = true;
            // Only the label becomes a child; Unity's fields also build a visual input element and
            // add their USS classes.
            labelElement = new Label { name = "unity-label" };
            this.label = label;
        }

        public Label labelElement { get; }

        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value;
                if (string.IsNullOrEmpty(value))
                {
                    labelElement.RemoveFromHierarchy();
                }
                else if (labelElement.hierarchy.parent != this)
                {
                    hierarchy.Insert(0, labelElement);
                }
            }
        }

        public virtual TValueType value
        {
            get => m_Value;
            set => ValueChange.Set(this, this, value);
        }

        protected TValueType rawValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
        }

        internal virtual bool TryParseUxmlValue(string text, out TValueType result)
        {
            result = default;
            return false;
        }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "label")
            {
                label = value;
            }
            else if (attribute == "value" && TryParseUxmlValue(value, out TValueType v))
            {
                SetValueWithoutNotify(v);
            }
        }
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>, IHostTextInput
    {
        protected TextInputBaseField(string label, int maxLength) : base(label)
        {
            this.maxLength = maxLength;
        }

        public int maxLength { get; set; }
        public bool isDelayed { get; set; }
        public bool isReadOnly { get; set; }
        public bool isPasswordField { get; set; }
        public char maskChar { get; set; } = '*';
        public abstract string text { get; }

        internal override bool TryParseUxmlValue(string text, out TValueType result) => TryParseText(text, out result);

        internal abstract bool TryParseText(string text, out TValueType result);

        // Typing replaces the text; text that does not parse leaves the value as it was.
        void IHostTextInput.HostType(string typed)
        {
            if (isReadOnly)
            {
                return;
            }
            typed ??= string.Empty;
            if (maxLength >= 0 && typed.Length > maxLength)
            {
                typed = typed.Substring(0, maxLength);
            }
            if (TryParseText(typed, out TValueType v))
            {
                // isDelayed is never read: typed text is committed at once, while Unity waits for
                // Enter or focus loss when it is true.
                value = v;
            }
        }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            switch (attribute)
            {
                case "max-length":
                    maxLength = UxmlValues.Int(value, maxLength);
                    break;
                case "is-delayed":
                    isDelayed = UxmlValues.Bool(value);
                    break;
                case "readonly":
                case "is-read-only":
                    isReadOnly = UxmlValues.Bool(value);
                    break;
                case "password":
                case "is-password-field":
                    isPasswordField = UxmlValues.Bool(value);
                    break;
                default:
                    base.SetUxmlAttribute(attribute, value);
                    break;
            }
        }
    }

    public class TextField : TextInputBaseField<string>
    {
        public TextField() : this(null)
        {
        }

        public TextField(string label) : this(label, -1, false, false, '*')
        {
        }

        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar)
        {
        }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, maxLength)
        {
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            this.maskChar = maskChar;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline { get; set; }
        public override string text => value ?? string.Empty;

        internal override bool TryParseText(string text, out string result)
        {
            result = text;
            return true;
        }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "multiline")
            {
                multiline = UxmlValues.Bool(value);
            }
            else
            {
                base.SetUxmlAttribute(attribute, value);
            }
        }
    }

    public abstract class TextValueField<TValueType> : TextInputBaseField<TValueType>
    {
        protected TextValueField(string label, int maxLength) : base(label, maxLength)
        {
        }

        public override string text => ValueToString(value);

        protected abstract string ValueToString(TValueType value);
    }

    public class IntegerField : TextValueField<int>
    {
        public IntegerField() : this(null)
        {
        }

        public IntegerField(int maxLength) : this(null, maxLength)
        {
        }

        public IntegerField(string label, int maxLength = -1) : base(label, maxLength)
        {
        }

        protected override string ValueToString(int v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Only plain integers parse, so " 42 " gives 42 and "2+3" fails; Unity's number fields
        /// also evaluate such expressions, giving 5.
        /// </summary>
        internal override bool TryParseText(string text, out int result) =>
            int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
    }

    public class FloatField : TextValueField<float>
    {
        public FloatField() : this(null)
        {
        }

        public FloatField(int maxLength) : this(null, maxLength)
        {
        }

        public FloatField(string label, int maxLength = -1) : base(label, maxLength)
        {
        }

        protected override string ValueToString(float v) => v.ToString("g7", CultureInfo.InvariantCulture);

        /// <summary>
        /// As in IntegerField, expressions are not evaluated here, unlike Unity's FloatField.
        /// </summary>
        internal override bool TryParseText(string text, out float result) =>
            float.TryParse(text?.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null)
        {
        }

        public Toggle(string label) : base(label)
        {
            this.AddManipulator(new Clickable(() => value = !value));
        }

        /// <summary>
        /// Only stored; Unity's Toggle also adds or removes a Label child that shows this text.
        /// </summary>
        public string text { get; set; }

        internal override bool TryParseUxmlValue(string text, out bool result) => bool.TryParse(text, out result);

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "text")
            {
                text = value;
            }
            else
            {
                base.SetUxmlAttribute(attribute, value);
            }
        }
    }

    public class DropdownField : BaseField<string>
    {
        List<string> m_Choices = new List<string>();

        public DropdownField() : this(null)
        {
        }

        /// <summary>
        /// No menu opens on click, unlike Unity's DropdownField; the value changes only through
        /// value, index or SetValueWithoutNotify.
        /// </summary>
        public DropdownField(string label) : base(label)
        {
        }

        public DropdownField(List<string> choices, string defaultValue) : this(null, choices, defaultValue)
        {
        }

        public DropdownField(List<string> choices, int defaultIndex) : this(null, choices, defaultIndex)
        {
        }

        public DropdownField(string label, List<string> choices, string defaultValue) : this(label)
        {
            this.choices = choices;
            SetValueWithoutNotify(defaultValue);
        }

        public DropdownField(string label, List<string> choices, int defaultIndex) : this(label)
        {
            this.choices = choices;
            if (defaultIndex >= 0 && defaultIndex < m_Choices.Count)
            {
                SetValueWithoutNotify(m_Choices[defaultIndex]);
            }
        }

        public List<string> choices
        {
            get => m_Choices;
            set => m_Choices = value ?? throw new ArgumentNullException(nameof(value));
        }

        public int index
        {
            get => m_Choices.IndexOf(value);
            set
            {
                if (value != index)
                {
                    this.value = value >= 0 && value < m_Choices.Count ? m_Choices[value] : null;
                }
            }
        }

        public string text => value;

        internal override bool TryParseUxmlValue(string text, out string result)
        {
            result = text;
            return true;
        }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "choices")
            {
                m_Choices = new List<string>();
                foreach (string c in value.Split(','))
                {
                    m_Choices.Add(c.Trim());
                }
            }
            else if (attribute == "index")
            {
                int i = UxmlValues.Int(value, -1);
                if (i >= 0 && i < m_Choices.Count)
                {
                    SetValueWithoutNotify(m_Choices[i]);
                }
            }
            else
            {
                base.SetUxmlAttribute(attribute, value);
            }
        }
    }

    public class Slider : BaseField<float>
    {
        public Slider() : this(null)
        {
        }

        public Slider(float start, float end) : this(null, start, end)
        {
        }

        public Slider(string label, float start = 0f, float end = 10f) : base(label)
        {
            lowValue = start;
            highValue = end;
        }

        /// <summary>
        /// Plain properties: changing a bound does not re-clamp the current value, which Unity's
        /// Slider does.
        /// </summary>
        public float lowValue { get; set; }
        public float highValue { get; set; }

        public override float value
        {
            get => base.value;
            set => base.value = Mathf.Clamp(value, Math.Min(lowValue, highValue), Math.Max(lowValue, highValue));
        }

        internal override bool TryParseUxmlValue(string text, out float result) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "low-value")
            {
                lowValue = UxmlValues.Float(value, lowValue);
            }
            else if (attribute == "high-value")
            {
                highValue = UxmlValues.Float(value, highValue);
            }
            else
            {
                base.SetUxmlAttribute(attribute, value);
            }
        }
    }

    // A header toggle and a content container that is hidden while folded; open by default.
    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        readonly Toggle m_Toggle;
        readonly VisualElement m_Container;
        bool m_Value = true;

        public Foldout()
        {
            // The foldout itself gets no "unity-foldout" class, unlike Unity's Foldout.
            m_Toggle = new Toggle { name = "unity-foldout-toggle" };
            m_Toggle.AddToClassList("unity-foldout__toggle");
            m_Toggle.SetValueWithoutNotify(true);
            m_Toggle.RegisterValueChangedCallback(evt =>
            {
                evt.StopPropagation();
                value = m_Toggle.value;
            });
            hierarchy.Add(m_Toggle);
            m_Container = new VisualElement { name = "unity-content" };
            m_Container.AddToClassList("unity-foldout__content");
            hierarchy.Add(m_Container);
            RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == this)
                {
                    value = !value;
                }
            });
        }

        public override VisualElement contentContainer => m_Container;

        public string text
        {
            get => m_Toggle.text;
            set => m_Toggle.text = value;
        }

        public bool value
        {
            get => m_Value;
            set => ValueChange.Set(this, this, value);
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "text")
            {
                text = value;
            }
            else if (attribute == "value")
            {
                SetValueWithoutNotify(UxmlValues.Bool(value));
            }
        }
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }

    public class ScrollView : VisualElement
    {
        readonly VisualElement m_Content;

        public ScrollView() : this(ScrollViewMode.Vertical)
        {
        }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            m_Content = new VisualElement { name = "unity-content-container" };
            contentViewport.hierarchy.Add(m_Content);
            hierarchy.Add(contentViewport);
            mode = scrollViewMode;
        }

        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => m_Content;
        /// <summary>
        /// Only stored: no scrollers are built and content is neither clipped nor scrolled, unlike
        /// Unity's ScrollView.
        /// </summary>
        public ScrollViewMode mode { get; set; }

        internal override void SetUxmlAttribute(string attribute, string value)
        {
            if (attribute == "mode" && Enum.TryParse(value, true, out ScrollViewMode m))
            {
                mode = m;
            }
        }
    }

    // Reads UXML attribute values (invariant culture).
    internal static class UxmlValues
    {
        internal static bool Bool(string s) => string.Equals(s?.Trim(), "true", StringComparison.OrdinalIgnoreCase);

        internal static int Int(string s, int fallback) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;

        internal static float Float(string s, float fallback) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;
    }
}
