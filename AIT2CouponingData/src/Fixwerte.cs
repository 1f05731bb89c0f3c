using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

namespace AIT2CouponingData
{
    public static class Fixwerte
    {
        //vergibt den Anbruch bei der Erstellung von Prot-Einträgen
        public const int IDX_ANBRUCH_KEIN = 0;
        public const int IDX_ANBRUCH_ENTSORGEN = 1;
        public const int IDX_ANBRUCH_VERWENDEN = 2;

        public const string VERSIONSDATUM = "05.04.2022 08:43:20";
        //bei neuer Version aktualisieren
        public const string S_DATENDIENST_DATEIVERSION1_02 = "1.02";
        public const string S_DATENDIENST_DATEIVERSION1_01 = "1.01";
        public const string S_DATENDIENST_DATEIVERSION1_0 = "1.0";
        public const string S_DATENDIENST_DATEIVERSIONAKTUELL = "1.02";
        public static int GetDatendienstversion(string version)
        {
            if (version == S_DATENDIENST_DATEIVERSION1_0)
                return DATENDIENST_DATEIVERSION_1_0;
            if (version == Fixwerte.S_DATENDIENST_DATEIVERSION1_01)
                return DATENDIENST_DATEIVERSION_1_01;
            if (version == Fixwerte.S_DATENDIENST_DATEIVERSION1_02)
                return DATENDIENST_DATEIVERSION_1_02;

            return -1;
        }
        public const int JAHR_BENUTZER_DOKUMENTE = 1;
        public const int DATENDIENST_DATEIVERSIONAKTUELL_INT = 102;
        public const int DATENDIENST_DATEIVERSION_1_02 = 102;
        public const int DATENDIENST_DATEIVERSION_1_01 = 101;
        public const int DATENDIENST_DATEIVERSION_1_0 = 100;

