/*
 * Progress dialog that runs one data-service import, for companies, coupons or actions, on a
 * background thread and shows its status and progress. Before the window loads, the caller hands
 * in the work list through a SetRelevantList overload. The Loaded handler starts DoWork, which
 * passes the list and a set of callbacks to DatendienstManager. Those callbacks add lines to
 * _sbStatus and send text and progress-bar updates to the UI thread via Dispatcher.Invoke, while
 * the logging callbacks write the gathered buffer to the log. The OK button stays disabled until
 * the work ends, and the Closing handler uses that state to keep the window open in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ribbon;
using System.Threading;
using BLL;
using DAL;
using Microsoft.Win32;
using System.Xml.Serialization;

using AIT2CouponingData;
using SelviLia;
using DAL.Util;

namespace WelneVio.Dialoge
{
    public partial class CouponUpdateStatus : TDialogWindow
    {
        
        /// <summary>
        /// Result codes for ReportStatusFinal, which shows ERROR in red and OK in green.
        /// </summary>
        private const int ERROR = 1;
        private const int OK = 2;

        public CouponUpdateStatus()
        {
            InitializeComponent();
            // Disabled until DoWork finishes; TDialogWindow_Closing reads this flag to decide
            // whether the worker is still running.
            btnOK.IsEnabled = false;
            this.Loaded += new RoutedEventHandler(CouponUpdateStatus_Loaded);

            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = LayoutTransform;

        }

        void CouponUpdateStatus_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the header image only when a list was handed in.
            if (_lstToDoCreateUnternehmen != null)
                topImage.Fill = TryFindResource("imgImport") as System.Windows.Media.Brush;
            else if (_lstToDoCreateCoupon != null)
                topImage.Fill = TryFindResource("imgImport") as System.Windows.Media.Brush;
            else if (_lstToDoCreateAktion != null)
                topImage.Fill = TryFindResource("imgImport") as System.Windows.Media.Brush;

            // DoWork runs on a separate thread so the window stays responsive; every UI change it
            // makes goes through Dispatcher.Invoke.
            SelviLia.ThreadExtensions.Start2(new Thread(new ThreadStart(DoWork)), "CouponUpdateStatus_Loaded");
        }
        private void DoWork()
        {
            // Only the first non-null list is processed, in the order companies, coupons, actions.
            // If no list was set, no import runs and the dialog goes straight to its finished
            // state.
            if (_lstToDoCreateUnternehmen != null)
                DoWorkCreateUnternehmen(false);
            else if (_lstToDoCreateCoupon != null)
                DoWorkCreateCoupon(false);
            else if (_lstToDoCreateAktion != null)
                DoWorkCreateAktion(false);
                
            if (!AllSuccessfulZusammenfuehrung)
                Status = "Fehler aufgetreten.";

            // Invoke blocks until the UI thread has filled the bar, enabled OK (which also allows
            // closing) and highlighted the button.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.prgBar.Value = this.prgBar.Maximum;
                btnOK.IsEnabled = true;
                btnOK.Background = new SolidColorBrush(Color.FromRgb(255, 232, 137));
            }));
        }



        /// <summary>
        /// AllSuccessful starts true and is passed by reference, so CreateUnternehmenImpl can clear
        /// it; its final value picks the green or the red closing message. ReportProgressMax is
        /// wrapped in the same delegate type as ReportProgress, so the manager sets the bar's
        /// maximum and its value through one signature. DoWork always passes false for bLogOnly.
        /// </summary>
        private void DoWorkCreateUnternehmen(bool bLogOnly)
        {
            bool AllSuccessful = true;

            DAL.DatendienstManager.CreateUnternehmenImpl(
                 bLogOnly,
                ref AllSuccessful,
                new DAL.DatendienstManager.dlgReportStatus(ReportStatus),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgress),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgressMax),
                new DAL.DatendienstManager.dlgLogStatus(this.LogStatus),
                new DAL.DatendienstManager.dlgLogStatusWithNewContext(this.LogStatusWithNewContext),
                new DAL.DatendienstManager.dlgLogClearStatus(this.ClearStatus),
                _lstToDoCreateUnternehmen);

            if (AllSuccessful)
                ReportStatusFinal(OK,"Der Unternehmen-Datendienst wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            else
                ReportStatusFinal(ERROR, "Der Unternehmen-Datendienst wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");

        }

        /// <summary>
        /// Same pattern as DoWorkCreateUnternehmen, run through CreateAktionenImpl with the action
        /// list.
        /// </summary>
        private void DoWorkCreateAktion(bool bLogOnly)
        {
            bool AllSuccessful = true;

            DAL.DatendienstManager.CreateAktionenImpl(
                 bLogOnly,
                ref AllSuccessful,
                new DAL.DatendienstManager.dlgReportStatus(ReportStatus),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgress),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgressMax),
                new DAL.DatendienstManager.dlgLogStatus(this.LogStatus),
                new DAL.DatendienstManager.dlgLogStatusWithNewContext(this.LogStatusWithNewContext),
                new DAL.DatendienstManager.dlgLogClearStatus(this.ClearStatus),
                _lstToDoCreateAktion);

            if (AllSuccessful)
                ReportStatusFinal(OK, "Der Aktions-Datendienst wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            else
                ReportStatusFinal(ERROR, "Der Aktions-Datendienst wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");

        }

        /// <summary>
        /// Same pattern for the coupon list, run through CreateCouponImpl.
        /// </summary>
        private void DoWorkCreateCoupon(bool bLogOnly)
        {
            bool AllSuccessful = true;

            DAL.DatendienstManager.CreateCouponImpl(
                 bLogOnly,
                ref AllSuccessful,
                new DAL.DatendienstManager.dlgReportStatus(ReportStatus),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgress),
                new DAL.DatendienstManager.dlgReportProgress(ReportProgressMax),
                new DAL.DatendienstManager.dlgLogStatus(this.LogStatus),
                new DAL.DatendienstManager.dlgLogStatusWithNewContext(this.LogStatusWithNewContext),
                new DAL.DatendienstManager.dlgLogClearStatus(this.ClearStatus),
                _lstToDoCreateCoupon);

            if (AllSuccessful)
                ReportStatusFinal(OK, "Der Coupon-Datendienst wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            else
                ReportStatusFinal(ERROR, "Der Coupon-Datendienst wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");

        }

        /// <summary>
        /// Values above the current Maximum are dropped: with Maximum 100, a report of 150 leaves
        /// the bar where it was, so ReportProgressMax has to raise the maximum first.
        /// </summary>
        private void ReportProgress(int p)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (p <= this.prgBar.Maximum)
                    this.prgBar.Value = p;

            }));
        }

        /// <summary>
        /// Called from the worker thread, so the change goes through the Dispatcher like every
        /// other bar update.
        /// </summary>
        private void ReportProgressMax(int p)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.prgBar.Maximum = p;
            }));
        }




        #region Public Methods

        /// <summary>
        /// Each overload stores its list and sets the header text. It has to run before the window
        /// loads, because the Loaded handler and DoWork choose the work by which list is non-null.
        /// </summary>
        public void SetRelevantList(List<DDAktion> lstRelevant)
        {
            this._lstToDoCreateAktion = lstRelevant;
            topTitle.Text = "Aktions-Datendienst wird durchgeführt...";
            topDescription.Text = "Die Aktionen werden gerade aktualisiert. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }

        public void SetRelevantList(List<DDCoupon> lstRelevant)
        {
            this._lstToDoCreateCoupon = lstRelevant;
            topTitle.Text = "Coupon-Datendienst wird durchgeführt...";
            topDescription.Text = "Der Couponstamm wird gerade aktualisiert. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }

        public void SetRelevantList(List<DDUnternehmen> lstRelevant)
        {
            this._lstToDoCreateUnternehmen = lstRelevant;
            topTitle.Text = "Unternehmen-Datendienst wird durchgeführt...";
            topDescription.Text = "Der Unternehmensstamm wird gerade aktualisiert. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }
        #endregion Public Methods

        public int DATATYPE_COUPON = 1;
        public int DATATYPE_COUPONINHALT = 2;
        public int DATATYPE_COUPONCODE = 3;
        public int DATATYPE_UNTERNEHMEN = 4;

        /// <summary>
        /// Collects every line from ReportStatus and ReportStatusFinal, apart from the text boxes,
        /// so the logging callbacks can write what was gathered since the last ClearStatus.
        /// </summary>
        private System.Text.StringBuilder _sbStatus = new System.Text.StringBuilder();
        private List<DDAktion> _lstToDoCreateAktion;
        private List<DDCoupon> _lstToDoCreateCoupon;
        private List<DDUnternehmen> _lstToDoCreateUnternehmen;

        /// <summary>
        /// Logs the buffer through LogWithNewEntities under CouponSapDatendienstProtokoll, instead
        /// of through a context supplied by the manager.
        /// </summary>
        private void LogStatusWithNewContext()
        {
            BLL.Utils.LogWithNewEntities(this._sbStatus.ToString(), (int)LogStatements.CouponSapDatendienstProtokoll);
        }
        /// <summary>
        /// Logs the buffer through the context supplied by the manager, under CouponSapDatendienst;
        /// the trailing CR/LF left by AppendLine is trimmed first.
        /// </summary>
        private void LogStatus(AIT2COUPEntities en)
        {
            BLL.Utils.LogWithEntities(this._sbStatus.ToString().TrimEnd( new char[] { '\n','\r'}),(int)LogStatements.CouponSapDatendienst, -1,-1, en); 
        }
        private void ClearStatus()
        {
            _sbStatus.Clear();
        }
        /// <summary>
        /// The buffer is appended on the worker thread, while the text box append and scroll run
        /// synchronously on the UI thread.
        /// </summary>
        private void ReportStatus(string status)
        {
            this._sbStatus.AppendLine(status);
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtStatus.Text += status + "\r\n";
                this.txtScrollviewerStatus.ScrollToEnd();
            }));

        }
        /// <summary>
        /// Writes to the separate last-line box; a code other than ERROR or OK leaves its colour
        /// unchanged.
        /// </summary>
        private void ReportStatusFinal(int FinalStatus, string status)
        {
            this._sbStatus.AppendLine(status);
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtStatusLastLine.Text += status + "\r\n";
                if (FinalStatus == ERROR)
                    txtStatusLastLine.Foreground = System.Windows.Media.Brushes.Red;
                else if (FinalStatus == OK)
                    txtStatusLastLine.Foreground = System.Windows.Media.Brushes.Green;
                this.txtScrollviewerStatus.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Reachable only once OK is enabled, that is, after DoWork's final UI update.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancelling here also blocks the window's close box while the worker has not yet reached
        /// its final UI update.
        /// </summary>
        private void TDialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (btnOK.IsEnabled == false) // Dann laeuft der Background-Worker noch
                e.Cancel = true;
        }


        #region Properties
        public bool AllSuccessfulZusammenfuehrung { get; set; }
        public string Status { get; set; }
        #endregion Properties


    }
}
