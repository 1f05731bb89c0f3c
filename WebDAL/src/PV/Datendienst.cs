using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;

namespace WebDAL.PV
{
    /// <summary>
    /// Spielt einen PV-Datendienst (Daten*.zip = GES, PV*.zip = UPD) in die Tabelle ART ein.
    /// </summary>
    public class Datendienst
    {
        public delegate void dlgReportStatus(string status);

        /// <summary>
        /// Datei receives this delegate when a run starts, so setting it during a run does not
        /// change that run's reporting.
        /// </summary>
        public dlgReportStatus _ReportStatusDlg { get; set; }

        /// <summary>
        /// Erwartete Spalten je Datei (Tabelle [dbo].ART ohne die berechnete Spalte BezeichnungGesamt und ohne GeloeschtAm).
        /// </summary>
        public static readonly Dictionary<DateiTyp, Spalte[]> spalten = new Dictionary<DateiTyp, Spalte[]>()
        {
            { DateiTyp.ART, new Spalte[]
                {
                    Sp("PZN", true, false, false, 7, DatenTyp.PZN),
                    Sp("Bezeichnung1", false, false, true, 28, DatenTyp.AN3),
                    Sp("Bezeichnung2", false, true, true, 28, DatenTyp.AN3),
                    Sp("Menge", false, true, true, 16, DatenTyp.MPG),
                    Sp("Einheit", false, true, true, 2, DatenTyp.AN3),
                    Sp("Darreichungsform", false, true, true, 3, DatenTyp.AN3),
                    Sp("Veraenderungsdatum", false, true, false, 8, DatenTyp.DT8),
                    Sp("AusserVerkehr", false, false, false, 1, DatenTyp.FLA),
                    Sp("AEP", false, false, true, 9, DatenTyp.NU1),
                    Sp("KKP", false, false, true, 9, DatenTyp.NU1),
                    Sp("SGAnhang3Kennz", false, false, false, 1, DatenTyp.FLA),
                    Sp("MwSt", false, false, true, 3, DatenTyp.NU1),
                    Sp("AVP", false, false, true, 9, DatenTyp.NU1)
                }
            }
        };

        /// <summary>
        /// The argument order is name, pk, nullable, vLength, length, datatype. In the ART table
        /// only PZN is a key.
        /// </summary>
        private static Spalte Sp(string name, bool pk, bool? nullable, bool vLength, int length, DatenTyp datatype)
        {
            return new Spalte() { name = name, pk = pk, nullable = nullable, vLength = vLength, length = length, datatype = datatype };
        }

        /// <summary>
        /// Öffnet das Zip, nimmt den Eintrag ART.GES (voll) bzw. ART.UPD und liest ihn Satz für Satz ein.
        /// Die Transaktion wird vom Aufrufer bestätigt.
        /// </summary>
        public void StarteDatendienst(SqlConnection sqlConn, SqlTransaction sqlTrans, string zipDatei, bool voll, DateTime datumMonat)
        {
            DateiTyp typ = DateiTyp.ART;
            DateiEndung endung = voll ? DateiEndung.GES : DateiEndung.UPD;
            // Gives ART.GES or ART.UPD. The enum member names are used as text, so renaming a
            // member changes which entry is looked up.
            string eintrag = typ.ToString() + "." + endung.ToString();
            // Here datumMonat is used only in this log line.
            Log("Datendienst PV " + endung.ToString() + " " + datumMonat.ToString("MM/yyyy") + ": " + zipDatei);

            using (ZipArchive zip = ZipFile.OpenRead(zipDatei))
            {
                // Matches the entry name without its folder and ignores case, so the entry may sit
                // in any folder. If several match, the first one wins.
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => String.Equals(e.Name, eintrag, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    throw new PVException("[Datendienst] Die Datei " + eintrag + " wurde im Datendienst " + zipDatei + " nicht gefunden");
                }
                using (System.IO.Stream stream = entry.Open())
                {
                    Datei datei = new Datei(typ, endung, stream, sqlConn, sqlTrans, this._ReportStatusDlg);
                    try
                    {
                        // The stream is read forward only, so the calls must follow the order of
                        // record kinds in the file: K, F, D for UPD only, I, U for GES only, and E
                        // last.
                        datei.LeseKSatz();
                        datei.LeseFSaetze();
                        if (endung == DateiEndung.UPD)
                        {
                            datei.LeseDSaetze();
                        }
                        datei.LeseISaetze();
                        if (endung == DateiEndung.GES)
                        {
                            datei.LeseUSaetze();
                        }
                        datei.LeseESatz();
                    }
                    catch (Exception ex)
                    {
                        Log("Abbruch nach Zeile " + datei.Zeile.ToString() + ": " + ex.Message);
                        // The bare throw keeps the original stack trace. Rolling back the
                        // transaction is left to the caller.
                        throw;
                    }
                    Log("Datendienst PV " + endung.ToString() + " eingespielt, Gültigkeit " + datei.Gueltigkeit.ToShortDateString() + ", " + datei.Zeile.ToString() + " Zeilen");
                }
            }
        }

