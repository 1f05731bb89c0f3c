/*
 * Declares nested types used by the Main ribbon window. One is a result object carrying the flags
 * from validating a Beleg plus an element to focus. Another is a record tying a ribbon radio
 * button to its ribbon tab, tab control, tab item, load delegate and focus helpers. The rest are
 * small enums with fixed numeric values.
 */
namespace WelneVio
{
    #region using
    using System;
    using System.Data.Entity;
    using System.Data.Objects.DataClasses;
    using System.IO.Packaging;
    using System.Linq.Expressions;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Xps.Packaging;
    using SelviLia;
    using SelviLia.PflegeControls;
    using AIT2CouponingData;
    using BLL;
    using DAL;
    using static DAL.DatendienstManager;
    using static DAL.SPAccess;
    using Microsoft.Win32;
    using PdfSharp.Xps;
    using Ribbon;
    using RibbonTab = Ribbon.Ribbon.RibbonTab;
    using TaskDialogInterop;
    #endregion

    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region <Opt>
        /// <summary>
        /// Plain mutable holder; every flag starts as false and ToFocus as null until a caller sets
        /// them.
        /// </summary>
        public class ValidateBelegResult
        {
            public bool Result
            {
                get;
                set;
            }
            public bool KeineBelegPositionen
            {
                get;
                set;
            }
            public bool DokuBelegOhneDokument
            {
                get;
                set;
            }
            public bool PossibleDokuBeleg
            {
                get;
                set;
            }
            public FrameworkElement ToFocus 
            {
                get; 
                set; 
            }
        }


        public class TabZuordnung
        {
            /// <summary>
            /// Only the first five arguments are required; the selector, Buchungsstatus and focus
            /// manager default to null. The focusedElement argument ends up in FM.
            /// </summary>
            public TabZuordnung(RibbonRadioButton rrb, RibbonTab rt, TabControl tc, TTabItem ti, Delegate loadData, Action<Buchungsstatus> selectFirstField = null, Buchungsstatus buchungsstatus = null, QUAVABEXFocusManager focusedElement = null)
            {
                this.RRB = rrb;
                this.RT = rt;
                this.TC = tc;
                this.TI = ti;
                this.LoadData = loadData;
                this.SelectFirstField = selectFirstField;
                this.Buchungsstatus = buchungsstatus;
                this.FM = focusedElement;
            }
            public RibbonRadioButton RRB
            {
                get;
                set;
            }
            public RibbonTab RT
            {
                get;
                set;
            }
            public TabControl TC
            {
                get;
                set;
            }
            public TTabItem TI
            {
                get;
                set;
            }
            /// <summary>
            /// Typed as plain Delegate, so any signature can be stored. Calling it needs
            /// DynamicInvoke or a cast to the matching delegate type, and a mismatch only shows at
            /// run time.
            /// </summary>
            public Delegate LoadData
            {
                get;
                set;
            }
            /// <summary>
            /// May be null when the constructor argument was omitted, so callers must check before
            /// invoking it.
            /// </summary>
            public Action<Buchungsstatus> SelectFirstField
            {
                get;
                set;
            }
            public Buchungsstatus Buchungsstatus
            {
                get;
                set;
            }
            public QUAVABEXFocusManager FM
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Explicit values keep casts to and from int stable if members are reordered.
        /// </summary>
        private enum Direction
        {
            Up = 0,
            Down = 1,
        }

        /// <summary>
        /// Values 0 to 2 are fixed, so stored or passed integers keep mapping to the same kind.
        /// </summary>
        public enum MaileoderDruckeArt
        {
            GSAnforderung = 0,
            Einzelnachweis = 1,
            Auswertungsprotokoll = 2,
        }

        private enum TaskBarLocation
        {
            TOP_OR_BOTTOM = 0,
            LEFT_OR_RIGHT = 1,
            UNKNOWN = 2,
        }

        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        static Main()
        {
        }

        #endregion
    }
}
