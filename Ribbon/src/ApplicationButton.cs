/*
 * Keeps a toggled IsPressed state for an application menu button whose template supplies a Popup
 * named PART_Popup and a Rectangle named ApplicationButton. A mouse down on the button's visual
 * descendants, or on that rectangle, flips the state. Class-wide handlers clear it when a mouse
 * down, a button click, a window resize or a RibbonWindow move comes from outside the button's
 * visual tree. OnApplyTemplate must run before any toggling: it caches the popup and hooks the
 * host window so that deactivating the window or changing its WindowState also clears the state.
 * IsAllowed, which is false while the pointer is over the button, stops outside mouse downs from
 * clearing the state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;

namespace Ribbon.Ribbon
{
    public class ApplicationButton : HeaderedItemsControl
    {
        /// <summary>
        /// Bubbling routed event behind the Click CLR event below, whose add and remove go through
        /// AddHandler and RemoveHandler on this element.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ApplicationButton));
        /// <summary>
        /// Only the CLR setters of IsPressed and IsMouseDown are private; the registered properties
        /// themselves can still be set through SetValue.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(ApplicationButton));
        public static readonly DependencyProperty IsMouseDownProperty = DependencyProperty.Register("IsMouseDown", typeof(bool), typeof(ApplicationButton));
        /// <summary>
        /// Each ApplicationButton is given its own collection in its constructor; assigning
        /// BottomItems replaces it.
        /// </summary>
        public static readonly DependencyProperty BottomItemsProperty = DependencyProperty.Register("BottomItems", typeof(ObservableCollection<Object>), typeof(ApplicationButton), new FrameworkPropertyMetadata(new ObservableCollection<Object>()));
        /// <summary>
        /// Registered as Brush, but the Image getter returns null for any brush that is not a
        /// DrawingBrush.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Brush), typeof(ApplicationButton));
        public static readonly DependencyProperty ImageMarginProperty = DependencyProperty.Register("ImageMargin", typeof(Thickness), typeof(ApplicationButton), new FrameworkPropertyMetadata(new Thickness(0)));
        public static readonly DependencyProperty IsRightPanelVisibleProperty = DependencyProperty.Register("IsRightPanelVisible", typeof(bool), typeof(ApplicationButton), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Null until OnApplyTemplate runs; OnMouseDown only toggles IsPressed once this is set.
        /// </summary>
        private Popup part_Popup;

        static ApplicationButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationButton), new FrameworkPropertyMetadata(typeof(ApplicationButton)));
        }

        /// <summary>
        /// Set to false by OnMouseEnter and back to true by OnMouseLeave; only HandleMouseDown
        /// reads it.
        /// </summary>
        private bool IsAllowed = true;

        public ApplicationButton()
            : base()
        {
            this.IsRightPanelVisible = false;
            this.Focusable = false;
            this.BottomItems = new ObservableCollection<Object>();
            // Class handlers fire for every instance of the given type anywhere in the
            // application, and each new ApplicationButton adds another set. Events already marked
            // handled skip them, because handledEventsToo is left false.
            EventManager.RegisterClassHandler(typeof(UIElement), MouseDownEvent, new RoutedEventHandler(this.HandleMouseDown));
            EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent, new RoutedEventHandler(this.HandleClick));
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(this.HandleWindowSizeChanged));
            EventManager.RegisterClassHandler(typeof(RibbonWindow), RibbonWindow.LocationChangedRoutedEvent, new RoutedEventHandler(this.HandleLocationChangedRouted));
        }



        public bool IsRightPanelVisible
        {
            get { return (bool)GetValue(IsRightPanelVisibleProperty); }
            set { this.SetValue(IsRightPanelVisibleProperty, value); }
        }

        public DrawingBrush Image
        {
            get { return this.GetValue(ImageProperty) as DrawingBrush; }
            set { this.SetValue(ImageProperty, value); }
        }
        public Thickness ImageMargin
        {
            get { return (Thickness)this.GetValue(ImageMarginProperty); }
            set { this.SetValue(ImageMarginProperty, value); }
        }
        public ObservableCollection<Object> BottomItems
        {
            get { return this.GetValue(BottomItemsProperty) as ObservableCollection<Object>; }
            set { this.SetValue(BottomItemsProperty, value); }
        }

       

        /// <summary>
        /// Only clears IsPressed; nothing here touches the popup directly.
        /// </summary>
        public void ClosePopup()
        {
            this.IsPressed = false;
        }

        public void ClosePopupQuick()
        {
            // Resource lookup walks up the element and application resources; if no Storyboard
            // named myStoryboard is found, the state is cleared at normal speed.
            Storyboard sbd = this.TryFindResource("myStoryboard") as Storyboard;
            if (sbd != null)
            {
                sbd.SetSpeedRatio(50);
            }
            this.IsPressed = false;
        }

        /// <summary>
        /// All four outside handlers share one shape: do nothing while not pressed, otherwise clear
        /// IsPressed unless the event came from a visual descendant. A source that is null or not a
        /// DependencyObject matches no descendant, so it clears the state.
        /// </summary>
        private void HandleLocationChangedRouted(object sender, RoutedEventArgs e)
        {
            if (!this.IsPressed) return;
            if (!IsChild(this, e.OriginalSource as DependencyObject))
            {
                this.IsPressed = false;
            }
        }

        private void HandleWindowSizeChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsPressed) return;
            if (!IsChild(this, e.OriginalSource as DependencyObject))
            {
                this.IsPressed = false;
            }
        }

        /// <summary>
        /// A click on a ButtonBase inside this button's visual tree keeps it pressed; a click on
        /// any other button closes it.
        /// </summary>
        private void HandleClick(object sender, RoutedEventArgs e)
        {
            if (!this.IsPressed) return;
            if (!IsChild(this, e.OriginalSource as DependencyObject))
            {
                this.IsPressed = false;
            }
        }

        /// <summary>
        /// Unlike the other three handlers, this one also needs IsAllowed, so an outside mouse down
        /// while the pointer is over the button leaves the state to OnMouseDown.
        /// </summary>
        private void HandleMouseDown(object sender, RoutedEventArgs e)
        {
            if (!this.IsPressed) return;
            if (!IsChild(this, e.OriginalSource as DependencyObject))
            {
                if (this.IsAllowed)
                {
                    this.IsPressed = false;
                }
            }

        }

        public Popup AppButtonPopup { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Expects the template to contain a Popup named PART_Popup; Opened is subscribed
            // without a null check.
            this.part_Popup = this.Template.FindName("PART_Popup", this) as Popup;
            this.part_Popup.Opened += new EventHandler(part_Popup_Opened);
            this.AppButtonPopup = part_Popup;

           
            // GetWindow is null while the control is not yet in a window, and then no window hooks
            // are added. Each call to OnApplyTemplate adds another pair of value-changed handlers.
            if (Window.GetWindow(this) != null)
            {
                
                DependencyPropertyDescriptor prop = DependencyPropertyDescriptor.FromProperty(Window.IsActiveProperty, typeof(Window));

                if (prop != null)
                {
                    // Clears the state whenever the host window stops being the active window.
                    prop.AddValueChanged(Window.GetWindow(this), (sender, ev) =>
                    {
                        if (sender is Window)
                        {
                            if (!(sender as Window).IsActive)
                                this.IsPressed = false;
                        }
                    });
                }

                prop = DependencyPropertyDescriptor.FromProperty(Window.WindowStateProperty, typeof(Window));
                
                if (prop != null)
                {
                    // Any WindowState change (minimize, maximize or restore) clears the state,
                    // whatever the new value.
                    prop.AddValueChanged(Window.GetWindow(this), (sender, ev) =>
                    {
                        if (sender is Window)
                        {
                            this.IsPressed = false;
                        }
                    });
                }
            }

        }

        private void part_Popup_Opened(object sender, EventArgs e)
        {
            // Shifts the template rectangle by this control's origin as seen from the rectangle,
            // plus 2. If that origin is at x = -10, the rectangle's left margin gains -8. The
            // shift is added to the current margin on every opening.
            Rectangle rect = this.Template.FindName("ApplicationButton", this) as Rectangle;
            Point pt = rect.PointFromScreen(this.PointToScreen(new Point(0, 0)));
            double testX = pt.X + 2;
            
            rect.Margin = new Thickness(rect.Margin.Left + testX, rect.Margin.Top, rect.Margin.Right, rect.Margin.Bottom);
        }

        /// <summary>
        /// Depth-first search over visual descendants only; parent itself never counts as a match.
        /// Each call walks the whole subtree when there is no match.
        /// </summary>
        private bool IsChild(DependencyObject parent, DependencyObject child)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject childOfchild = VisualTreeHelper.GetChild(parent, i);

                if (childOfchild == child)
                {
                    return true;
                }

                if (IsChild(childOfchild, child))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Occurs when the ApplicationButton is clicked.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Gets the current pressed state.
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)this.GetValue(IsPressedProperty); }
            private set { this.SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Gets whether the left mouse button is held down on the button.
        /// </summary>
        public bool IsMouseDown
        {
            get { return (bool)this.GetValue(IsMouseDownProperty); }
            private set { this.SetValue(IsMouseDownProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.IsAllowed = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.IsAllowed = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (this.part_Popup != null)
            {
                // Flips IsPressed for presses inside the visual tree or on the template rectangle
                // named ApplicationButton; other presses leave it alone.
                if (IsChild(this, e.OriginalSource as DependencyObject) || (e.OriginalSource is Rectangle && (e.OriginalSource as Rectangle).Name == "ApplicationButton")) { this.IsPressed = !this.IsPressed; };
            }

            // IsMouseDown follows only the left button and is set before the base handler runs.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.IsMouseDown = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is DependencyObject)
            {
                // Double clicks on non-Rectangle elements that have a Popup among their visual
                // ancestors are marked handled and skip the base call. A null source gets no base
                // call either.
                if (!(e.OriginalSource is Rectangle) && RibbonHelper.FindInParents<Popup>(e.OriginalSource as DependencyObject) != null)
                {
                    e.Handled = true;
                    return;
                }
                base.OnMouseDoubleClick(e);
            }

        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Clears IsMouseDown only when the left button is up at the time of the release.
            if (e.LeftButton == MouseButtonState.Released)
            {
                this.IsMouseDown = false;
            }
            base.OnMouseUp(e);
        }
    }
}