        /// <summary>
        /// Liefert das Kommando je Satzart: I = INSERT mit allen Spalten, U = nur die WHERE-Bedingung
        /// (den SET-Teil baut Datei), D = Löschkennzeichen GeloeschtAm setzen (@GeloeschtAm fügt Datei hinzu).
        /// </summary>
        public static SqlCommand GetCommand(DatenSatz satz, DateiTyp typ)
        {
            // An unknown typ throws KeyNotFoundException here, not PVException.
            Spalte[] sp = spalten[typ];
            IEnumerable<Spalte> pks = sp.Where(s => s.pk);
            string where = "WHERE " + String.Join(" AND ", pks.Select(s => s.name + " = @" + s.name));
            SqlCommand cmd = new SqlCommand();
            switch (satz)
            {
                case DatenSatz.ISatz:
                    // For ART this gives INSERT INTO [dbo].ART (PZN, Bezeichnung1, …, AVP) VALUES
                    // (@PZN, @Bezeichnung1, …, @AVP).
                    cmd.CommandText = "INSERT INTO [dbo]." + typ.ToString() + " (" + String.Join(", ", sp.Select(s => s.name)) + ") VALUES (" + String.Join(", ", sp.Select(s => "@" + s.name)) + ")";
                    AddParameter(cmd, sp);
                    break;
                case DatenSatz.USatz:
                    // This command gets no parameters, so the caller must add @PZN along with the
                    // SET values.
                    cmd.CommandText = where;
                    break;
                case DatenSatz.DSatz:
                    cmd.CommandText = "UPDATE [dbo]." + typ.ToString() + " SET GeloeschtAm = @GeloeschtAm " + where;
                    AddParameter(cmd, pks);
                    break;
                default:
                    // KSatz, FSatz, ESatz and Kein have no command.
                    throw new PVException("[Datendienst] Für den " + satz.ToString() + " gibt es kein Kommando");
            }
            return cmd;
        }

        private static void AddParameter(SqlCommand cmd, IEnumerable<Spalte> sp)
        {
            foreach (Spalte s in sp)
            {
                // IsNullable is true only when nullable is explicitly true, so an unset value
                // counts as not nullable. Size comes from length, for example 7 for PZN.
                cmd.Parameters.Add(s.name, GetDBType(s.datatype, s.vLength), s.length).IsNullable = s.nullable == true;
            }
        }

        public static SqlDbType GetDBType(DatenTyp datenTyp, bool variableLaenge)
        {
            switch (datenTyp)
            {
                case DatenTyp.AN3:
                    return variableLaenge ? SqlDbType.VarChar : SqlDbType.Char;
                case DatenTyp.DT8:
                    return SqlDbType.Date;
                case DatenTyp.FLA:
                    return SqlDbType.Bit;
                case DatenTyp.MPG:
                    return SqlDbType.Decimal;
                case DatenTyp.NU1:
                case DatenTyp.PZN:
                    // PZN is stored as Int, so leading zeros of the seven-digit number are not
                    // kept.
                    return SqlDbType.Int;
                default:
                    throw new PVException("[Datendienst] Für den Datentyp " + datenTyp.ToString() + " gibt es keinen SQL-Typ");
            }
        }

        public static void Log(string meldung)
        {
            DAL.Logging.TryWriteMessage("Datendienst", meldung);
        }
    }

    public class PVException : Exception
    {
        public PVException(string message) : base(message) { }
    }
}
