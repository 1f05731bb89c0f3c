/*
 * Turns the Enter key into a focus-advance key for any element whose IsEnabled attached property
 * is set to true. Setting the property subscribes a PreviewKeyDown handler on that element.
 * Because the event tunnels, the handler sees key presses from descendants before they do. For a
 * bare Enter the handler first skips excepted elements. It then either moves focus downward for a
 * few named fields or asks QUAVABEXFocusManager to advance, falling back to ordinary Next
 * traversal. Unloading the element removes both handlers.
 */
namespace WelneVio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelviLia;
    using SelviLia.PflegeControls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Manages key input for controls within a given UIElement.  This class
    /// provides an attached property which when enabled on a UIElement or
    /// its ancestors, will cause entry of the Enter keys to move the focus
    /// to the next traversable item.
    /// </summary>
    public class KeyTraversal
    {
        #region Fields

        /// <summary>
        /// Attached bool, default false. Its change callback wires or unwires the handlers, so only
        /// an actual change of the value has any effect.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty;

        /// <summary>
        /// Element names for which Enter is left alone. They are checked against the focused
        /// element itself and against the name of its nearest ComboBox parent.
        /// </summary>
        private static List<string> _traversalExceptions;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="KeyTraversal"/> class.
        /// </summary>
        static KeyTraversal()
        {
            IsEnabledProperty
                = DependencyProperty.RegisterAttached(
                    "IsEnabled",
                    typeof(bool),
                    typeof(KeyTraversal),
                    new UIPropertyMetadata(
                        false,
                        new PropertyChangedCallback(IsEnabledChanged)));
            _traversalExceptions = new List<string>();
            _traversalExceptions.Add("txtBenutzer");
            _traversalExceptions.Add("txtPasswort");
            _traversalExceptions.Add("cboJournalFilter");
        }

        #endregion // Constructors

        #region Dependency Property Accessors

        /// <summary>
        /// Sets the value of the <i>IsEnabled</i> dependency property.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Gets the value of the <i>IsEnabled</i> dependency property.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        #endregion // Dependency Property Accessors

        #region <EventHandlers>
        #region Event Handlers
        /// <summary>
        /// Handles the KeyDown event for the scope.
        /// </summary>
        private static void ue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // OriginalSource is the element that actually had focus, not the scope the handler is
            // attached to; sources that are not FrameworkElements are ignored.
            var element = e.OriginalSource as FrameworkElement;
            if (element == null)
                return;

            // Excepted elements keep their own Enter behaviour, because the event is neither
            // marked handled nor redirected.
            if ( IsException(element))
                return;

            if (e.Key == Key.Return)
            {
                // Enter with Shift, Ctrl or Alt passes through untouched; only a bare Enter is
                // taken over.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Handled is decided before focus moves. It is true except for the text box
                    // inside a ComboBox tagged with StyledCombo2, where the key keeps routing to
                    // the control.
                    e.Handled = IsHandled(element);
                    // && binds tighter than ||, so this reads as (txtKBMenge or
                    // txtKorrBBelegMenge, with a bool Tag that is false) or txtEBMenge or
                    // txtLBMenge. For example, txtKBMenge with Tag true, or with no Tag, takes the
                    // else branch.
                    if ((element.Name == "txtKBMenge" ||  element.Name == "txtKorrBBelegMenge") && element.Tag is bool && !((bool)element.Tag) || element.Name == "txtEBMenge" || element.Name == "txtLBMenge")
                    {
                        // PredictFocus only reports the element spatially below without moving
                        // focus; if it finds none, focus stays where it is.
                        var next = element.PredictFocus(FocusNavigationDirection.Down) as FrameworkElement;
                        if (next != null)
                            next.Focus();
                    }
                    else
                    {
                        // The standard Next traversal is used only when QUAVABEXFocusManager reports
                        // that it did not move focus.
                        if (QUAVABEXFocusManager.MoveFocusNextForElement(element, e) == false)
                        {
                            // Next follows tab order from the focused element.
                            TraversalRequest request = new TraversalRequest(
                            FocusNavigationDirection.Next);

                            element.MoveFocus(request);
                        }
                        
                    }

                }
            }
        }
        #endregion // Event Handlers

        /// <summary>
        /// Checks run in order and the first match returns true; false comes back only when no
        /// condition applies.
        /// </summary>
        private static bool IsException(FrameworkElement e)
        {
            if (e as TextBox != null)
            {
                // These three ancestor checks apply only to TextBoxes, so a text box inside these
                // controls keeps its own Enter handling.
                if(Helper.FindVisualParent<TExtendedAutoCompleteBox>(e) != null)
                    return true;

                if (Helper.FindVisualParent<PflegeListBox>(e) != null)
                    return true;

                if (Helper.FindVisualParent<TDocumentViewer>(e) != null)
                    return true;
            }

            if (e as TListView != null)
                return true;

            if (e as TListViewItem != null)
                return true;

            if (e as ComboBoxItem != null)
                return true;

            if (e as ComboBox != null)
            {
                if ((e as ComboBox).Name == "cboZoom" || (e as ComboBox).Name == "cboReorganisation")
                    return true;
            }

            if (e as Button != null)
                return true;

            // A single TextBox opts out by carrying the string "NoReturn" in its Tag.
            if (e as TextBox != null && (e as TextBox).Tag is string && ((e as TextBox).Tag as string) == "NoReturn")
                return true;

            // Matches a text box templated inside another TextBox that is itself templated inside
            // a TGridViewGroupPanel.
            if (e as TextBox != null && (e as TextBox).TemplatedParent is TextBox  && (e as TextBox).TemplatedParent is TextBox 
                && ((e as TextBox).TemplatedParent as TextBox).TemplatedParent is TGridViewGroupPanel )
                return true;

            if (_traversalExceptions.Contains(e.Name))
                return true;

            // Covers inner parts of an excepted combo box such as cboJournalFilter, whose own
            // names are not on the list.
            if (Helper.FindParent<ComboBox>(e) != null && _traversalExceptions.Contains(Helper.FindParent<ComboBox>(e).Name))
                    return true;

            return false; 

        }

        private static bool IsHandled(FrameworkElement e)
        {
            // Returning false leaves the Enter press unhandled so it still reaches this combo's
            // text box, while focus is advanced afterwards all the same.
            if( e as TextBox != null && (e.TemplatedParent as ComboBox) != null && (e.TemplatedParent as ComboBox).Tag is SelviLia.StyledCombo2 )
                return false; 

            return true; 
        }

        #region <Event Handlers>
        /// <summary>
        /// Handles the Unloaded event for the scope.
        /// </summary>
        private static void ue_Unloaded(object sender, RoutedEventArgs e)
        {
            var scope = sender as FrameworkElement;
            if (scope == null)
            {
                return;
            }

            // The IsEnabled value stays true after this, and the callback fires only on a change
            // of value, so the handlers are not attached again if the element is reloaded.
            scope.Unloaded -= ue_Unloaded;
            scope.PreviewKeyDown -= ue_PreviewKeyDown;
        }
        #endregion
        #endregion

        #region <Private Helpers>
        /// <summary>
        /// Handles changes to the IsEnabled dependency property.
        /// </summary>
        private static void IsEnabledChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var scope = d as FrameworkElement;
            if (scope == null)
                return;

            if ((bool)e.NewValue)
            {
                // Both handlers are attached only on a change to true. A change to false removes
                // PreviewKeyDown only, leaving Unloaded subscribed until the element unloads.
                scope.Unloaded += ue_Unloaded;
                scope.PreviewKeyDown += ue_PreviewKeyDown;
            }
            else
            {
                scope.PreviewKeyDown -= ue_PreviewKeyDown;
            }
        }
        #endregion // Private Helpers
    }
}
