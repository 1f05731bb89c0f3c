/*
 * Static UI helper whose QueryScannerId returns null to every caller, so callers must cope with
 * having no scanner id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BLL;
using DAL;
using AIT2CouponingData;
using SelviLia;

namespace WelneVio
{
    public static class UIHelper
    {
        /// <summary>
        /// Prüft Scannereinstsellung und lässt ihn ggf auswählen
        /// </summary>
        public static string QueryScannerId()
        {
            try
            {
                return null;
            }
            catch (Exception err)
            {
                TMessageBox.Show("Fehler bei der Scannerauswahl:\r\n\r\n" + err.ToString(), MessageBoxImage.Hand);
            }

            return null;
        }
    }
}
