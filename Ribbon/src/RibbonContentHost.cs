/*
 * A content control with dependency properties that refer to a Ribbon, a RibbonStatusBar and an
 * ApplicationButton. It also turns its template's PART_Caption border into a title bar. A left
 * press there drags the enclosing window, and a double press toggles the window between Maximized
 * and Normal. The border is hooked in OnApplyTemplate, and nothing happens if the template lacks
 * that part or the control has no Window ancestor.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Ribbon.Ribbon
{
    [TemplatePart(Name = "PART_Caption", Type = typeof(Border))]
    public class RibbonContentHost : ContentControl
    {
        public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register("Ribbon", typeof(Ribbon), typeof(RibbonContentHost));

        public static readonly DependencyProperty RibbonStatusBarProperty = DependencyProperty.Register("RibbonStatusBar", typeof(RibbonStatusBar), typeof(RibbonContentHost));

        public static readonly DependencyProperty ApplicationButtonProperty = DependencyProperty.Register("ApplicationButton", typeof(ApplicationButton), typeof(RibbonContentHost));

        private Border PART_Caption;

        static RibbonContentHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonContentHost), new FrameworkPropertyMetadata(typeof(RibbonContentHost)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.PART_Caption = this.Template.FindName("PART_Caption", this) as Border;

            if (this.PART_Caption != null)
            {
                // Subscribed on each template application; a template without a Border named
                // PART_Caption simply gets no title-bar behaviour.
                this.PART_Caption.MouseLeftButtonDown += new MouseButtonEventHandler(PART_Caption_MouseLeftButtonDown);
            }
        }



        public Ribbon Ribbon
        {
            get { return this.GetValue(RibbonProperty) as Ribbon; }
            set { this.SetValue(RibbonProperty, value); }
        }
        public RibbonStatusBar RibbonStatusBar
        {
            get { return this.GetValue(RibbonStatusBarProperty) as RibbonStatusBar; }
            set { this.SetValue(RibbonStatusBarProperty, value); }
        }
        public ApplicationButton ApplicationButton
        {
            get { return this.GetValue(ApplicationButtonProperty) as ApplicationButton; }
            set { this.SetValue(ApplicationButtonProperty, value); }
        }

        private void PART_Caption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The nearest Window among the visual ancestors, or null when the search runs off the
            // root.
            Window window = this.FindInParents<Window>(this) as Window;
            if (window != null)
            {
                // ClickCount 2 toggles maximize; a Minimized window goes to Maximized through the
                // else branch.
                if (e.ClickCount == 2)
                {
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        window.WindowState = WindowState.Maximized;
                    }
                }
                else
                {
                    // DragMove needs the left button held down, which this left-button-down
                    // handler ensures.
                    window.DragMove();
                }
            }
        }

        /// <summary>
        /// Starts at the parent, never the child itself, and returns the first ancestor of type T,
        /// or null at the root; callers must cast the object result.
        /// </summary>
        public object FindInParents<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if ((parentObject is T) || parentObject == null)
            {
                return parentObject;
            }
            else
            {
                return FindInParents<T>(parentObject);
            }
        }
    }
}
