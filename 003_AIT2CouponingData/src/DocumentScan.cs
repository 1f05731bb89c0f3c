using AIT2CouponingData;

using System.Windows.Controls;

using Vintasoft.Barcode;
using VintasoftBarCode;

namespace AIT2CouponingData
{ 
    public class DocumentScan
    {
        public const string DOKUMENTTYP_TIFF = "TIFF";
        public const string DOKUMENTTYP_GIF = "GIF";
        public const string DOKUMENTTYP_XPS = "XPS";

        public static void Scale(byte[] data, out byte[] thumbnailSmall, out byte[] thumbnail2Large)
        { 
            thumbnailSmall = data;
            thumbnail2Large = data;
        }
    }
}
