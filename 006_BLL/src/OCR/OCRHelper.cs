using AIT2CouponingData;
using DAL;
using System.Drawing.Imaging;
using Vintasoft.Barcode;
using System.Drawing.Drawing2D;
using BLL.Generators;
using AIT2CouponingData.RulesEngine;
using System.Windows;
using AIT2_Schnittstelle_AnyFLDT;

namespace BLL.OCR
{
    public class OCRHelper
    {
    }
}
