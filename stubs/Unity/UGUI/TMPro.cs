// Stand-in for TMPro (TextMeshPro: TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown), not available outside the editor.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            // Only stores the string; TextMeshPro also marks the text mesh for rebuild and redraw.
            set { m_text = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        /// <summary>
        /// No onSubmit property exposes this event, unlike TMP_InputField, and this stub never
        /// raises it.
        /// </summary>
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged ??= new OnChangeEvent(); }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Never raised in this stub, since there is no focus or editing; TMP_InputField raises it
        /// when editing ends.
        /// </summary>
        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit ??= new SubmitEvent(); }
            set { m_OnEndEdit = value; }
        }

        public string text
        {
            get { return m_Text ?? ""; }
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            string newText = value ?? "";
            if (text == newText)
            {
                return;
            }
            m_Text = newText;
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public OptionData(Sprite image)
            {
                m_Image = image;
            }

            public OptionData(string text, Sprite image)
            {
                m_Text = text;
                m_Image = image;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options ??= new List<OptionData>(); }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged ??= new DropdownEvent(); }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string option in optionList)
            {
                options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> optionList)
        {
            options.AddRange(optionList);
            RefreshShownValue();
        }

        // Nothing is drawn: there is no caption to refresh.
        public void RefreshShownValue()
        {
        }

        // As TMP does: ignored when unchanged or when there are no options, else clamped to the options and raised.
        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = Math.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
