using System.Windows.Controls;

namespace WelneVio
{
    public class TTabItem : TabItem
    {
        /// <summary>
        /// IsReadOnly and both derived flags have no change notification, so bindings only see the
        /// values read at bind time.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// kombiniert ein Tabpage als Ausgewählt UND auch sichtbar
        /// (der IsSelected Status erhält Status der auch für unsichtbare TabItems gilt)
        /// </summary>
        public bool IsSelectedAndVisible { get { return this.IsSelected && this.IsVisible; } }

        /// <summary>
        /// kombiniert ein Tabpage als nicht IsReadOnly
        /// </summary>
        public bool IsNotReadOnly { get { return !this.IsReadOnly; } }
    }
}
