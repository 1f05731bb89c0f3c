/*
 * Spinning busy indicator that shows itself and runs the rotation storyboard on Start, then stops
 * it and hides itself on Stop; its drawing scales to the control's size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SelviLia.Throbber
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        static CircularProgressBar()
        {
            // Overrides the default frame rate on Timeline itself, so it applies to every
            // animation in the process that sets no rate of its own, not only this one.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
            typeof(Timeline),
            new FrameworkPropertyMetadata { DefaultValue = 30 });
        }

        public CircularProgressBar()
        {
            InitializeComponent();

            this.Foreground = (Brush)new BrushConverter().ConvertFrom("#8DB6CD");
        }

        public bool IsStarted
        {
            get;

            private set;
        }

        public void Start()
        {
            if (!IsStarted)
            {
                Visibility = System.Windows.Visibility.Visible;

                Storyboard sbRotation = this.FindResource("sbRotation") as Storyboard;

                if (sbRotation != null)
                {
                    // Begun as controllable so that Stop(this) can halt it later.
                    sbRotation.Begin(this, true);

                    // IsStarted turns true only when the storyboard resource is found, so a
                    // missing resource allows later Start calls to retry.
                    IsStarted = true;
                }
            }
        }

        public void Stop()
        {
            if (IsStarted)
            {
                Storyboard sbRotation = this.FindResource("sbRotation") as Storyboard;

                if (sbRotation != null)
                {
                    sbRotation.Stop(this);

                    IsStarted = false;
                }
                // Hidden even when the storyboard was not found.
                Visibility = System.Windows.Visibility.Hidden;
            }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ActualHeightProperty ||
                e.Property == ActualWidthProperty)
            {
                if (LayoutRoot != null)
                {
                    // The drawing is laid out for 120 by 120 units, so a control 60 wide gets
                    // ScaleX 0.5.
                    scale.ScaleX = (ActualWidth / 120.0d);
                    scale.ScaleY = (ActualHeight / 120.0d);
                }
            }
        }
    }
}
