using System;
using System.Windows.Xps.Packaging;

namespace BLL.Events
{
    public class ListenEventArgs : EventArgs
    {
        /// <summary>
        /// This overload leaves ListenArt at its zero value Protokoll, PartOnly false and the other
        /// references null.
        /// </summary>
        public ListenEventArgs(XpsDocument doc)
        {
            Document = doc;
        }

        public ListenEventArgs(XpsDocument doc, ListenArt art, bool partOnly, ListenBO lbo, object printedObject)
        {
            Document = doc;
            ListenArt = art;
            PartOnly = partOnly;
            ListenBO = lbo;
            PrintedObject = printedObject;
        }

        public XpsDocument Document { get; set; }
        public ListenArt ListenArt { get; set; }
        public bool PartOnly { get; set; }
        public ListenBO ListenBO { get; set; }
        public object PrintedObject { get; set; }
    }

    public class StatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Fortschritt in Prozent (0-100).
        /// </summary>
        public StatusChangedEventArgs(string text, double percent, ListenArt art)
        {
            Text = text;
            Percent = percent;
            ListenArt = art;
        }

        /// <summary>
        /// Ein Schritt weiter (StatusAdd).
        /// </summary>
        public StatusChangedEventArgs(ListenArt art)
        {
            // Text stays null, and Percent and Maximum stay 0.
            ListenArt = art;
        }

        /// <summary>
        /// Beginn mit count Schritten (StatusInit).
        /// </summary>
        public StatusChangedEventArgs(string text, ListenArt art, int count)
        {
            Text = text;
            ListenArt = art;
            // Percent stays 0 here, and Maximum carries the step count.
            Maximum = count;
        }

        public string Text { get; set; }
        public double Percent { get; set; }
        public int Maximum { get; set; }
        public ListenArt ListenArt { get; set; }
        /// <summary>
        /// A read-only second name for ListenArt.
        /// </summary>
        public ListenArt GenerierteListe { get { return ListenArt; } }
    }

    public class AltdatenEventArgs : EventArgs
    {
        public AltdatenEventArgs(XpsDocument dokument)
        {
            Dokument = dokument;
        }

        public XpsDocument Dokument { get; set; }
    }
}
