/*
 * Keeps a fixed set of named integer, boolean and string settings in per-user registry values,
 * with the working copies held in typed entry objects. The static constructor puts every entry
 * into one of three lists by type. It loads each entry from the registry, falls back to its coded
 * default, then calls Save to rewrite values that did not parse. Each property setter updates its
 * entry and calls Save at once, which writes only entries flagged Changed and then treats their
 * current value as the new original. BeginReadOnly and EndReadOnly toggle one flag that makes
 * setters drop values and Save do nothing.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelneVio
{
    public static class ConfigStore
    {
        /// <summary>
        /// Reloads the string entry whose Name equals value from the registry, overwriting both its
        /// current and original value; an unknown name changes nothing, and the read-only flag is
        /// not consulted here.
        /// </summary>
        public static void RequeryString(string value)
        {
            foreach (ConfigValueString _configValueString in lstConfigValueStrings)
                {
                    // Names are compared with ordinal, case-sensitive string equality, so value
                    // must match the declared Name exactly.
                    if (_configValueString.Name == value)
                    {
                        // CreateSubKey opens the key or creates it when absent, so this read works
                        // even before anything was saved.
                        RegistryKey _regKey = Registry.CurrentUser.CreateSubKey(REGPATH);
                        // An absent value reads as an empty string here, not as the entry's
                        // declared default. AktValue is set before OrigValue, so when the stored
                        // text differs from the old OrigValue the setter flags Changed, and the
                        // next Save writes the same text back.
                        _configValueString.AktValue = _regKey.GetValue(_configValueString.Name, "").ToString();
                        _configValueString.OrigValue = _regKey.GetValue(_configValueString.Name, "").ToString();
                    }
                }
        }

        #region private Fields

        /// <summary>
        /// Subkey path below HKEY_CURRENT_USER, so each Windows user has separate settings; every
        /// read and write opens it afresh.
        /// </summary>
        private const string REGPATH = @"Software\Obleza Telnovia Apotheker-AG\JALVORA Couponing";

        /// <summary>
        /// A single flag, not a counter: one EndReadOnly ends read-only mode however many
        /// BeginReadOnly calls came before it. While true, setters discard values and Save returns
        /// without writing.
        /// </summary>
        private static bool _ReadOnly = false;

        /// <summary>
        /// One list per value type; Save and the static constructor walk only these lists, so a new
        /// setting needs its field, an Add in the static constructor and a property, or it is never
        /// loaded or written.
        /// </summary>
        static List<ConfigValue> lstConfigValues = new List<ConfigValue>();
        static List<ConfigValueBool> lstConfigValueBools = new List<ConfigValueBool>();
        static List<ConfigValueString> lstConfigValueStrings = new List<ConfigValueString>();


        //default values
        static ConfigValue _Left = new ConfigValue("Left", 0);
        /// <summary>
        /// Each constructor argument is the default used when the registry has no value of that
        /// name or the int and bool loaders cannot parse it; IsMaximized defaults to true.
        /// </summary>
        static ConfigValueBool _IsMaximized = new ConfigValueBool("IsMaximized", true);
        static ConfigValue _Top = new ConfigValue("Top", 0);
        /// <summary>
        /// With no stored settings, Width starts at 1024 and Height at 740, while Left and Top
        /// start at 0.
        /// </summary>
        static ConfigValue _Width = new ConfigValue("Width", 1024);
        static ConfigValue _Height = new ConfigValue("Height", 740);
        /// <summary>
        /// Every Zoom entry defaults to 100, and every Left and Top entry to 0.
        /// </summary>
        static ConfigValue _Zoom = new ConfigValue("Zoom", 100);
        static ConfigValue _ListenZoomBestandsliste = new ConfigValue("ListenZoomBestandsliste", 100);
        static ConfigValue _ListenZoomJournal = new ConfigValue("ListenZoomJournal", 100);
        static ConfigValue _ListenZoomUnternehmenskonto = new ConfigValue("ListenZoomUnternehmenskonto", 100);
        static ConfigValue _ListenZoomKundenkonto = new ConfigValue("ListenZoomKundenkonto", 100);
        static ConfigValue _ListenZoomDeckblatt = new ConfigValue("ListenZoomDeckblatt", 100);
        static ConfigValue _LBZoom = new ConfigValue("LBZoom", 100);
        static ConfigValue _KBZoom = new ConfigValue("KBZoom", 100);
        static ConfigValue _EBZoom = new ConfigValue("EBZoom", 100);
        static ConfigValue _ListenLeftBestandsliste = new ConfigValue("ListenLeftBestandsliste", 0);
        static ConfigValue _ListenLeftJournal = new ConfigValue("ListenLeftJournal", 0);
        static ConfigValue _ListenLeftUnternehmenskonto = new ConfigValue("ListenLeftUnternehmenskonto", 0);
        static ConfigValue _ListenLeftKundenkonto = new ConfigValue("ListenLeftKundenkonto", 0);
        static ConfigValue _ListenLeftDeckblatt = new ConfigValue("ListenLeftDeckblatt", 0);
        static ConfigValue _KBLeft = new ConfigValue("KBLeft", 0);
        static ConfigValue _LBLeft = new ConfigValue("LBLeft", 0);
        static ConfigValue _EBLeft = new ConfigValue("EBLeft", 0);
        static ConfigValue _ListenTopBestandsliste = new ConfigValue("ListenTopBestandsliste", 0);
        static ConfigValue _ListenTopJournal = new ConfigValue("ListenTopJournal", 0);
        static ConfigValue _ListenTopUnternehmenskonto = new ConfigValue("ListenTopUnternehmenskonto", 0);
        static ConfigValue _ListenTopKundenkonto = new ConfigValue("ListenTopKundenkonto", 0);
        static ConfigValue _ListenTopDeckblatt = new ConfigValue("ListenTopDeckblatt", 0);
        static ConfigValue _LBTop = new ConfigValue("LBTop", 0);
        static ConfigValue _KBTop = new ConfigValue("KBTop", 0);
        static ConfigValue _EBTop = new ConfigValue("EBTop", 0);
        /// <summary>
        /// The printer name defaults to the empty string and, unlike the int and bool entries, is
        /// taken from the registry as any text without parsing.
        /// </summary>
        static ConfigValueString _DefaultPrinter = new ConfigValueString("DefaultPrinter", "");

        /// <summary>
        /// Runs once, before the first use of any ConfigStore member, so the first property read
        /// already touches the registry; if it throws, the runtime wraps the error in a
        /// TypeInitializationException and the class stays unusable for the rest of the process.
        /// </summary>
        static ConfigStore()
        {
            // Only IsMaximized and DefaultPrinter go to the bool and string lists; all other
            // entries are integers.
            lstConfigValueBools.Add(_IsMaximized);
            lstConfigValues.Add(_Left);
            lstConfigValues.Add(_Top);
            lstConfigValues.Add(_Width);
            lstConfigValues.Add(_Height);
            lstConfigValues.Add(_Zoom);
            lstConfigValues.Add(_ListenZoomBestandsliste);
            lstConfigValues.Add(_ListenZoomJournal);
            lstConfigValues.Add(_ListenZoomUnternehmenskonto);
            lstConfigValues.Add(_ListenZoomKundenkonto);
            lstConfigValues.Add(_ListenZoomDeckblatt);
            lstConfigValues.Add(_LBZoom);
            lstConfigValues.Add(_KBZoom);
            lstConfigValues.Add(_EBZoom);
            lstConfigValues.Add(_ListenLeftBestandsliste);
            lstConfigValues.Add(_ListenLeftJournal);
            lstConfigValues.Add(_ListenLeftUnternehmenskonto);
            lstConfigValues.Add(_ListenLeftKundenkonto);
            lstConfigValues.Add(_ListenLeftDeckblatt);
            lstConfigValues.Add(_KBLeft);
            lstConfigValues.Add(_LBLeft);
            lstConfigValues.Add(_EBLeft);
            lstConfigValues.Add(_ListenTopBestandsliste);
            lstConfigValues.Add(_ListenTopJournal);
            lstConfigValues.Add(_ListenTopUnternehmenskonto);
            lstConfigValues.Add(_ListenTopKundenkonto);
            lstConfigValues.Add(_ListenTopDeckblatt);
            lstConfigValues.Add(_LBTop);
            lstConfigValues.Add(_KBTop);
            lstConfigValues.Add(_EBTop);
            lstConfigValueStrings.Add(_DefaultPrinter);


            // Opened with ReadWriteSubTree and created when missing; the loops below only read
            // through this handle, while Save opens its own.
            RegistryKey _regKey = Registry.CurrentUser.CreateSubKey(REGPATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

            #region read configurations

            //read configuration into local holders
            _ReadOnly = true;
            // A value written by Save comes back as an integer whose ToString parses. A missing
            // value yields the default itself through GetValue's second argument, which also
            // parses, so missing entries are not flagged and the Save at the end does not write
            // them.
            foreach (ConfigValue _configValue in lstConfigValues)
            {
                int _value = 0;
                // Example: a stored 1280 for Width gives AktValue = OrigValue = 1280 with Changed
                // false; stored text "abc" fails to parse and takes the else branch.
                if (int.TryParse(_regKey.GetValue(_configValue.Name, _configValue.OrigValue).ToString(), out _value))
                {
                    // The chained assignment sets OrigValue first, so the AktValue setter sees an
                    // equal value and leaves Changed false.
                    _configValue.AktValue = _configValue.OrigValue = _value;
                }
                else
                {
                    // Falls back to the coded default (1024 for Width) and sets Changed
                    // explicitly, because the setter sees no difference from OrigValue; the Save
                    // at the end then overwrites the unreadable value with the default.
                    _configValue.AktValue = _configValue.OrigValue;
                    _configValue.Changed = true;
                }
            }
            foreach (ConfigValueBool _configValueBool in lstConfigValueBools)
            {
                bool _value = false;
                // bool.TryParse accepts only "True" or "False" in any letter case, so a stored
                // "false" loads, while a stored number such as 1 fails and is replaced by the
                // default true on the closing Save.
                if (bool.TryParse(_regKey.GetValue(_configValueBool.Name, _configValueBool.OrigValue).ToString(), out _value))
                {
                    _configValueBool.AktValue = _configValueBool.OrigValue = _value;
                }
                else
                {
                    _configValueBool.AktValue = _configValueBool.OrigValue;
                    _configValueBool.Changed = true;
                }
            }

            foreach (ConfigValueString _configValueString in lstConfigValueStrings)
            {
                // Strings never fail to load: any stored value is taken as its ToString text, and
                // only an absent value falls back to the default. Changed is cleared explicitly,
                // so the constructor's Save never rewrites strings.
                _configValueString.AktValue = _configValueString.OrigValue = _regKey.GetValue(_configValueString.Name, _configValueString.OrigValue).ToString();
                _configValueString.Changed = false;
            }
            _ReadOnly = false;
            #endregion

            // Writes back only the entries flagged by failed parses; with readable data it opens
            // the key and writes nothing.
            Save();

        }

        #endregion

        #region public methods

        /// <summary>
        /// diables the save functionality
        /// </summary>
        public static void BeginReadOnly()
        {
            // Until EndReadOnly, property setters drop their values rather than keeping them for
            // later, and Save, including calls from other code, returns at once.
            _ReadOnly = true;
        }

        /// <summary>
        /// enables the save functionality
        /// </summary>
        public static void EndReadOnly()
        {
            // Re-enables writes but saves nothing itself; values assigned during read-only mode
            // were discarded and are not recovered.
            _ReadOnly = false;
        }

        #endregion

        #region properties

        /// <summary>
        /// Every property below follows this pattern: the getter returns the entry's current value,
        /// and the setter ignores the value in read-only mode or otherwise stores it and saves at
        /// once.
        /// </summary>
        public static int Left
        {
            get { return _Left.AktValue; }
            set
            {
                // The assignment is dropped, not deferred, so the getter keeps returning the old
                // value.
                if (_ReadOnly)
                {
                    return;
                }
                // The entry's setter flags Changed only when value differs from OrigValue, so
                // assigning the loaded value again writes nothing.
                _Left.AktValue = value;
                // Save writes every flagged entry across all three lists, not only this one;
                // afterwards OrigValue equals the new value and Changed is false.
                Save();
            }
        }

        /// <summary>
        /// Same pattern with a bool entry; Save stores it through SetValue, and the static
        /// constructor reads it back with bool.TryParse.
        /// </summary>
        public static bool IsMaximized
        {
            get { return _IsMaximized.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _IsMaximized.AktValue = value;
                Save();
            }
        }

        public static int Top
        {
            get { return _Top.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _Top.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// Example: setting Width to 1280 when OrigValue is 1024 flags the entry, then Save writes
        /// 1280 and moves OrigValue to 1280; setting 1280 again writes nothing.
        /// </summary>
        public static int Width
        {
            get { return _Width.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _Width.AktValue = value;
                Save();
            }
        }

        public static int Height
        {
            get { return _Height.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _Height.AktValue = value;
                Save();
            }
        }

        public static int Zoom
        {
            get { return _Zoom.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _Zoom.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// The ListenZoom, LBZoom, KBZoom and EBZoom properties behave like Zoom, each backed by
        /// its own registry value of the same name.
        /// </summary>
        public static int ListenZoomBestandsliste
        {
            get { return _ListenZoomBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenZoomBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomJournal
        {
            get { return _ListenZoomJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenZoomJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomUnternehmenskonto
        {
            get { return _ListenZoomUnternehmenskonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenZoomUnternehmenskonto.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomKundenkonto
        {
            get { return _ListenZoomKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenZoomKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomDeckblatt
        {
            get { return _ListenZoomDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenZoomDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int LBZoom
        {
            get { return _LBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _LBZoom.AktValue = value;
                Save();
            }
        }

        public static int KBZoom
        {
            get { return _KBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _KBZoom.AktValue = value;
                Save();
            }
        }

        public static int EBZoom
        {
            get { return _EBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _EBZoom.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// The ListenLeft, KBLeft, LBLeft and EBLeft properties behave like Left, each with default
        /// 0 and its own registry value.
        /// </summary>
        public static int ListenLeftBestandsliste
        {
            get { return _ListenLeftBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenLeftBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftJournal
        {
            get { return _ListenLeftJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenLeftJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftUnternehmenskonto
        {
            get { return _ListenLeftUnternehmenskonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenLeftUnternehmenskonto.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftKundenkonto
        {
            get { return _ListenLeftKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenLeftKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftDeckblatt
        {
            get { return _ListenLeftDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenLeftDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int KBLeft
        {
            get { return _KBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _KBLeft.AktValue = value;
                Save();
            }
        }

        public static int LBLeft
        {
            get { return _LBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _LBLeft.AktValue = value;
                Save();
            }
        }

        public static int EBLeft
        {
            get { return _EBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _EBLeft.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// The ListenTop, LBTop, KBTop and EBTop properties behave like Top, each with default 0
        /// and its own registry value.
        /// </summary>
        public static int ListenTopBestandsliste
        {
            get { return _ListenTopBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenTopBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenTopJournal
        {
            get { return _ListenTopJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenTopJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenTopUnternehmenskonto
        {
            get { return _ListenTopUnternehmenskonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenTopUnternehmenskonto.AktValue = value;
                Save();
            }
        }

        public static int ListenTopKundenkonto
        {
            get { return _ListenTopKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenTopKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenTopDeckblatt
        {
            get { return _ListenTopDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _ListenTopDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int LBTop
        {
            get { return _LBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _LBTop.AktValue = value;
                Save();
            }
        }

        public static int KBTop
        {
            get { return _KBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _KBTop.AktValue = value;
                Save();
            }
        }

        public static int EBTop
        {
            get { return _EBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                _EBTop.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// String setting whose value can also be reloaded from the registry through
        /// RequeryString("DefaultPrinter").
        /// </summary>
        public static string DefaultPrinter
        {
            get { return _DefaultPrinter.AktValue; }
            set
            {
                if (_ReadOnly)
                {
                    return;
                }
                // The entry compares strings by content, so assigning equal text in a different
                // string instance does not flag a write.
                _DefaultPrinter.AktValue = value;
                Save();
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// stored the chnaged values
        /// </summary>
        public static void Save()
        {
            // In read-only mode nothing is opened or written and all Changed flags stay set, so
            // the first Save after EndReadOnly still writes entries flagged earlier.
            if (!_ReadOnly)
            {
                // Opens or creates the key on each call; since setters call Save per assignment,
                // setting several properties opens and closes the key once per assignment.
                RegistryKey _regKey = Registry.CurrentUser.CreateSubKey(REGPATH);

                foreach (ConfigValue _configValue in lstConfigValues)
                {
                    if (_configValue.Changed)
                    {
                        // The int is passed as such and stored as an integer value, which the
                        // static constructor reads back through ToString and int.TryParse.
                        _regKey.SetValue(_configValue.Name, _configValue.AktValue);
                        // Clearing Changed and moving OrigValue to AktValue makes the entry count
                        // as unchanged until its value differs again.
                        _configValue.Changed = false;
                        _configValue.OrigValue = _configValue.AktValue;
                    }
                }
                foreach (ConfigValueBool _configValueBool in lstConfigValueBools)
                {
                    if (_configValueBool.Changed)
                    {
                        _regKey.SetValue(_configValueBool.Name, _configValueBool.AktValue);
                        _configValueBool.Changed = false;
                        _configValueBool.OrigValue = _configValueBool.AktValue;
                    }
                }
                foreach (ConfigValueString _configValueString in lstConfigValueStrings)
                {
                    if (_configValueString.Changed)
                    {
                        _regKey.SetValue(_configValueString.Name, _configValueString.AktValue);
                        _configValueString.Changed = false;
                        _configValueString.OrigValue = _configValueString.AktValue;
                    }
                }
                // Releases the handle opened above; the next Save or RequeryString opens a new
                // one.
                _regKey.Close();
            }
        }

        #endregion

    }
}
