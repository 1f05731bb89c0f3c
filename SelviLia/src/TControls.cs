using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelviLia
{
    /// <summary>
    /// Format eines TTextBox; None prüft nichts.
    /// </summary>
    public enum TextBoxFormatType
    {
        None,
        Date,
        Integer,
        Decimal,
        Money
    }

    public interface IUndoable
    {
        bool CanUndo { get; }
        bool Undo();
        bool DoUndo();
    }

    /// <summary>
    /// Eingabe mit Vorgabewert (z.B. für "unverändert"-Prüfungen).
    /// </summary>
    public interface IDefaultable
    {
        object GetCurrentValue();
        object GetDefault();
        void ResetValue_ToDefaultValue();
        bool IsValue_DefaultValue();
        void BeginDefaultValueChange();
        void EndDefaultValueChange();
    }

    public enum TThreadOperation
    {
        DataINput,
        CreateJournalList,
        DMSPreSelectedChanged
    }

    public class TCheckBox : CheckBox
    {
    }

    /// <summary>
    /// Liste der Vorschau-Dokumente, kennt ihre PreviewListBox.
    /// </summary>
    public class TListBox : ListBox
    {
        public PreviewListBox plbParent { get; set; }
    }

    /// <summary>
    /// Kontextmenü, das mit dem Programmzoom skaliert.
    /// </summary>
    public class TContextMenu : ContextMenu
    {
        public static double ZoomFactor { get; set; }

        protected override void OnOpened(RoutedEventArgs e)
        {
            if (ZoomFactor > 0)
                LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor);
            base.OnOpened(e);
        }
    }

    /// <summary>
    /// Kennzeichen im Tag gestylter ComboBoxen; die Fokusführung lässt deren inneres Textfeld Enter selbst behandeln.
    /// </summary>
    public class StyledCombo2
    {
    }

    public static class ControlHelper
    {
        /// <summary>Titel der Meldungsfenster.</summary>
        public static string AppTitle { get; set; }

        /// <summary>min und max eingeschlossen.</summary>
        public static bool Between(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        /// <summary>true, wenn das Vordergrundfenster zu diesem Prozess gehört.</summary>
        public static bool IsApplicationActive()
        {
            IntPtr hwnd = GetForegroundWindow();
            if (hwnd == IntPtr.Zero)
                return false;
            int pid;
            GetWindowThreadProcessId(hwnd, out pid);
            return pid == Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Verpackt die Objekte als PflegeListBoxItems; displayMember sind Eigenschaftsnamen ("A B", "A_B"),
        /// tooltipMember die Eigenschaft des Tooltips der zweiten Zeile.
        /// </summary>
        public static List<PflegeListBoxItem> ToPflegeList(this IEnumerable list, string displayMember, string tooltipMember,
            Func<object, bool> istDeaktiviert = null, Func<object, bool> istDurchgestrichen = null,
            Func<object, bool> checkBox1 = null, Func<object, bool> checkBox2 = null)
        {
            var result = new List<PflegeListBoxItem>();
            if (list == null)
                return result;
            foreach (var o in list)
            {
                result.Add(new PflegeListBoxItem
                {
                    Content = o,
                    DisplayMemberPropertyName = displayMember,
                    DisplayMember2ToolTipPropertyName = tooltipMember,
                    IstDeaktiviertFunc = istDeaktiviert,
                    IstDurchgestrichenFunc = istDurchgestrichen,
                    CheckBox1Func = checkBox1,
                    CheckBox2Func = checkBox2
                });
            }
            return result;
        }

        /// <summary>Ein PflegeListBoxItem liefert seinen Inhalt als T, sonst das Objekt selbst als T.</summary>
        public static T GetObject<T>(this object o) where T : class
        {
            var item = o as PflegeListBoxItem;
            if (item != null)
                return item.Content as T;
            return o as T;
        }

        public static int? TryGetInt<T>(T o, Func<T, int> f) where T : class
        {
            return o == null ? (int?)null : f(o);
        }

        public static string TryGetString<T>(T o, Func<T, string> f) where T : class
        {
            return o == null ? null : f(o);
        }
    }

    /// <summary>
    /// Sanduhr für die Dauer eines using-Blocks; mit deferred erst ab ShowWait().
    /// </summary>
    public class CursorManager : IDisposable
    {
        private readonly FrameworkElement _Owner;
        private readonly Cursor _Previous;

        public CursorManager(FrameworkElement owner) : this(owner, false)
        {
        }

        public CursorManager(FrameworkElement owner, bool deferred)
        {
            _Owner = owner;
            _Previous = owner == null ? null : owner.Cursor;
            if (!deferred)
                ShowWait();
        }

        public void ShowWait()
        {
            if (_Owner != null)
                _Owner.Cursor = Cursors.Wait;
        }

        public void ShowDefault()
        {
            if (_Owner != null)
                _Owner.Cursor = _Previous;
        }

        public void Dispose()
        {
            ShowDefault();
        }
    }
}
