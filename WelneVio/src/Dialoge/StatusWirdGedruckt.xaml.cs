/*
 * Shows a printing status window that closes itself about two seconds after it has loaded.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Ribbon;

namespace WelneVio.Dialoge
{
    public partial class StatusWirdGedruckt : TDialogWindow
    {
        public StatusWirdGedruckt()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(StatusWirdGedruckt_Loaded);
        }

        void StatusWirdGedruckt_Loaded(object sender, RoutedEventArgs e)
        {
            // Pumping messages lets the window render before the timer thread starts.
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            // The thread waits 2000 ms, then closes the window through Dispatcher.Invoke, since
            // only its UI thread may close it.
            Thread th = new Thread(delegate()
            {
                Thread.Sleep(2000);
                Dispatcher.Invoke((Action)(() =>
                {
                    this.Close();
                }));
            });
            th.Start();
        }
    }
}
