/*
 * Wraps an arbitrary Content object as a list entry and derives its display text, sort order,
 * search score, key and styling from Content's public properties via reflection or from
 * caller-supplied functions. Order is resolved in a fixed sequence: a special element's own field,
 * then OrderOverride, then an int Order property found once on Content, then the value passed to
 * DefaultOrder. Filter scores a search string against the display text first and then against a
 * cached lowercased concatenation of Content's string properties. TheEmptyElement and
 * TheCreateElement are fixed labelled entries without Content.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;

namespace SelviLia
{
    public class PflegeListBoxItem : INotifyPropertyChanged
    {
        #region Suche
        /// <summary>
        /// Receives Content, the computed DisplayMember and the search text before lowercasing, and
        /// must return a score on the same scale as the constants below.
        /// </summary>
        public delegate int dlgDoSearch(object obj, string DisplayMember, string search);

        /// <summary>
        /// Score scale shared by Filter and SearchFunctionOverride. NO_MATCH excludes the item, and
        /// the three bands separate word matches, exact matches and prefix matches. Filter itself
        /// returns only each band's start value.
        /// </summary>
        public const int NO_MATCH = -1;
        public const int MATCH_RANGESTART = 0; //hoechster Wert 
        public const int MATCH_RANGEEND = 10000; //niedrigster Wert 
        public const int EXACT_MATCH_RANGESTART = 20000; //hoechster Wert 
        public const int EXACT_MATCH_RANGEEND = 30000; //niedrigster Wert 
        public const int START_MATCH_RANGESTART = 40000; //hoechster Wert 
        public const int START_MATCH_RANGEEND = 50000; //niedrigster Wert 

        public dlgDoSearch SearchFunctionOverride { get; set; }
        #endregion

        #region Reihenfolge
        #region Content.Order property
        private bool _getOrderChecked = false;
        private System.Reflection.MethodInfo _getOrder;
        public int? OrderOverride { get; set; }
        public int Order 
        {
            get 
            {
                // Order is a public field on the subclass that hides this property, so the cast
                // reads that field; reading this.Order here without the cast would call this
                // getter again.
                if (this is TheBaseSpecialElement)
                {
                    return ((TheBaseSpecialElement)this).Order;
                }
                else if (OrderOverride != null)
                {
                    return OrderOverride.Value;
                }
                else if (!_getOrderChecked)
                {
                    // The flag makes the reflection lookup of Content's Order accessor run once
                    // per item. This and later calls use _getOrder or fall back to the default.
                    _getOrderChecked = true;

                    if (Content != null)
                    {
                        if (Content.GetType().GetProperties().Any(n=>n.Name == "Order"))
                        {
                            // The first accessor is taken as the getter, and the cast below
                            // requires Content's Order to return an int, otherwise Invoke's result
                            // throws InvalidCastException.
                            _getOrder = Content.GetType().GetProperty("Order").GetAccessors()[0];
                        }
                    }
                }

                if (_getOrder != null)
                {
                    return (int)(_getOrder.Invoke(this.Content, null));
                }

                // Reached when Content is null or has no Order property; 0 unless DefaultOrder was
                // set.
                return _OrderDefault;
            }
        }
        private int _OrderDefault;
        public int DefaultOrder { set { _OrderDefault = value; } }
        #endregion
        #endregion


        /// <summary>
        /// DisplayMemberPropertyName is one property name, or two or three names joined by space or
        /// underscore (both split alike, so "A B_C" gives three parts). With Name="Laden" and
        /// Ort="Bonn", "Name Ort" yields "Laden  (Bonn)" and "Name_Ort" yields "Laden - Bonn"; four
        /// or more parts yield "". Every named property must return string and Content must be
        /// non-null.
        /// </summary>
        public string DisplayMember 
        {
            get 
            {
                if (string.IsNullOrEmpty(DisplayMemberPropertyName))
                {
                    return "";
                }
                else if (DisplayMemberPropertyName.Contains(' ') || DisplayMemberPropertyName.Contains('_'))//Multi
                {
                    string[] parts = DisplayMemberPropertyName.Split(' ', '_');

                    if (parts.Length == 2)
                    {
                        string tooltip = (string)(Content.GetType().GetProperty(parts[1]).GetAccessors()[0].Invoke(this.Content, null));

                        if (string.IsNullOrWhiteSpace(tooltip))
                        {
                            return (string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null));
                        }
                        else
                        {
                            // A non-blank tooltip value suppresses the appended second part,
                            // leaving only the first property's text.
                            if (string.IsNullOrWhiteSpace(DisplayMember2ToolTip))
                            {
                                if (DisplayMemberPropertyName.Contains('_'))
                                {
                                    return ((string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null)) + " - " + tooltip).Trim();
                                }
                                else
                                {
                                    return ((string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null)) + "  (" + tooltip + ")").Trim();
                                }
                            }
                            else
                            {
                                return ((string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null))).Trim();
                            }
                        }
                    }
                    else if (parts.Length == 3)
                    {
                        string thirdPart = (string)(Content.GetType().GetProperty(parts[2]).GetAccessors()[0].Invoke(this.Content, null));
                        // With a blank third part only the first two values joined by a space are
                        // shown; otherwise the third is appended in parentheses, e.g. "A B  (C)".
                        if (string.IsNullOrWhiteSpace(thirdPart))
                        {
                            string displayMember = (string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null)) + " " + (string)(Content.GetType().GetProperty(parts[1]).GetAccessors()[0].Invoke(this.Content, null));
                            displayMember = displayMember.Trim();
                            return displayMember;
                        }
                        else
                        {
                            string displayMember = ((string)(Content.GetType().GetProperty(parts[0]).GetAccessors()[0].Invoke(this.Content, null)) + " " + (string)(Content.GetType().GetProperty(parts[1]).GetAccessors()[0].Invoke(this.Content, null))).Trim();
                            return (displayMember + "  (" + thirdPart + ")").Trim();
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return (string)(Content.GetType().GetProperty(DisplayMemberPropertyName).GetAccessors()[0].Invoke(this.Content, null));
                }
            }
        }

        public Visibility DisplayMember2Visibility
        {
            get
            {
                return string.IsNullOrWhiteSpace(DisplayMember2) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Only a two-part, space-separated name yields a value here, so "Name_Ort" or a three-part
        /// name gives "".
        /// </summary>
        public string DisplayMember2
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayMemberPropertyName))
                {
                    return "";
                }
                else if (DisplayMemberPropertyName.Contains(' '))//Multi
                {
                    string[] parts = DisplayMemberPropertyName.Split(' ');

                    if (parts.Length == 2)
                    {
                        return (string)(Content.GetType().GetProperty(parts[1]).GetAccessors()[0].Invoke(this.Content, null));
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        public string DisplayMember2ToolTip
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayMember2ToolTipPropertyName))
                {
                    return "";
                }
                else
                {
                    return (string)(Content.GetType().GetProperty(DisplayMember2ToolTipPropertyName).GetAccessors()[0].Invoke(this.Content, null));
                }
            }
        }

        /// <summary>
        /// Null means no decoration; strikethrough only when IstDurchgestrichenFunc is set and
        /// returns true for Content.
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            get
            {
                if (IstDurchgestrichenFunc != null && IstDurchgestrichenFunc(this.Content))
                {
                    return System.Windows.TextDecorations.Strikethrough;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Most reflection-based members call Content.GetType(), so they throw when Content is null
        /// and a property name is configured.
        /// </summary>
        public object Content { get; set; }

        public Func<object, bool> IstDeaktiviertFunc { get; set; }
        public Func<object, bool> IstDurchgestrichenFunc { get; set; }
        public Func<object, bool> CheckBox1Func { get; set; }
        public Func<object, bool> CheckBox2Func { get; set; }
        public Func<object, bool> CheckBox3Func { get; set; }

        public string DisplayMemberPropertyName { get; set; }
        public string DisplayMember2ToolTipPropertyName { get; set; }

        #region Search
        /// <summary>
        /// Built on the first Filter call that reaches the word search and never rebuilt, so later
        /// changes to Content's string properties do not affect matching.
        /// </summary>
        private string _Search;
        /// <summary>
        /// Example with DisplayMember "Hauptstrasse": "hauptstrasse" returns 20000, "Haupt" returns
        /// 40000, and "str bonn" returns 0 only if both words occur in the cached search string. An
        /// empty search returns 40000 for any non-empty DisplayMember, because every string starts
        /// with "".
        /// </summary>
        public int Filter(string search)
        {
            if (SearchFunctionOverride != null)
            {
                return SearchFunctionOverride(Content, DisplayMember, search);
            }
            else
            {
                if (Content == null)
                {
                    return NO_MATCH;
                }
                else
                {
                    // Lowercasing both sides makes all three comparisons case-insensitive, using
                    // the current culture.
                    search = search.ToLower();

                    // The exact check must come first, since an exact match would also pass
                    // StartsWith and land in the prefix band.
                    if (DisplayMember != null && DisplayMember.ToLower() == search)
                    {
                        return EXACT_MATCH_RANGESTART;
                    }
                    else if (DisplayMember != null && DisplayMember.ToLower().StartsWith(search))
                    {
                        return START_MATCH_RANGESTART;
                    }
                    else
                    {
                        if (_Search == null)
                        {
                            _Search = GetSearchString(this);
                        }

                        // Every space-separated word must be contained somewhere; double spaces
                        // produce empty parts, which Contains always accepts.
                        foreach (string part in search.Split(' '))
                        {
                            if (_Search.Contains(part) == false)
                            {
                                return NO_MATCH;
                            }
                        }
                        return MATCH_RANGESTART;
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates each readable public string property of the unwrapped object, each followed
        /// by a space, then lowercases; Name="Laden", Ort="Bonn" gives "laden bonn " (null values
        /// add only the space).
        /// </summary>
        public static string GetSearchString(object c)
        {
            if (c is PflegeListBoxItem)
            {
                c = (c as PflegeListBoxItem).Content;
            }

            string rts = "";

            foreach (System.Reflection.PropertyInfo p in c.GetType().GetProperties())
            {
                if (p.PropertyType == typeof(string) && p.CanRead == true)
                {
                    string value = (string)p.GetAccessors()[0].Invoke(c, null);

                    rts = rts + value + " ";
                }
            }

            rts = rts.ToLower();
            return rts;
        }
        #endregion

        /// <summary>
        /// Builds the property name from the runtime type's short name plus "Nr" and returns that
        /// property's value as text, or null when Content's type has no such property.
        /// </summary>
        public string EntityKey 
        {
            get 
            {
                string propertyName = Content.GetType().Name;
                propertyName = propertyName + "Nr"; //zB LadenNr

                System.Reflection.PropertyInfo rts = Content.GetType().GetProperties().FirstOrDefault(n => n.Name == propertyName);

                if (rts != null)
                {
                    return rts.GetAccessors()[0].Invoke(Content, null).ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        public bool istDeaktiviert
        {
            get
            {
                // False when no function is set, so items are enabled by default.
                if (IstDeaktiviertFunc != null && IstDeaktiviertFunc(this.Content))
                    return true;
                else
                    return false;
            }
        }

        private Brush _istDeaktiviertColor = Brushes.Black;
        /// <summary>
        /// Unlike Background, setting this raises no PropertyChanged, so bound views pick up a new
        /// value only when they re-read it.
        /// </summary>
        public Brush istDeaktiviertColor
        {
            get
            {
                return _istDeaktiviertColor;
            }

            set
            {
                _istDeaktiviertColor = value;
            }
        }

        private Brush _background = Brushes.White;
        public Brush Background
        {
            get
            {
                return _background;
            }

            set
            {
                _background = value;
                RaisePropertyChanged("Background");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int IdTag { get; set; }
    }

    /// <summary>
    /// Redeclares INotifyPropertyChanged with its own PropertyChanged event, so subscribers reached
    /// through the interface get BezeichnungGesamt changes from this class, while base members such
    /// as Background raise the base event.
    /// </summary>
    public class TheBaseSpecialElement : PflegeListBoxItem, INotifyPropertyChanged
    {
        private string _Bezeichnung;
        /// <summary>
        /// Read by the base Order getter through a cast; assigned once by the constructor but
        /// public and writable.
        /// </summary>
        public int Order;

        public TheBaseSpecialElement(string bezeichnung, int order)
        {
            _Bezeichnung = bezeichnung;
            Order = order;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public string BezeichnungGesamt
        {
            get
            {
                return _Bezeichnung;
            }
            set
            {
                _Bezeichnung = value;
                NotifyPropertyChanged("BezeichnungGesamt");
            }
        }

        /// <summary>
        /// Hides rather than overrides the base property, so code holding a PflegeListBoxItem
        /// reference, including Filter, still gets the base DisplayMember.
        /// </summary>
        public string DisplayMember
        {
            get
            {
                return BezeichnungGesamt;
            }
        }

        /// <summary>
        /// Also a hiding member, seen only through a TheBaseSpecialElement-typed reference.
        /// </summary>
        public new bool istDeaktiviert { get { return false; } }

        public override string ToString()
        {
            return this.BezeichnungGesamt;
        }
        /// <summary>
        /// SuchText, Text and ToString all return the same label.
        /// </summary>
        public string SuchText()
        {
            return this.BezeichnungGesamt;
        }
        public string Text()
        {
            return this.BezeichnungGesamt;
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
    public class TheEmptyElement : TheBaseSpecialElement
    {
        /// <summary>
        /// Blank label with an order just below TheCreateElement's, both far above ordinary item
        /// orders.
        /// </summary>
        public TheEmptyElement() : base("", int.MaxValue - 3) { }
    }
    public class TheCreateElement : TheBaseSpecialElement
    {
        /// <summary>
        /// Order one above TheEmptyElement's, so the two keep a fixed relative position when
        /// ordered by Order.
        /// </summary>
        public TheCreateElement() : base("Neu anlegen...", int.MaxValue - 2) { }
    }
}
