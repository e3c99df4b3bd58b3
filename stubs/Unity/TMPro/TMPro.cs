// Stand-in for TMPro: TMP_Text, TextMeshProUGUI and TMP_Dropdown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData(string text)
            {
                _text = text;
            }

            /// <summary>
            /// Read-only here, while TextMesh Pro's OptionData also lets text be set.
            /// </summary>
            public string text
            {
                get { return _text; }
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        private readonly DropdownEvent _onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return _options; }
            set { _options = value; }
        }

        // Clamped to the options; a change raises onValueChanged.
        public int value
        {
            get { return _value; }
            // Unlike TextMesh Pro, this setter does not refresh the dropdown's shown caption.
            set
            {
                var newValue = _options.Count > 0 ? Mathf.Clamp(value, 0, _options.Count - 1) : value;
                if (newValue == _value)
                {
                    return;
                }
                _value = newValue;
                _onValueChanged.Invoke(_value);
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged; }
        }
    }
}
