using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace WelneVio.Dialoge
{
    /// <summary>Zeigt einen erzeugten Bericht (XPS) in einem eigenen Fenster.</summary>
    public class BerichtAnzeiger : Window
    {
        public BerichtAnzeiger(XpsDocument dokument)
        {
            Title = "Bericht";
            Width = 800;
            Height = 900;
            Content = new DocumentViewer { Document = dokument.GetFixedDocumentSequence() };
        }
    }
}
