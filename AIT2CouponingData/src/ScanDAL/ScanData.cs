using System.ComponentModel;

namespace AIT2CouponingData.ScanDAL
{
    /// <summary>
    /// Dokument in den Dokumentlisten: Typ ("TIFF"/"GIF"/"XPS"), Originaldaten, Anzeige- und Vollbild, Drehung.
    /// </summary>
    public class ScanData : INotifyPropertyChanged
    {
        private string _typ;
        private byte[] _imageBytes;
        private byte[] _bitmapLowRes;
        private byte[] _bitmapHighRes;
        private int _rotation;

        public string Typ
        {
            get { return _typ; }
            set { _typ = value; RaisePropertyChanged("Typ"); }
        }

        /// <summary>
        /// Originaldaten des Dokuments.
        /// </summary>
        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { _imageBytes = value; RaisePropertyChanged("ImageBytes"); }
        }

        /// <summary>
        /// Kleines Bild für die Liste.
        /// </summary>
        public byte[] BitmapLowRes
        {
            get { return _bitmapLowRes; }
            set { _bitmapLowRes = value; RaisePropertyChanged("BitmapLowRes"); }
        }

        /// <summary>
        /// Bild für die Anzeige im Dokumentbetrachter.
        /// </summary>
        public byte[] BitmapHighRes
        {
            get { return _bitmapHighRes; }
            set { _bitmapHighRes = value; RaisePropertyChanged("BitmapHighRes"); }
        }

        public int Rotation
        {
            get { return _rotation; }
            set { _rotation = value; RaisePropertyChanged("Rotation"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
