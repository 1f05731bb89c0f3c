using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using AIT2CouponingData;

namespace SelviLia
{
    /// <summary>
    /// Container der TListView für Gruppenzeilen (TCollectionViewGroup) und Einträge; IsTFocused markiert den fokussierten Eintrag.
    /// </summary>
    public class TListViewItem : ListViewItem
    {
        public static readonly DependencyProperty IsTFocusedProperty = DependencyProperty.Register("IsTFocused", typeof(bool), typeof(TListViewItem), new PropertyMetadata(false));
        public static readonly DependencyProperty IsGroupProperty = DependencyProperty.Register("IsGroup", typeof(bool), typeof(TListViewItem), new PropertyMetadata(false));

        public TListViewItem()
        {
            Tracker = new ContainerTracking<TListViewItem>(this);
        }

        public ContainerTracking<TListViewItem> Tracker { get; private set; }
        public TListView ParentListView { get; set; }
        public TControlTemplateSelector TemplateSelector { get; set; }

        public bool IsTFocused
        {
            get { return (bool)GetValue(IsTFocusedProperty); }
            set { SetValue(IsTFocusedProperty, value); }
        }

        /// <summary>true, wenn der Container eine Gruppenzeile zeigt.</summary>
        public bool IsGroup
        {
            get { return (bool)GetValue(IsGroupProperty); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            SetValue(IsGroupProperty, newContent is TCollectionViewGroup);
            ApplyTemplateSelector();
        }

        private void ApplyTemplateSelector()
        {
            if (TemplateSelector == null)
                return;
            var template = TemplateSelector.SelectTemplate(Content);
            if (template != null)
                Template = template;
        }

        internal void OnColumnsChanged(GridViewColumnCollection columns, NotifyCollectionChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            if (e.Property == TListView.TemplateSelectorProperty)
            {
                TemplateSelector = e.NewValue as TControlTemplateSelector;
                ApplyTemplateSelector();
            }
        }
    }

    /// <summary>
    /// Suchleiste über der TListView (Teil ihres Templates): Tippen setzt den Filter der Liste.
    /// </summary>
    [TemplatePart(Name = "PART_Suchbox", Type = typeof(TextBox))]
    public class TGridViewGroupPanel : Control
    {
        static TGridViewGroupPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TGridViewGroupPanel), new FrameworkPropertyMetadata(typeof(TGridViewGroupPanel)));
        }

        public TextBox PART_SuchboxAccess { get; private set; }

        private TListView ParentListView
        {
            get { return Helper.FindVisualParent<TListView>(this); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (PART_SuchboxAccess != null)
                PART_SuchboxAccess.TextChanged -= Suchbox_TextChanged;
            PART_SuchboxAccess = GetTemplateChild("PART_Suchbox") as TextBox;
            if (PART_SuchboxAccess != null)
                PART_SuchboxAccess.TextChanged += Suchbox_TextChanged;
        }

        private void Suchbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var lv = ParentListView;
            if (lv != null && lv.GetFilterString() != PART_SuchboxAccess.Text)
                lv.SetFilterString(PART_SuchboxAccess.Text);
        }

        public void ClearSearchBox()
        {
            if (PART_SuchboxAccess != null)
                PART_SuchboxAccess.Text = "";
        }

        /// <summary>Setzt alle Spalten wieder auf automatische Breite.</summary>
        public void ResetColumnsToDefaults()
        {
            var lv = ParentListView;
            var gv = lv == null ? null : lv.View as GridView;
            if (gv == null)
                return;
            foreach (var col in gv.Columns)
            {
                col.Width = 0;
                col.Width = double.NaN;
            }
            lv.RecalcColumnSize();
        }

        public bool IsSearchBoxFocused()
        {
            return PART_SuchboxAccess != null && PART_SuchboxAccess.IsKeyboardFocusWithin;
        }

        public bool IsSearchBoxFilled()
        {
            return PART_SuchboxAccess != null && !string.IsNullOrEmpty(PART_SuchboxAccess.Text);
        }

        /// <summary>Leert die Suche, wenn sie nicht den Fokus hat; true, wenn etwas gelöscht wurde.</summary>
        public bool ClearSearchBoxIfNotFocused()
        {
            if (IsSearchBoxFocused() || !IsSearchBoxFilled())
                return false;
            ClearSearchBox();
            return true;
        }
    }
}
