using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Ribbon.Ribbon
{
    /// <summary>
    /// Hauptfenster mit Ribbon: meldet Verschieben als RoutedEvent, das Ende von Verschieben/Größe
    /// ändern (WM_EXITSIZEMOVE) als ExitSizeMoveEvent und dehnt auf Wunsch den Glasrahmen aus.
    /// </summary>
    public class RibbonWindow : Window
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        private const int WM_EXITSIZEMOVE = 0x0232;

        public static readonly RoutedEvent LocationChangedRoutedEvent =
            EventManager.RegisterRoutedEvent("LocationChangedRouted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RibbonWindow));
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(RibbonWindow), new FrameworkPropertyMetadata(1.0));

        public delegate void ExitSizeMoveEventHandler(object sender);
        public event ExitSizeMoveEventHandler ExitSizeMoveEvent;
        public event EventHandler ZoomChanged;

        private bool _EnableGlass;

        static RibbonWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonWindow), new FrameworkPropertyMetadata(typeof(RibbonWindow)));
        }

        public RibbonWindow()
        {
            // Raised from the window, which is the root, so only handlers on the window or class
            // handlers such as ApplicationButton's receive it.
            this.LocationChanged += (s, e) => this.RaiseEvent(new RoutedEventArgs(LocationChangedRoutedEvent, this));
            // The hook and the glass need the HWND, which exists only from SourceInitialized.
            // Setting EnableGlass earlier only stores the flag, and the glass is applied here.
            this.SourceInitialized += (s, e) =>
            {
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
                ExtendGlass();
            };
        }

        /// <summary>Zoomfaktor des Fensterinhalts (1.0 = 100%).</summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Setting Zoom raises nothing on its own and does not re-extend the glass; callers must
        /// call this.
        /// </summary>
        public void RaiseZoomChanged()
        {
            if (ZoomChanged != null) ZoomChanged(this, EventArgs.Empty);
        }

        public bool EnableGlass
        {
            get { return _EnableGlass; }
            set
            {
                _EnableGlass = value;
                ExtendGlass();
            }
        }

        /// <summary>Höhe des oberen Fensterrahmens in Pixeln.</summary>
        public double GetBorderTop()
        {
            // Both values are system metrics in device-independent units and are read fresh on
            // each call.
            return SystemParameters.WindowResizeBorderThickness.Top + SystemParameters.WindowNonClientFrameThickness.Top;
        }

        /// <summary>
        /// Dehnt den DWM-Glasrahmen über die Höhe des WindowBorder (Titelbereich) in den Client-Bereich aus.
        /// Ohne Fensterhandle oder ohne Desktop-Komposition geschieht nichts.
        /// </summary>
        public void ExtendGlass()
        {
            if (!_EnableGlass) return;
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            bool enabled;
            Win32.DwmIsCompositionEnabled(out enabled);
            if (!enabled) return;
            // Without a WindowBorder in the visual tree, the top margin is 0.
            WindowBorder border = FindBorder(this);
            // A transparent background lets the DWM glass show through the extended area.
            HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;
            // The border height scales with Zoom and is truncated: a Top of 30 at Zoom 1.5 gives
            // 45, and 1.25 gives 37.
            Win32.MARGINS m = new Win32.MARGINS { Top = border == null ? 0 : (int)(border.BorderThickness.Top * Zoom) };
            Win32.DwmExtendFrameIntoClientArea(hwnd, ref m);
        }

        /// <summary>
        /// Depth-first search; the first WindowBorder found wins.
        /// </summary>
        private static WindowBorder FindBorder(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                WindowBorder b = child as WindowBorder ?? FindBorder(child);
                if (b != null) return b;
            }
            return null;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled stays false and zero is returned, so WPF still processes every message.
            if (msg == WM_EXITSIZEMOVE && ExitSizeMoveEvent != null)
                ExitSizeMoveEvent(this);
            return IntPtr.Zero;
        }
    }
}
