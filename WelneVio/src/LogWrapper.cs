using System.Text;
using DAL;

namespace WelneVio
{
    /// <summary>
    /// Sammelt beim unbeaufsichtigten Datendienst-Import (/ddxml) die Rückmeldungen von
    /// DatendienstManager.Create*Impl. Was der Manager protokollieren lässt (LogStatus,
    /// LogStatusWithNewContext), landet in ResultString; der Aufrufer schreibt es ins Protokoll.
    /// </summary>
    public class LogWrapper
    {
        private readonly StringBuilder _sbStatus = new StringBuilder();
        private readonly StringBuilder _sbResult = new StringBuilder();

        public string ResultString { get { return _sbResult.Length == 0 ? null : _sbResult.ToString(); } }

        public DatendienstManager.dlgReportStatus GetDlg_ReportStatus() { return s => _sbStatus.AppendLine(s); }
        public DatendienstManager.dlgReportProgress GetDlg_ReportProgress() { return p => { }; }
        public DatendienstManager.dlgReportProgress GetDlg_ReportProgressMax() { return p => { }; }
        public DatendienstManager.dlgLogStatus GetDlg_LogStatus() { return en => TakeStatus(); }
        public DatendienstManager.dlgLogStatusWithNewContext GetDlg_LogStatusWithNewContext() { return TakeStatus; }
        public DatendienstManager.dlgLogClearStatus GetDlg_ClearStatus() { return ClearStatus; }

        public void ClearStatus()
        {
            _sbStatus.Clear();
        }

        private void TakeStatus()
        {
            _sbResult.Append(_sbStatus.ToString());
        }
    }
}
