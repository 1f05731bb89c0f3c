using VelroLinInterop;
using DAL.WaWi;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace DAL
{
    public class ApoConnection : IAnyConnection, IDisposable
    {
        const string LOGACTIONSUFFIX = ".Apo";
        const string LOGACTION = "AIT2COUPConnect";
        const string SHAREDMEMORYNAME = "AIT2COUPConnect";
        const string REGPATH = "Software\\VB and VBA Program Settings\\ApotronikXP\\DBConnection";

        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        public static bool TestAPO(AnyConnectionHelper.dlgSchreibeLog SchreibeLog)
        {
            try
            {
                SqlConnectionStringBuilder scsb;
                // Success means only that a connection could be opened with the registry settings.
                // The connection is closed again straight away.
                if (GetConnectionString(out scsb))
                {
                    using (SqlConnection conn = new SqlConnection(scsb.ConnectionString))
                    {
                        conn.Open();
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (SchreibeLog != null) 
                    SchreibeLog("Fehler beim Testen der " + new ApoConnection().GetShortName() + " Schnittstelle:\r\n" + ex.Message.ToString());
                return false;
            }
        }

        #region Variables 
        public static object APO_lck = new object();
        public static bool SchemaQueried = false;
        SqlConnection _conn = new SqlConnection();
        #endregion

        public ApoConnection()
        {
        }

        public void Init()
        {
            Init(SchreibeLog);
        }
        public void Init(AnyConnectionHelper.dlgSchreibeLog SchreibeLog)
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder;
            // If the registry key is missing, _conn stays an unopened connection with no
            // connection string, and later queries fail.
            if (GetConnectionString(out sqlConnectionStringBuilder))
            {
                _conn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
                _conn.Open();
            }
        }

        private string GetTableSchema(string TableName)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"SELECT 
                                  TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, CHARACTER_OCTET_LENGTH, 
                                  NUMERIC_PRECISION, NUMERIC_PRECISION_RADIX,	NUMERIC_SCALE, DATETIME_PRECISION, COLLATION_CATALOG, COLLATION_SCHEMA, COLLATION_NAME
                                FROM 
                                information_schema.columns WHERE TABLE_NAME = @TableName";
                cmd.Connection = _conn;
                // The table name is passed as a parameter with length 128, which is the limit for
                // SQL Server identifiers.
                cmd.Parameters.Add("@TableName", SqlDbType.NVarChar, 128).Value = TableName;
                using (SqlDataReader Reader = cmd.ExecuteReader())
                {
                    return "Tabellen-Schema: " + TableName + "\r\n" + 
                        QueryFormatter.FormatQuery(Reader, 
                          new string[] {"Tab_Sch",  "Table-Name",    "Column-Name",  "Col-Pos",     "Default",    "NULL?", "Datatype", "CharMaxLen",   "CharOctLen",    "NumPrec",       "NumPrecRad",    "NumScale", "DatPrec",   "CollaCat",      "CollaSchem",     "CollaName"},
                          new string[] {"TABLE_SCHEMA", "TABLE_NAME",    "COLUMN_NAME",  "ORDINAL_POSITION", "COLUMN_DEFAULT", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "CHARACTER_OCTET_LENGTH", "NUMERIC_PRECISION", "NUMERIC_PRECISION_RADIX", "NUMERIC_SCALE", "DATETIME_PRECISION", "COLLATION_CATALOG", "COLLATION_SCHEMA", "COLLATION_NAME"});
                }
            }
        }

        #region Lock
        public static int CommProc_PId = -1;
        public static object obj_lck = new object();
        public static object obj_lck_Stammdaten = new object();
        #endregion

        static bool GetConnectionString(out SqlConnectionStringBuilder scsb)
        {
            // The settings are read from the 32-bit view of the current user's registry. The
            // result is the same whether the process runs as 32-bit or 64-bit.
            RegistryKey Schluessel = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(REGPATH, false);
            if (Schluessel != null)
            {

                // A missing value becomes "?" rather than null, so the builder is still filled and
                // the connection fails only when it is opened.
                string sDatenbankname = Schluessel.GetValue("Datenbankname", "?").ToString();
                string sServer = Schluessel.GetValue("Server", "?").ToString();
                string sSQLPw = Schluessel.GetValue("SQLPw", "?").ToString();
                string sSQLUser = Schluessel.GetValue("SQLUser", "?").ToString();

                scsb = new SqlConnectionStringBuilder();
                scsb.UserID = sSQLUser;
                scsb.Password = sSQLPw;
                scsb.DataSource = sServer;
                scsb.InitialCatalog = sDatenbankname;
                // SQL Server authentication is forced, using the user name and password taken from
                // the registry.
                scsb.IntegratedSecurity = false;
                return true;
            }
            // No registry key means no connection string. Callers then leave the connection closed
            // or report failure.
            scsb = null;
            return false;
        }


        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public AnyStammData GetStammdaten()
        {
            AnyStammData Data = new AnyStammData();
            // Only the first supplier row whose display name contains HERBA is used. In LIKE, the
            // underscore in '%_APPUSER' matches any single character. If nothing matches, the
            // fields keep the defaults of a new AnyStammData.
            using (SqlCommand cmd = new SqlCommand(@"SELECT DFUArgeGHKennung, DFUArgeApoIDF, EPHARMUser, EPHARMPassword
                       FROM Person INNER JOIN PersonLieferant ON Person.PersonCode = PersonLieferant.PersonCode
                       WHERE AnzeigeName LIKE '%HERBA%' AND EPHARMUser LIKE '%_APPUSER'", _conn))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        Data.IDF = dr["DFUArgeApoIDF"].ToString();
                        Data.User = dr["EPHARMUser"].ToString();
                        Data.Password = dr["EPHARMPassword"].ToString();
                    }
                }
            }
            return Data;
        }

        public bool GetPositionData(AnyParamData data)
        {
            // The table layouts are written to the log only once per process, because the flag is
            // static and shared by all instances. They are written only when a log delegate is
            // set.
            if (!SchemaQueried && SchreibeLog != null)
            {
                SchreibeLog(GetTableSchema("Person") + "\r\n");
                SchreibeLog(GetTableSchema("PersonKontakt") + "\r\n");
                SchreibeLog(GetTableSchema("PersonLieferant") + "\r\n");
                SchreibeLog(GetTableSchema("Rezept") + "\r\n");
                SchreibeLog(GetTableSchema("VerkaufPosition") + "\r\n");
                SchreibeLog(GetTableSchema("ProduktionMischungPosition") + "\r\n");
                SchemaQueried = true;
            }
            // The output list is replaced on every call, so rows from a previous call never
            // remain.
            data.OUT_Data = new List<AnyLineData>();
            // The first branch returns normal lines, those without a mixture. The second branch
            // expands each compounded line into its mixture components. Both branches drop rows
            // whose PosCode is 'B', unless the prescription type is 'RT'. Since UNION removes
            // duplicates, identical rows from the two branches appear only once.
            using (SqlCommand cmd = new SqlCommand(@"
                          SELECT x.*,
                          Titel, Vorname, Nachname, SVNr, 
	                              REPLACE(PersonCode, 'K', '') as Kundennummer, 
	                              (SELECT TOP 1 Bezeichnung FROM PersonKontakt (NOLOCK) WHERE PersonKontaktArtCode IN('TELEFON', 'MOBIL') AND PersonCode = Person.PersonCode ORDER BY PersonKontaktArtCode ASC, ISNULL(LogUpdateDate,LogInsertDate) DESC) as Telefon,
	                              (SELECT TOP 1 Bezeichnung FROM PersonKontakt (NOLOCK) WHERE PersonKontaktArtCode IN('EMAIL') AND PersonCode = Person.PersonCode ORDER BY ISNULL(LogUpdateDate,LogInsertDate) DESC) as EMail
                          FROM
                          (
	                          SELECT 
	                          RZ.Datum, RZ.RezeptNummer, 
	                          RZ.RezeptId, RZ.RezeptTyp, RZ.SVNrPatient,
	                          RZ.SgVignette, 
	                          VerkaufPositionID, VerkaufId, PositionTyp, MagId, 
	                          Position, PZN, Bezeichnung, Menge, Anzahl, cast(NULL as int) as Anbruch, 'Norm' as PosTyp
	                          FROM
		                          Rezept RZ 
		                          INNER JOIN VerkaufPosition VP 
				                          ON RZ.RezeptId = VP.RezeptId
		                          LEFT JOIN Person Pers
			                              ON RZ.SVNrPatient = Pers.SVNr
		                          --LEFT JOIN Rezept RZV
	                              --  ON RZV.TaxierungRezeptId = RZ.RezeptId
	                          WHERE 
	                          RZ.RezeptNummer = @RezeptNummer
                            AND MagId IS NULL AND RZ.Datum BETWEEN @DatumVon AND @DatumBis
                            AND (PosCode IS NULL OR (RezeptTyp = 'RT' OR PosCode <> 'B'))
	                          UNION 
	                          SELECT 
	                          RZ.Datum, RZ.RezeptNummer, 
	                          RZ.RezeptId, RZ.RezeptTyp, RZ.SVNrPatient,
	                          RZ.SgVignette, 
	                          VerkaufPositionID, VerkaufId, PositionTyp, MagId, 
	                          Position, PMP.PZN, '[Mag] ' + PMP.Bezeichnung as Bezeichnung, PMP.Menge, Anzahl, Anbruch, 'Mag' as PosTyp
	                          FROM
		                          Rezept RZ 
		                          INNER JOIN VerkaufPosition VP 
				                          ON RZ.RezeptId = VP.RezeptId
		                          LEFT JOIN ProduktionMischungPosition PMP 
				                          ON PMP.ProduktionMischungID = VP.MagId
		                          --LEFT JOIN Rezept RZV
	                              --  ON RZV.TaxierungRezeptId = RZ.RezeptId
	                          WHERE 
                              RZ.RezeptNummer = @RezeptNummer
	                            AND PMP.Menge IS NOT NULL AND MagId IS NOT NULL AND RZ.Datum BETWEEN @DatumVon AND @DatumBis
                              AND (PosCode IS NULL OR (RezeptTyp = 'RT' OR PosCode <> 'B'))
                          )  x
                          LEFT JOIN Person ON x.SVNrPatient = Person.SVNr
                          WHERE PositionTyp IN('M', 'A') -- M = Magistrale, A = normale Auftragspositionen
                          ", _conn))
            {
                // Only the first 13 characters of the coupon input are used as the prescription
                // number, to match the parameter's declared size.
                cmd.Parameters.Add("@RezeptNummer", SqlDbType.NVarChar, 13).Value = data.IN_PZN_Coupon.TopChars(13);
                // This parameter is added but never referenced in the query text, so it has no
                // effect on the result.
                cmd.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 12).Value = "E-" + data.IN_PZN_Beigabe.TopChars(12);
                cmd.Parameters.Add("@DatumVon", SqlDbType.DateTime).Value = data.IN_Date_Von;
                cmd.Parameters.Add("@DatumBis", SqlDbType.DateTime).Value = data.IN_Date_Bis;
                // Every row read adds one line to the output before its values are converted, so a
                // conversion error leaves a partly filled line in the list.
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ApoLineData apoline = new ApoLineData();
                        data.OUT_Data.Add(apoline);
                        #region Werte lesen und Umwandeln/Kodieren
                        // Values are read by column name, so each name used here must exist in the
                        // SELECT list or the read fails.
                        apoline.Datum = dr.GetValue<DateTime>("Datum");
                        apoline.RezeptTyp = dr.GetValueLeerstring<string>("RezeptTyp");
                        apoline.VorgangNr = dr.GetValue<int>("VerkaufId").ToString();
                        apoline.VorgangPosNr = dr.GetValue<int>("Position").ToString();
                        apoline.PZN = Coupon.PadPZN(dr.GetValueLeerstring<string>("PZN"));
                        apoline.PosTyp = dr.GetValueLeerstring<string>("PosTyp");
                        double? Menge = dr.GetValue<double?>("Menge");
                        double? Anzahl = dr.GetValue<double?>("Anzahl");
                        double? Anbruch = dr.GetValue<double?>("Anbruch");

                        // The query marks compounded rows as "Mag" and all other rows as "Norm",
                        // so this test separates the two UNION branches.
                        if (apoline.PosTyp == "Mag")
                        {
                            if (!Anbruch.HasValue)
                            {
                                // Compounded lines with no opened pack are counted as quantity per
                                // mixture times the count. Example: Menge 2.5 and Anzahl 4 give
                                // 10. Both values must be non-null here, or .Value throws.
                                apoline.Menge = (decimal)Menge.Value * (decimal)Anzahl.Value;
                            }
                            else
                            {
                                // A compounded line from an opened pack contributes quantity zero.
                                apoline.Menge = decimal.Zero;
                            }
                        }
                        else
                        {
                            // Normal lines use only the count, so Anzahl must be non-null here.
                            apoline.Menge = (decimal)Anzahl.Value;
                        }
                        #endregion
                    }
                }
            }
            //Wenn es Teilrezepte gibt, dann nur die Teilrezepte ausgeben
            if (data.OUT_Data.Any(n => ((ApoLineData)n).RezeptTyp == "RT"))
            {
                //Das ursprüngliche Stammrezept, das verkürzt worden ist löschen
                data.OUT_Data.RemoveAll(n => ((ApoLineData)n).RezeptTyp == "RV");
            }
            return true;
        }

        public void DeInit()
        {
            // After this, _conn is null, so calling Init again is needed before any query. A
            // second DeInit does nothing.
            if(_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        public void Dispose()
        {
            DeInit();
        }

        public string GetShortName()
        {
            return "Scan2";
        }

        public string GetShortNameDoublePoint()
        {
            return "Scan: ";
        }


        public bool SyncWawi(List<Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren, bool bParameterCouponingAktiv, bool bParameterProduktausloesungAktiv)
        {
            // Syncing is not supported by this connection; it always reports false.
            return false;
        }
    }


}
