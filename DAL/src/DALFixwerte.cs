/*
 * Holds file names used by OracleConnectionHelper to copy the connect tool, database login names,
 * field lengths, code types and SQL timeout values. It also has a reflection helper that returns
 * the transaction open on a SqlConnection and a string-joining helper.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;



namespace DAL
{
    /// <summary>
    /// Fixe Werte, die auch von Programmen außerhalb des Warenwirtschafts-Programms benötigt werden
    /// </summary>
    public static class DALFixwerte
    {
        /// <summary>
        /// Programm-User
        /// </summary>
        public const string SUPERUSER_LOWERCASE = "superuser";
        public const string SUPERUSER_UI = "Superuser";

        /// <summary>
        /// Programmzugriff auf Datenbank
        /// </summary>
        public const string PROG = "ProgC";
        public const string PROGPWD = "PROG_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Admin
        /// </summary>
        public const string PROGADMIN = "ProgAdminC";
        public const string PROGADMINPWD = "PROGADMIN_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Version der Datenbank-Ablage, die zum Programmstart vorhanden sein muss
        /// </summary>
        public const string DBVERSION = "5";

        /// <summary>
        /// Base name for both the executable and the interop DLL, so changing it renames both.
        /// </summary>
        public const string CONNECT = "VelroLin";
        public const string CONNECT_EXE = CONNECT + ".exe";

        public const string CONNECT_INTEROP_DLL = CONNECT + "Interop.dll";
        public const string DLL_DATA = "AIT2CouponingData.dll";
        public const string DLL_BLL = "BLL.dll";
        public const string DLL_DAL = "DAL.dll";
        public const string DLL_SHARPZIP = "ICSharpCode.SharpZipLib.dll";
        public const string DLL_WEBDAL = "WebDAL.dll";
        public const string DLL_EXCHANGE_WEBSERVICES= "Microsoft.Exchange.WebServices.dll";
        /// <summary>
        /// Prefix of the temp folder created by PrepareConnectExe; the file version is appended
        /// directly, with no separator.
        /// </summary>
        public const string CONNECTPRAEFIX = "AIT2COUPConnect";

        //------------------------------------------------
        //MODUL : BEREITSTELLUNG
        //------------------------------------------------
        public const string NAR = "NAR";
        public const string HERNAR = "HERNAR";

        /// <summary>
        /// These lengths match the code strings above: NAR has 3 characters and HERNAR has 6.
        /// </summary>
        public const int NAR_Len = 3;
        public const int HERNAR_Len = 6;

        public const int BETRIEB_Len = 4;

        public const int BELEGNUMMER_Len = 10;
        public const int LAGERAUFTRAG_Len = 10;

        public const int HUID_Len = 20;

        #region Tooltypes : Hilfsklassen für die Verarbeitung von Strukturen im FillMultiCombo
        /// <summary>
        /// Pairs a display text with its key for the code type list.
        /// </summary>
        public class CodeTyp
        {
            public String Bezeichnung { get; set; }
            public String Key { get; set; }
        }
        #endregion

        #region Enumerations
        public enum BelegFlag
        {
            Normal,
            Manuell,
            Korrigiert
        }
        #endregion

        #region Konstanten
        public const String CODETYP_DATAMATRIX = "DATAMATRIX";
        public const String CODETYP_EAN = "EAN";
        #endregion

        #region Hilfsfunktionen
        /// <summary>
        /// Reads the non-public SqlClient members InnerConnection, AvailableInternalTransaction and
        /// Parent by reflection. It returns the transaction open on the connection, or null when
        /// there is none. If one of these properties is not found, GetProperty returns null and the
        /// next call throws NullReferenceException.
        /// </summary>
        public static SqlTransaction FetchTransaction(this SqlConnection conn)
        {
            object internalConnection = conn.GetType().GetProperty("InnerConnection",System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(conn, null);
            object availableInternalTransaction = internalConnection.GetType().GetProperty("AvailableInternalTransaction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(internalConnection, null);
            if (availableInternalTransaction == null)
                return null; //No active transaction right now
            return (System.Data.SqlClient.SqlTransaction)availableInternalTransaction.GetType().GetProperty("Parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(availableInternalTransaction, null);
        }
        #endregion

        #region StaticHelper

        public static String MAIN_EXE = "AIT2 Couponing.exe";
        public static String MAIN_EXE_32 = "AIT2 Couponing32.exe";

        /// <summary>
        /// Computed as 300 × 60 = 18000 and 100 × 60 = 6000; read as seconds, that is 5 hours and
        /// 100 minutes.
        /// </summary>
        public static readonly Int32 VERY_LONG_SQLCOMMANDTIMEOUT = 300 * 60;
        public static readonly Int32 LONG_SQLCOMMANDTIMEOUT = 100 * 60;

        #endregion

        /// <summary>
        /// Appends add to result with seper in between, or sets result to add when result is empty.
        /// result is changed through ref and also returned. Example: "a" plus "b" with ", " gives
        /// "a, b"; an empty result gives "b". A null result throws.
        /// </summary>
        public static string AddSeper(ref string result, string add, string seper)
        {
            if (result.Length > 0)
                result += seper + add;
            else
                result = add;

            return result;
        }
        /// <summary>
        /// Builds a new list on every call. The Datamatrix entry has a display text that differs
        /// from its key; the EAN entry uses its key as display text.
        /// </summary>
        public static List<CodeTyp> GetCodeTypes()
        {
            return new List<CodeTyp>
                       {                
                        new CodeTyp { Bezeichnung = "Datamatrix", Key = CODETYP_DATAMATRIX },
                        new CodeTyp { Bezeichnung = CODETYP_EAN , Key = CODETYP_EAN  },
                       };

        }
    }
}
