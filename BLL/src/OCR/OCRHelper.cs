/*
 * Declares the public class OCRHelper in BLL.OCR, with no members.
 */
using AIT2CouponingData;
using DAL;
using System.Drawing.Imaging;
using Vintasoft.Barcode;
using System.Drawing.Drawing2D;
using System.Windows;

namespace BLL.OCR
{
    public class OCRHelper
    {
    }
}
