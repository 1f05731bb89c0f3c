using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaVio
{
    /// <summary>
    /// Fortschrittsfenster, das der Dienst in der Sitzung des Benutzers zeigt, solange msiexec das
    /// Update einspielt; es schließt sich, sobald der neue Dienst MSIExecPId auf -1 zurücksetzt.
    /// </summary>
    public class Updatestatus : Form
    {
        private Timer _timer = new Timer() { Interval = 2000 };

        public Updatestatus()
        {
            Text = "JALVORA Couponing Updateservice";
            ClientSize = new Size(420, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            TopMost = true;
            Controls.Add(new Label() { Text = "\"" + Consts.PROGTITLE + "\" wird aktualisiert. Bitte warten Sie, bis das Update abgeschlossen ist ...", Location = new Point(12, 12), Size = new Size(396, 40) });
            Controls.Add(new ProgressBar() { Style = ProgressBarStyle.Marquee, Location = new Point(12, 62), Size = new Size(396, 23) });
            _timer.Tick += (s, e) =>
            {
                if (Fixwerte.MSIExecPId == -1)
                    Close();
            };
            _timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
