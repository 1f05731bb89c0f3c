/*
 * Shared UI values: German display texts, grid lengths, zoom steps, background brushes and the
 * mapping from an export status number to a brush. The static constructor writes two ExportStatus
 * values into DAL.Coupon fields, so DAL code sees them only after UIConsts has been initialized.
 * Reading a const here does not trigger that, because the compiler copies const values into the
 * caller.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using BLL;

namespace WelneVio
{
    public class UIConsts
    {
        public static readonly Guid OBLEZA_GUID = Guid.Parse("{014a698a-a867-411d-8fea-64c517e32058}");

        public const string AIT2COUP_Title = "Gutschein Clearing";
        public const string HUID = "HU-Identifikation";
        public const string VORAUFZEICHNUNGSBEGINN = "vor\r\nAufzeichnungen";
        public const string OFFEN = "offen";
        public const string ABGESCHLOSSEN = "abgeschlossen";
        public const string POSITION_OK = "Position OK";
        public const string BEMERKUNG_OK = "Bemerkung OK";
        public const string BELEG_BEARBEITUNGSTEXT = "Sie bearbeiten einen bereits verbuchten Beleg!";
        public const string BELEG_BEARBEITUNGKORRIGIERTTEXT = "Sie bearbeiten einen bereits korrigierten Beleg!";
        public const string BELEG_KORREKTURBELEGTEXT= "Sie erstellen soeben einen Korrekturbeleg!";

        /// <summary>
        /// Fixed ten-unit space, one star share of the remaining space, and zero size for hiding a
        /// row or column. These are assignable static fields, so any assignment affects every user.
        /// </summary>
        public static GridLength ANBRUCHSPACE = new GridLength(10);
        public static GridLength ANBRUCH = new GridLength(1, GridUnitType.Star);
        public static GridLength NOGRIDLENGTH = new GridLength(0);

        public const string BELEG_ZUGEORDNET = "zum Beleg zugeordnet";
        public const string BELEG_WARTESCHLANGE = "in der Warteschlange";

        public const string KEINFILTER = "(kein Filter)";

        public const string BUCHUNGSDATUM = "[Buchungsdatum]";
        public const string PER_BUCHUNGSDATUM = "per [Buchungsdatum]";

        /// <summary>
        /// Nine ascending steps from 70 to 150 in tens, held in one shared mutable list, so adding
        /// or removing entries affects every user of it.
        /// </summary>
        public static List<int> ZoomLevels = new List<int>() { 70, 80, 90, 100, 110, 120, 130, 140, 150 };

        #region Hintergrundfarben

        /// <summary>
        /// Each brush is one shared instance created during type initialization, and every element
        /// using it sees any change made to it.
        /// </summary>
        public static readonly SolidColorBrush BrushWeiss = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        public static readonly SolidColorBrush BrushLokal = new SolidColorBrush(Color.FromRgb(255, 252, 190));
        public static readonly SolidColorBrush BrushDD = new SolidColorBrush(Color.FromRgb(191, 255, 201));
        public static readonly SolidColorBrush BrushDDDunkler = new SolidColorBrush(Color.FromRgb(143, 227, 156));
        public static readonly SolidColorBrush BrushDDNeu = new SolidColorBrush(Color.FromRgb(255, 153, 0));
        public static readonly SolidColorBrush BrushRot = new SolidColorBrush(Color.FromRgb(255, 191, 164));
        public static readonly SolidColorBrush BrushGrau = new SolidColorBrush(Color.FromRgb(241, 237, 236));
        public static readonly SolidColorBrush BrushBlauLV = new SolidColorBrush(Color.FromRgb(4, 34, 113));

        #endregion

        /// <summary>
        /// Runs before the first use of a static field or method of this class, such as the first
        /// GetExportStatusBrush call, and stores the int values of Abgelaufen and AbgelaufenG in
        /// DAL.Coupon's static fields.
        /// </summary>
        static UIConsts()
        {
            DAL.Coupon.EXPORTSTATUS_ABGELAUFEN = (int)ExportStatus.Abgelaufen;
            DAL.Coupon.EXPORTSTATUS_ABGELAUFENG = (int)ExportStatus.AbgelaufenG;
        }

        /// <summary>
        /// Tests the number against each listed ExportStatus member cast to int, in order, and
        /// returns on the first match. For example, (int)ExportStatus.Online yields BrushDD;
        /// BrushWeiss is never returned.
        /// </summary>
        public static Brush GetExportStatusBrush(int nExportStatus)
        {
            // Abgelaufen and AbgelaufenG must stay equal to the values set in the static
            // constructor. Neu, Geaendert and ZuDeaktivieren share the local colour, and any
            // unlisted status gets the system white brush.
            if (nExportStatus == (int)ExportStatus.Neu) return UIConsts.BrushLokal;
            else if (nExportStatus == (int)ExportStatus.Online) return UIConsts.BrushDD;
            else if (nExportStatus == (int)ExportStatus.Geaendert) return UIConsts.BrushLokal;
            else if (nExportStatus == (int)ExportStatus.ZuDeaktivieren) return UIConsts.BrushLokal;
            else if (nExportStatus == (int)ExportStatus.Abgelaufen) return UIConsts.BrushGrau;
            else if (nExportStatus == (int)ExportStatus.Deaktiviert) return UIConsts.BrushRot;
            else if (nExportStatus == (int)ExportStatus.AbgelaufenG) return UIConsts.BrushGrau;
            else return System.Windows.Media.Brushes.White;
        }
    }
}
