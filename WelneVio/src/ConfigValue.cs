/*
 * Three parallel classes each hold one named setting with its original value (as last loaded or
 * saved), its current value and a Changed flag. The AktValue setter raises Changed whenever the
 * new value differs from OrigValue but never clears it, so setting a value back still counts as
 * changed until the owner clears the flag. AktValue reads as the type default (0, false or null)
 * until first assigned.
 */
using Microsoft.Win32;

namespace WelneVio
{
    public class ConfigValue
    {
        private readonly int _defaultValue;

        public ConfigValue(string name, int defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
            _defaultValue = defaultValue;
        }
        public string Name { get; set; }
        public int OrigValue { get; set; }
        private int _AktValue;
        public int AktValue
        {
            get { return _AktValue; }
            set
            {
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }

        /// <summary>
        /// Puts the constructor default straight into the field, bypassing the setter; Changed is
        /// raised only if that default differs from OrigValue (OrigValue 1280, default 1024 flags
        /// it), and an already raised flag is kept.
        /// </summary>
        internal void Reset()
        {
            if (_defaultValue != OrigValue)
            {
                Changed = true;
            }
            _AktValue = _defaultValue;
        }
    }

    public class ConfigValueBool
    {
        public ConfigValueBool(string name, bool defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
        }
        public string Name { get; set; }
        public bool OrigValue { get; set; }
        private bool _AktValue;
        public bool AktValue
        {
            get { return _AktValue; }
            set
            {
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }
    }

    /// <summary>
    /// Uses string !=, so the comparison is by content and case-sensitive, and null differs from
    /// any non-null text.
    /// </summary>
    public class ConfigValueString
    {
        public ConfigValueString(string name, string defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
        }
        public string Name { get; set; }
        public string OrigValue { get; set; }
        private string _AktValue;
        public string AktValue
        {
            get { return _AktValue; }
            set
            {
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }
    }
}
