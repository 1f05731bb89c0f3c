using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelviLia
{
    /// <summary>
    /// Fokusring einer Seite: merkt das zuletzt fokussierte Element, wählt das erste an, meldet Fokuswechsel
    /// (abbrechbar) und mögliche Änderungen; Enter springt (bei CreateManager(true)) weiter, Escape macht
    /// eine Eingabe rückgängig, solange UndoHandledOtherwise nicht gesetzt ist.
    /// </summary>
    public class QUAVABEXFocusManager
    {
        /// <summary>
        /// Listeners set handled to true to cancel the focus change, so focus stays on the element
        /// that was about to lose it.
        /// </summary>
        public delegate void dlgLostFocus(object sender, object newFocusedElement, out bool handled);
        public delegate void dlgElementGotFocus(object sender);
        public delegate void dlgElementMayBeChanged(object sender);

        public event dlgLostFocus ElementGotFocus;
        public event dlgElementGotFocus Element_GotFocusPseudoFocus;
        public event dlgElementMayBeChanged Element_MayBeChanged;

        private readonly List<FrameworkElement> _Elements = new List<FrameworkElement>();
        private readonly bool _EnterMovesFocus;
        private FrameworkElement _LastFocused;

        private QUAVABEXFocusManager(bool enterMovesFocus)
        {
            _EnterMovesFocus = enterMovesFocus;
        }

        public static QUAVABEXFocusManager CreateManager(bool enterMovesFocus)
        {
            return new QUAVABEXFocusManager(enterMovesFocus);
        }

        public Window MainWindow { get; set; }

        public bool UndoHandledOtherwise { get; set; }

        public void Add(FrameworkElement element)
        {
            // Duplicates are ignored because adding an element twice would attach every handler
            // twice and raise each event twice.
            if (element == null || _Elements.Contains(element))
                return;
            _Elements.Add(element);
            element.GotKeyboardFocus += Element_GotKeyboardFocus;
            element.PreviewLostKeyboardFocus += Element_PreviewLostKeyboardFocus;
            element.PreviewKeyDown += Element_PreviewKeyDown;
            // Only the first matching type gets a change handler. Types not listed raise no
            // MayBeChanged.
            if (element is TextBoxBase)
                ((TextBoxBase)element).TextChanged += (s, e) => RaiseMayBeChanged(s);
            else if (element is ToggleButton)
                ((ToggleButton)element).Click += (s, e) => RaiseMayBeChanged(s);
            else if (element is Selector)
                ((Selector)element).SelectionChanged += (s, e) => RaiseMayBeChanged(s);
            else if (element is PasswordBox)
                ((PasswordBox)element).PasswordChanged += (s, e) => RaiseMayBeChanged(s);
        }

        private void RaiseMayBeChanged(object sender)
        {
            if (Element_MayBeChanged != null)
                Element_MayBeChanged(sender);
        }

        private void Element_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // GotKeyboardFocus bubbles, so focus entering a child of a registered element also
            // records that element.
            _LastFocused = sender as FrameworkElement;
            if (Element_GotFocusPseudoFocus != null)
                Element_GotFocusPseudoFocus(sender);
        }

        private void Element_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Fokuswechsel innerhalb des Elements (z.B. in sein Textfeld) zählen nicht.
            if (ElementGotFocus == null || (e.NewFocus is DependencyObject && element.IsAncestorOf((DependencyObject)e.NewFocus)))
                return;
            bool handled;
            // Cancelling here sets e.Handled in the preview event, which keeps keyboard focus
            // where it is.
            ElementGotFocus(sender, e.NewFocus, out handled);
            if (handled)
                e.Handled = true;
        }

        private void Element_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape counts as handled only if Undo returns true. Otherwise it keeps routing to
            // other handlers.
            if (e.Key == Key.Escape && !UndoHandledOtherwise && sender is IUndoable && ((IUndoable)sender).CanUndo)
            {
                e.Handled = ((IUndoable)sender).Undo();
            }
            else if (e.Key == Key.Enter && _EnterMovesFocus && Keyboard.Modifiers == ModifierKeys.None && !(sender is Button) && !(sender is ListView))
            {
                MoveFocusNextForElement((FrameworkElement)sender, e);
            }
        }

        private static bool CanSelect(FrameworkElement element)
        {
            return element.IsVisible && element.IsEnabled && element.Focusable;
        }

        /// <summary>Fokussiert das erste anwählbare Element; selectAll markiert den Text eines Textfelds.</summary>
        public void SelectFirst(bool selectAll = true)
        {
            // Picks the first element in Add order, not tab order, that is visible, enabled and
            // focusable.
            var first = _Elements.FirstOrDefault(CanSelect);
            if (first == null)
                return;
            first.Focus();
            if (selectAll && first is TextBox)
                ((TextBox)first).SelectAll();
        }

        public bool TrySelectLastFocused()
        {
            // Returns false if the last focused element has since become hidden, disabled or
            // unfocusable.
            if (_LastFocused == null || !CanSelect(_LastFocused))
                return false;
            return _LastFocused.Focus();
        }

        public void TrySelectLastFocusedWithDelay(Dispatcher dispatcher)
        {
            // Input priority runs after queued layout, render and Loaded work, so elements shown
            // meanwhile can take focus.
            dispatcher.BeginInvoke(new Action(() => TrySelectLastFocused()), DispatcherPriority.Input);
        }

        public void TrySelectFirstWithDelay(Dispatcher dispatcher)
        {
            dispatcher.BeginInvoke(new Action(() => SelectFirst()), DispatcherPriority.Input);
        }

        public static bool MoveFocusNextForElement(FrameworkElement element)
        {
            return element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static bool MoveFocusNextForElement(FrameworkElement element, KeyEventArgs e)
        {
            bool moved = MoveFocusNextForElement(element);
            // Handled only when focus really moved, so Enter on the last element still reaches
            // other handlers. A null e is allowed.
            if (e != null)
                e.Handled = moved;
            return moved;
        }

        public static void MoveFocusNextForElementWithDelay(FrameworkElement element, Dispatcher dispatcher)
        {
            dispatcher.BeginInvoke(new Action(() => MoveFocusNextForElement(element)), DispatcherPriority.Input);
        }
    }
}
