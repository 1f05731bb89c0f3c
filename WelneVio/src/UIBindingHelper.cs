/*
 * Holds one shared, bindable IsBridalin flag. The static Current instance is created when the type
 * is initialized and raises PropertyChanged whenever the flag is set.
 */
using System;
using System.ComponentModel;

namespace WelneVio
{
    /// <summary>
    /// Diverse Properties
    /// </summary>
    public class UIBindingHelper : INotifyPropertyChanged
    {
        private bool _IsBridalin = false;
        public bool IsBridalin
        {
            get
            {
                return this._IsBridalin;
            }
            set
            {
                this._IsBridalin = value;
                // Raised on every assignment, even when the value does not change.
                this.RaisePropertyChanged("IsBridalin");
            }
        }

        public static UIBindingHelper Current = new UIBindingHelper();

        #region "Property Change"
        /// <summary>
        /// Occurs when an property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(String propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate if a handler
            // unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
