// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown (widgets hold their state; nothing is drawn).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        private string current = "";

        public bool isFocused { get; private set; }

        public string text
        {
            get => current;
            set
            {
                string v = value ?? "";
                if (v == current)
                {
                    return;
                }
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            current = input ?? "";
        }

        /// <summary>
        /// This only sets the focus flag, which nothing here clears, whereas TextMeshPro's field
        /// also starts editing and loses focus when deselected.
        /// </summary>
        public void ActivateInputField()
        {
            isFocused = true;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        private int current;

        public int value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        /// <summary>
        /// This is empty because nothing is drawn, whereas TextMeshPro's dropdown updates its
        /// caption from the chosen option.
        /// </summary>
        public void RefreshShownValue()
        {
        }

        private void Set(int input, bool notify)
        {
            int old = current;
            current = options.Count > 0 ? Mathf.Clamp(input, 0, options.Count - 1) : input;
            if (notify && old != current)
            {
                onValueChanged.Invoke(current);
            }
        }
    }
}
