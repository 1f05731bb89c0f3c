using System;
using System.ComponentModel;


namespace AIT2CouponingData
{
    public class ScanDataAttached : ScanDAL.ScanData, INotifyPropertyChanged
    {
        private int _TemporaryOrder;
        public int TemporaryOrder
        {
            get
            {
                return _TemporaryOrder;
            }
            set
            {
                _TemporaryOrder = value;
                RaisePropertyChanged("TemporaryOrder");
            }
        }

        /// <summary>
        /// Only TemporaryOrder notifies. The auto-properties below raise no PropertyChanged.
        /// </summary>
        public int TemporaryReference { get; set; }
        public DAL.Dokument DBDokument { get; set; }
        public DAL.DokumentZuordnung DBDokumentZuordnung { get; set; }

        public bool HasDocumentChanged(Byte[] origData)
        {
            // If the rotation differs, the byte comparison is skipped.
            return RotationChanged() || ImageContentChanged(origData);
        }

        public Boolean RotationChanged()
        {
            // Needs DBDokument to be set.
            return DBDokument.Rotation != this.Rotation;
        }

        /// <summary>
        /// Both arrays must be non-null. A length difference counts as changed without scanning any
        /// bytes.
        /// </summary>
        public Boolean ImageContentChanged(Byte[] origData)
        {
            Byte[] data1 = origData;
            Byte[] data2 = this.ImageBytes;
            Boolean bGeaendert = false;
            if (data1.Length != data2.Length)
            {
                bGeaendert = true;
            }
            else
            {
                Int32 ai;
                for (ai = 0; ai < data1.Length; ai++)
                {
                    if (data1[ai] != data2[ai])
                    {
                        bGeaendert = true;
                        break;
                    }
                }
            }

            return bGeaendert;
        }

        public bool IsTemporaryGenerated { get; set; }
        public bool WasTemporaryGeneratedRemoveMessageShown { get; set; }
        public int Pages { get; set; }

        public string TemporaryBelegId { get; set; }

        /// <summary>
        /// A new Guid per instance, set at construction. Copies made by new instances do not share
        /// it.
        /// </summary>
        public Guid UniqueTempId = Guid.NewGuid();
    }
}