        static string _UserAgent = null;
        public static string UserAgent
        {
            get
            {
                if (_UserAgent == null)
                {
                    _UserAgent = Fixwerte.Titel + " Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                }
                return _UserAgent;
            }
        }

        public static bool NoSAPConfUpload = false;


        public const int FILTER_TIMEOUT = 1500;
        public const string DOKUMENT_FALSE = "Dokument=False";
        public const string SIGNIERTE_FALSE = "Signierte=False";
        public const string REGISTRIERTE_TRUE = "Registrierte=True";
        public static MemoryStream MS;

        public const string DLL_CONTROLS = "SelviLia.dll";
        public const string DLL_RIBBON = "Ribbon.dll";
        public const string DLL_ISEDQUICKPDF = "iSEDQuickPDF.dll";
        public const string DLL_TASKDIALOG = "TaskDialog.dll";
        public const string DLL_VINTASOFT_BARCODE = "Vintasoft.Barcode.dll";
        public const string DLL_WPFTOOLKIT = "WPFToolkit.dll";
        public const string BRIDALIN_FERNWARTUNG = "Bridalin_Fernwartung.exe";
        public const string FERNWARTPFAD = "Tools";

        public const string HILFEZIP = "AIT2 Couponing Handbuch.zip";
        public const string HILFEEXE = "QuasaLix.exe";
        public const string CONNECT_EXE = "VelroLin.exe";

        public static string Titel = "AIT.2 Couponing";
        public static DAL.Parameter Parameter { get; set; }
        public static string Druckername { get; set; }
        public static string cnStr
        {
            get
            {
                string cnsString = null;
                foreach (ConnectionStringSettings Setting in ConfigurationManager.ConnectionStrings)
                {
                    if (Setting.ConnectionString.Contains("res://"))
                    {
                        cnsString = Setting.ConnectionString;
                    }
                }
                cnsString = cnsString.Substring(cnsString.IndexOf("connection string=\""), cnsString.LastIndexOf("\"") - cnsString.IndexOf("connection string=\""));
                cnsString = cnsString.Substring(cnsString.IndexOf("\"") + 1);

                return cnsString;
            }
        }
        public static string cnStrEN
        {
            get
            {
                foreach (ConnectionStringSettings Setting in ConfigurationManager.ConnectionStrings)
                {
                    if (Setting.ConnectionString.Contains("res://"))
                    {
                        return Setting.ConnectionString;
                    }
                }

                return null;
            }
        }

        private static List<DMonat> _monate;
        public static List<DMonat> Monatsliste
        {
            get
            {
                _monate = new List<DMonat>();
                _monate.Add(MonatNone);
                _monate.Add(new DMonat(Monate.Jan, "Jänner"));
                _monate.Add(new DMonat(Monate.Feb, "Februar"));
                _monate.Add(new DMonat(Monate.Mar, "März"));
                _monate.Add(new DMonat(Monate.Apr, "April"));
                _monate.Add(new DMonat(Monate.Mai, "Mai"));
                _monate.Add(new DMonat(Monate.Jun, "Juni"));
                _monate.Add(new DMonat(Monate.Jul, "Juli"));
                _monate.Add(new DMonat(Monate.Aug, "August"));
                _monate.Add(new DMonat(Monate.Sep, "September"));
                _monate.Add(new DMonat(Monate.Okt, "Oktober"));
                _monate.Add(new DMonat(Monate.Nov, "November"));
                _monate.Add(new DMonat(Monate.Dez, "Dezember"));

                return _monate;
            }
        }

        public static string Anschrift_1
        {
            get
            {
                if (Parameter == null)
                    return "";
                return Parameter.Name;
            }
        }

        public static string Anschrift_2
        {
            get
            {
                if (Parameter == null)
                    return "";
                return Parameter.Strasse + "\n" + Parameter.Ort;
            }
        }

        public static string BetriebsNummer
        {
            get
            {
                if (Parameter == null)
                    return "";
                return Parameter.GetBetriebsNummer();
            }
        }

        public enum Monate
        {
            None,
            Jan,
            Feb,
            Mar,
            Apr,
            Mai,
            Jun,
            Jul,
            Aug,
            Sep,
            Okt,
            Nov,
            Dez
        }

        /// <summary>
        /// Warenwirtschaft (Werte wie Parameter.WawiTyp)
        /// </summary>
        public enum WAWI
        {
            UNKNOWN = 0,
            JALVORA = 10,
            avs = 20,
            LANBETO = 30,
            apo = 40
        }

        /// <summary>
        /// WawiTyp eines neuen Parameter-Satzes: unbekannt, wird beim ersten Start ermittelt
        /// </summary>
        public enum WAWITYP
        {
            Standard = 0
        }

        public class DMonat
        {
            public Monate Key { get; set; }
            public string Bezeichnung { get; set; }
            public DMonat(Monate _key, string _bezeichnung)
            {
                Key = _key;
                Bezeichnung = _bezeichnung;
            }
        }
        public static readonly DMonat MonatNone = new DMonat(Monate.None, "");

        public static bool CheckLic(string Apothekenname, string Lizenz)
        {
            if (string.IsNullOrEmpty(Apothekenname) || string.IsNullOrEmpty(Lizenz))
                return false;

            if (Apothekenname.Length < 3)
                return false;

            Char c2 = Apothekenname[Apothekenname.Length - 3];
            Char c1 = Apothekenname[Apothekenname.Length - 2];
            Char c0 = Apothekenname[Apothekenname.Length - 1];

            Int32 ml = Apothekenname.Length * 5714;

            return ((c2 + c1 + c0 + ml).ToString()) == Lizenz;
        }

        public static bool FreeModeAllowed()
        {
            return DAL.ViewAccess.GetGutschriftsanforderungCount() < 5;
        }

        public static void Init()
        {
            InitDummy = "DUMMY";
            InitDummy = InitDummy + "2";
        }

        public static bool LicenseOk { get; set; }
        public static void InitLicense()
        {
            LicenseOk = CheckLic(Fixwerte.Parameter.Name, Fixwerte.Parameter.Lizenz);
        }

        /// <summary>
        /// Gibt an, ob der Benutzer die Software registriert hat.
        /// </summary>
        public static bool IsRegistered()
        {
            return LicenseOk;
        }

        public static string GetInstallDirectory()
        {
            var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if(hklm32 == null)
            {
                System.Windows.Forms.MessageBox.Show("Ein erforderlicher Registrierungswert konnte nicht gelesen werden. Das Programm kann nicht fortgesetzt werden. Bitte wenden Sie sich an den Kundendienst!",
                     "Gutschein Clearing Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                     Environment.Exit(2);
            }

            RegistryKey rk = hklm32.OpenSubKey(DAL.Consts.REGPATH);
            if (rk == null)
            {
                System.Windows.Forms.MessageBox.Show("Ein erforderlicher Registrierungswert konnte nicht gelesen werden. Das Programm kann nicht fortgesetzt werden. Bitte wenden Sie sich an den Kundendienst!",
                    "Gutschein Clearing Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(2);
            }

            return (string)rk.GetValue("InstallationFolder");
        }

        public static bool IsEPInstallation()
        {
            var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            var rk = hklm32?.OpenSubKey(DAL.Consts.REGPATH);
            var val = rk?.GetValue("SetupTypeSingle", "0");
            return val != null && val.ToString() == "1";

        }
        public static bool IsServerInstallation()
        {
            var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            var rk = hklm32?.OpenSubKey(DAL.Consts.REGPATH);
            var val = rk?.GetValue("SetupTypeServer", "0");
            return val != null && val.ToString() == "1";

        }
        public static bool IsClientInstallation()
        {
            var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            var rk = hklm32?.OpenSubKey(DAL.Consts.REGPATH);
            var val = rk?.GetValue("SetupTypeClient", "0");
            return val != null && val.ToString() == "1";
        }

        public static DAL.AIT2COUPEntities ParameterEntities { get; set; }

        public static string Barcode_str1 = "#_YYY\\X,X,X]YXYY%*#PX/Y+XP%P PX]YQXYX[Y,Y/Y/XX\"Z +YYY* ^";
        public static string Barcode_str2 = "YY%+XXXQX\\Y\\YQX(X[X(X+Y-#QX+X,X(XYY]\"QY_X]";
        public static string Barcode_str3 = "YYX*XPXQX+Y[#Z P%^X]X/X\\Y,#* [\"-#\\YP ]X[%P%_%(\"*X/#*Y* *#-XPYZ\"Y Z XY*#P#- Q$Z +$P - +Y\\ ,$,X-Y/#-'Z#,YY [YY$-#Z#]Y[YYY]Y\\ *Y, -%,\"^%^%,%\\%*'X%_$(%YY+%Z\"-%-Y,\",\"+']%^\"Q%^$Y'($^\"Q%^$Q%_'*$\\$]'-'*%-'/\", Q%+%^ +$\\'(\"( P%]'Z%]'X$Z'/\"]#X'(\"[$Y$]$^ _\"-%^'+'+#,'XX_ ] /Y[#P#*#-\"Z#(XY#X -\"*#/X_X]Y[#/XYYXYX#Y ^X\\%QYP%QX, X#Z [%+Y\\YXX-X*#PYX#PX]X-$*#(X,";

        public static volatile bool ShouldShutdown = false;

        private static string InitDummy = null;

        public static readonly double[] ZoomFactors = new double[] { 70, 80, 90, 100, 110, 120, 130, 140, 150 };

        /// <summary>
        /// Standardanzahl der Backupgenerationen
        /// </summary>
        public static int DEFAULT_BACKUPGENERATIONS = 3;
        /// <summary>
        /// Standardbackupzeit
        /// </summary>
        public static DateTime DEFAULT_BACKUPTIME = new DateTime(2012,01,01,20,00,00);

        public const string AIT1TNS = "ait";
    }
}
