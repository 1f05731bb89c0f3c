/*
 * Base class for the maintenance controls, holding two read-only flags as dependency properties
 * with CLR wrappers and negated getters; IsReadOnlyUserEdit starts as true while IsReadOnly starts
 * as false.
 */
using System.Windows;
using System.Windows.Controls;


namespace SelviLia.PflegeControls
{
    public class PflegeControl : UserControl
    {

        public PflegeControl()
            : base()
        {
           

        }

        /// <summary>
        /// Both read-only flags are owned by PflegeControl, so bindings by ElementName see their
        /// changes. IsReadOnly defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PflegeControl), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            // The wrappers only forward to GetValue and SetValue, because bindings and styles set
            // the value through the property system and never call them.
            get { return (bool)GetValue(PflegeControl.IsReadOnlyProperty); }
            set { SetValue(PflegeControl.IsReadOnlyProperty, value); }
        }

        public bool IsNotReadOnly
        {
            // A plain computed getter that raises no change notification of its own, so a binding
            // to it does not refresh when IsReadOnly changes.
            get { return !(bool)GetValue(PflegeControl.IsReadOnlyProperty); }
        }

        public static readonly DependencyProperty IsReadOnlyUserEditProperty =
            DependencyProperty.Register("IsReadOnlyUserEdit", typeof(bool), typeof(PflegeControl), new PropertyMetadata(true));

        public bool IsReadOnlyUserEdit
        {
            get { return (bool)GetValue(PflegeControl.IsReadOnlyUserEditProperty); }
            set { SetValue(PflegeControl.IsReadOnlyUserEditProperty, value); }
        }

        public bool IsNotReadOnlyUserEdit
        {
            // Like IsNotReadOnly, this gives no notification when IsReadOnlyUserEdit changes.
            get { return !(bool)GetValue(PflegeControl.IsReadOnlyUserEditProperty); }
        }
    }
}
