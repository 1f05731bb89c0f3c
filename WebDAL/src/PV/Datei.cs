/*
 * Validates a line-based data file record by record and applies its rows to one SQL Server table,
 * using the caller's connection and transaction. Each line yields a numeric field id and a value.
 * Id 0 opens a record whose value is its letter, and the non-zero ids that follow are that
 * record's fields. The public Lese methods form a state machine over datenSatz and must be called
 * in order: K, F, then I, U, E for GES files and D, I, E for all other files; each throws if
 * called out of turn. They share a one-line lookahead in currId and currValue, so each method
 * starts on the header left by the previous one. K and F records are checked against the file
 * type, the extension and the expected columns in Datendienst.spalten, and the E record is checked
 * against the counts gathered along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SqlClient;

namespace WebDAL.PV
{
    /// <summary>
    /// Klasse für den Datendienst Decoder: Springt zwischen den Sätzen hin und her.
    /// </summary>
    internal class Datei
    {

        //Stream
        private StreamReader stream;
        /// <summary>
        /// UTF-8 is used to decode every stream passed to the constructor; because the field is
        /// static, all instances share it.
        /// </summary>
        private static Encoding enc = Encoding.UTF8;
        
        //SQL
        private SqlConnection sqlConn;
        /// <summary>
        /// Every command built here is bound to this connection and transaction, so table locks and
        /// changes commit or roll back together with the caller's transaction.
        /// </summary>
        private SqlTransaction sqlTrans;

        //dlgReportStatus
        private Datendienst.dlgReportStatus dlgreportStatus;

        //Datenstrukturen
        private Dictionary<Int16, FSatz> fSaetze;
        /// <summary>
        /// typ must match the K record's DateiName and Dateinummer, and it selects both the target
        /// table and the expected columns.
        /// </summary>
        private DateiTyp typ;
        /// <summary>
        /// endung must match the K record's Kennung. GES selects the full-replace path (delete all,
        /// insert, update); any other value selects the delta path (delete, insert).
        /// </summary>
        private DateiEndung endung;

        //tmp Variablen
        private String currLine;
        /// <summary>
        /// Lookahead: after any Lese method returns, currId and currValue hold the first line it
        /// did not consume, normally the next record's header with id 0.
        /// </summary>
        private Int16 currId;
        private String currValue;
        /// <summary>
        /// Current stage of the state machine; each Lese method checks it on entry and advances it
        /// on exit. Nothing here sets it back to Kein, so LeseKSatz can succeed at most once per
        /// instance.
        /// </summary>
        private DatenSatz datenSatz;
        /// <summary>
        /// Line counter passed by reference to every ReadLineSplit call; it appears in error
        /// messages and is compared with the E record's ZeilenZahl.
        /// </summary>
        private int line;
        private DateTime gueltigkeit;
        public DateTime Gueltigkeit
        {
            get { return this.gueltigkeit; }
        }
        /// <summary>
        /// Stays null when the K record has no GueltigkeitsdatumLetzte field or when ParseDateTime
        /// returns null for it.
        /// </summary>
        private DateTime? gueltigkeitAlt;
        public DateTime? GueltigkeitAlt
        {
            get { return this.gueltigkeitAlt; }
        }
        /// <summary>
        /// Number of F records announced in the K record; LeseFSaetze compares it with the number
        /// actually read.
        /// </summary>
        private int anzahlFSaetze;
        private int anzahlDSaetze;
        private int anzahlISaetze;
        private int anzahlUSaetze;

        //Infos, etc
        public int Zeile
        {
            get { return this.line; }
        }
        /// <summary>
        /// Every K field id encountered, in order, including ids the switch in LeseKSatz does not
        /// handle.
        /// </summary>
        private List<KSatz.DatenFeld> kSatzGefunden = new List<KSatz.DatenFeld>();
        private List<KSatz.DatenFeld> kSatzIgnorieren = new List<KSatz.DatenFeld>();

        /// <summary>
        /// Only stores its arguments and wraps the stream; nothing is read until LeseKSatz is
        /// called. dlgreportStatus may be null, in which case progress reports are skipped.
        /// </summary>
        public Datei(DateiTyp typ, DateiEndung endung, Stream stream, SqlConnection sqlConn, SqlTransaction sqlTrans, Datendienst.dlgReportStatus dlgreportStatus)
        {
            this.typ = typ;
            this.endung = endung;
            this.stream = new StreamReader(stream, enc);
            this.sqlConn = sqlConn;
            this.sqlTrans = sqlTrans;
            this.dlgreportStatus = dlgreportStatus;
        }

        /// <summary>
        /// Verarbeitet den K-Satz, liest alle Felder und springt hinter den K-Satz.
        /// </summary>
        public void LeseKSatz()
        {
            if (this.datenSatz != DatenSatz.Kein)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, den K-Satz in einem ungültigen Zustand zu lesen");
            }
            // The first line must be the header with id 0 and value K. This is the only read that
            // is not preceded by a lookahead left by another method.
            this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
            if (this.currId != 0 || this.currValue != "K")
            {
                throw new PVException("[Datendienst] Der Datendienst muss mit einem K-Satz beginnen");
            }
            // Reads K fields up to the next line with id 0, which stays in currId/currValue as the
            // header for LeseFSaetze.
            this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
            while (this.currId != 0)
            {
                // The raw id is cast to the enum without a range check, so unknown ids reach the
                // default branch.
                KSatz.DatenFeld d = (KSatz.DatenFeld)this.currId;
                this.kSatzGefunden.Add(d);
                switch (d)
                {
                    case KSatz.DatenFeld.DateiName:
                        // The value text must equal the enum name of typ exactly; the Dateinummer
                        // case checks the number.
                        if (this.typ.ToString() != this.currValue)
                        {
                            throw new PVException("[Datendienst] Der Dateiname, der im Datendienst angegeben ist, stimmt nicht mit dem Dateinamen der Datei überein.");
                        }
                        break;

                    case KSatz.DatenFeld.Kennung:
                        if (this.endung.ToString() != this.currValue)
                        {
                            throw new PVException("[Datendienst] Die Dateiendung, die im Datendienst angegeben ist, stimmt nicht mit der Dateiendung des Dateinamens überein.");
                        }
                        break;

                    case KSatz.DatenFeld.Gueltigkeitsdatum:
                        // ParseDateTime returns a nullable value, and .Value throws on null. Any
                        // exception from parsing is turned into the missing-date error.
                        try
                        {
                            this.gueltigkeit = this.currValue.ParseDateTime(this.line).Value;
                        }
                        catch
                        {
                            throw new PVException("[Datendienst] Für den Datendienst wurde kein Gültigkeitsdatum angegeben (Zeile: " + this.line.ToString() + ").");
                        }
                        break;

                    case KSatz.DatenFeld.GueltigkeitsdatumLetzte:
                        // Unlike Gueltigkeitsdatum, a null result is kept here without an error.
                        this.gueltigkeitAlt = this.currValue.ParseDateTime(this.line);
                        break;

                    case KSatz.DatenFeld.AnzahlFSaetze:
                        this.anzahlFSaetze = this.currValue.ParseInt(this.line);
                        break;

                    case KSatz.DatenFeld.Dateinummer:
                        // Compares the integer value of the typ enum with the number given in the
                        // file.
                        if ((int)this.typ != this.currValue.ParseInt(this.line))
                        {
                            throw new PVException("[Datendienst] Der Dateityp, der im Datendienst angegeben ist, stimmt nicht mit dem Dateinamen der Datei überein.");
                        }
                        break;

                    default:
                        // Fields with ids this switch does not handle are remembered; the
                        // completeness check below does not require them.
                        this.kSatzIgnorieren.Add(d);
                        break;
                }

                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
            }
            // The detailed check runs only when the number of fields seen differs from the number
            // of enum members. Example: a K record holding exactly the five other required fields
            // but not Dateinummer makes the counts differ. Except then yields Dateinummer alone,
            // and the message ends with that name.
            if (Enum.GetValues(typeof(KSatz.DatenFeld)).GetLength(0) != this.kSatzGefunden.Count())
            {
                IEnumerable<KSatz.DatenFeld> Check = new List<KSatz.DatenFeld>()
                                                                       {
                                                                            KSatz.DatenFeld.DateiName,
                                                                            KSatz.DatenFeld.Kennung,
                                                                            KSatz.DatenFeld.Gueltigkeitsdatum,
                                                                            KSatz.DatenFeld.GueltigkeitsdatumLetzte,
                                                                            KSatz.DatenFeld.AnzahlFSaetze,
                                                                            KSatz.DatenFeld.Dateinummer
                                                                       }.Except(this.kSatzGefunden);
                if (Check.Any())
                {
                    String test = "";
                    foreach (KSatz.DatenFeld dat in Check)
                    {
                        test += dat.ToString() + ", ";
                    }
                    // Remove strips the trailing ", " from the joined names, e.g. "Kennung,
                    // Dateinummer, " becomes "Kennung, Dateinummer".
                    throw new PVException("[Datendienst] Im K-Satz fehlen folgende Felder: " + test.Remove(test.Length - 2));
                }
            }
            // The header read last in the loop above stays in the lookahead for LeseFSaetze.
            this.datenSatz = DatenSatz.FSatz;
        }

        /// <summary>
        /// Verarbeitet die F-Sätze, liest alle Felder und springt hinter den letzten F-Satz.
        /// </summary>
        public void LeseFSaetze()
        {
            if (this.datenSatz != DatenSatz.FSatz)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, die F-Sätze in einem ungültigen Zustand zu lesen");
            }
            // Rebuilt on each call. The keys are the F record IDs, which the I, U and D records
            // later use as their field ids.
            this.fSaetze = new Dictionary<Int16, FSatz>();
            // Consumes consecutive F records; the loop ends at the first header that is not F, and
            // that header stays in the lookahead.
            while (this.currId == 0 && this.currValue == "F")
            {
                FSatz f = new FSatz();
                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                while (this.currId != 0)
                {
                    // Field ids that have no case here are skipped without an error.
                    switch ((FSatz.DatenFeld)this.currId)
                    {
                        case FSatz.DatenFeld.ID:
                            // Stored as a short; it becomes the dictionary key and the field id
                            // used in I, U and D records.
                            f.ID = (short)this.currValue.ParseInt(this.line);
                            break;

                        case FSatz.DatenFeld.IDKlartext:
                            f.Name = this.currValue;
                            break;

                        case FSatz.DatenFeld.PrimaryKey:
                            f.PK = this.currValue.ParseBool(this.line);
                            break;

                        case FSatz.DatenFeld.Nullable:
                            f.Nullable = this.currValue.ParseBool(this.line);
                            break;

                        case FSatz.DatenFeld.TypLaenge:
                            // TypLaenge accepts only the letters V (variable) and F (fixed); any
                            // other value aborts with the line number.
                            if (this.currValue == "V")
                            {
                                f.variableLaenge = true;
                            }
                            else if (this.currValue == "F")
                            {
                                f.variableLaenge = false;
                            }
                            else
                            {
                                throw new PVException("[Datendienst] Der Wert in Zeile " + line + " (" + currValue + ") konnte nicht in ein Boolean (F/V) umgewandelt werden");
                            }
                            break;

                        case FSatz.DatenFeld.Feldlaenge:
                            f.Feldlaenge = this.currValue.ParseInt(this.line);
                            break;

                        case FSatz.DatenFeld.Format:
                            f.DatenTyp = this.currValue.ParseDatenTyp(this.line);
                            break;
                    }
                    this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                }
                // Dictionary.Add throws an ArgumentException if two F records carry the same ID.
                this.fSaetze.Add(f.ID, f);
            }
            // Zero F records means the header after the K record was not F.
            if (this.fSaetze.Count == 0)
            {
                throw new PVException("Datendienst: Es wurden keine F-Sätze gefunden, die F-Sätze müssen sich direkt nach dem K-Satz befinden!");
            }
            if (fSaetze.Count != anzahlFSaetze)
            {
                throw new PVException("Datendienst: Es zu wenig oder zu viel F-Sätze gefunden, als im K-Satz angegeben (angegeben: " + anzahlFSaetze.ToString() + ", gefunden: " + fSaetze.Count.ToString());
            }
            // At least one F record must be a primary key. Otherwise all records are listed as "ID
            // Name", e.g. "1 A, 2 B".
            IEnumerable<KeyValuePair<short, FSatz>> pkFelder = this.fSaetze.Where(f => f.Value.PK == true);
            if(!pkFelder.Any())
            {
                String test = "";
                foreach (FSatz fsatz in this.fSaetze.Select(f => f.Value))
                {
                    test += fsatz.ID.ToString() + " " + fsatz.Name + ", ";
                }
                throw new PVException("Datendienst: Es wurden F-Sätze ohne Primary Key gefunden: " + test.Substring(0, test.Length - 2));
            }
            // Runs only after the count and PK checks pass, and marks the F records whose values
            // the later record loops use.
            this.CheckFSaetze();
            if (this.endung == DateiEndung.GES)
            {
                this.datenSatz = DatenSatz.ISatz;
            }
            else
            {
                this.datenSatz = DatenSatz.DSatz;
            }
        }

        /// <summary>
        /// Matches every expected column of typ from Datendienst.spalten to an F record by name. It
        /// compares PK flag, nullability, data type, fixed or variable length and field length, and
        /// any difference aborts. Insert is set only here among the shown code, and the I, U and D
        /// loops use a field's value only when Insert is set. F records that match no expected
        /// column are not marked here.
        /// </summary>
        private void CheckFSaetze()
        {
            FSatz f;
            // First throws if spalten has no entry for typ; that exception is not caught here.
            Spalte[] spalten = Datendienst.spalten.Where(s => s.Key == this.typ).First().Value;
            for (int i = 0; i < spalten.Length; i++)
            {
                Spalte sp = spalten[i];
                try
                {
                    // First throws when no F record has this name, and the catch turns that into
                    // the missing-column message.
                    f = this.fSaetze.Where(f1 => f1.Value.Name == sp.name).First().Value;
                }
                catch
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " wurde im Datendienst in den F-Sätzen nicht gefunden");
                }
                if (f.PK != sp.pk)
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " ist im Datendienst " + (f.PK ? "" : "nicht") + " als PK gekennzeichnet, erwartet wird das Gegenteil");
                }
                // A null expected nullability means either value is accepted.
                if (f.Nullable != sp.nullable && sp.nullable.HasValue)
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " ist im Datendienst als " + (f.Nullable ? "nullable" : "nicht nullable") + " gekennzeichnet, erwartet wird das Gegenteil");
                }
                if (f.DatenTyp != sp.datatype)
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " ist im Datendienst vom Typ: " + f.DatenTyp.ToString() + ", erwartet wird: " + sp.datatype.ToString());
                }
                if (f.variableLaenge != sp.vLength)
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " ist im Datendienst von " + (f.variableLaenge ? "variabler" : "fixer") + " Länge, erwartet wird das Gegenteil");
                }
                if (f.Feldlaenge != sp.length)
                {
                    throw new PVException("[Datendienst] Die Spalte " + sp.name + " hat im Datendienst die (maximale) Länge von " + f.Feldlaenge.ToString() + ", erwartet wird: " + sp.length);
                }
                // Looks the record up again by name to set Insert. If two F records share a name,
                // both lookups return the first one.
                this.fSaetze.Where(f1 => f1.Value.Name == sp.name).First().Value.Insert = true;
            }
        }

        /// <summary>
        /// Verarbeitet die I-Sätze, liest alle Felder und springt hinter den letzten I-Satz.
        /// </summary>
        public void LeseISaetze()
        {
            if (this.datenSatz != DatenSatz.ISatz)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, die I-Sätze in einem ungültigen Zustand zu lesen");
            }
            int anzInserts = Datendienst.spalten.Where(t => t.Key == this.typ).First().Value.Count();

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;
            // Both branches take an exclusive table lock that is held until the transaction ends
            // (TABLOCKX, HOLDLOCK). A GES file empties the table first, while other files only
            // lock it with a one-row SELECT run through ExecuteNonQuery.
            if (this.endung == DateiEndung.GES)
            {
                cmd.CommandText = "DELETE [dbo]." + typ.ToString() + " WITH (TABLOCKX, HOLDLOCK)";
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = "SELECT TOP 1 * FROM [dbo]." + typ.ToString() + " WITH (TABLOCKX, HOLDLOCK)";
                cmd.ExecuteNonQuery();
            }
            // The insert command's parameters are addressed below by F record name, so the command
            // returned for typ must contain one parameter per expected column. The same command
            // and parameters are reused for every record, with their values overwritten each time.
            cmd = Datendienst.GetCommand(DatenSatz.ISatz, this.typ);
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;

            while (this.currId == 0 && this.currValue == "I")
            {
                int anzahl = 0;
                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                while (this.currId != 0)
                {
                    // fSaetze[currId] throws KeyNotFoundException when a field id has no F record.
                    // Unmarked fields are neither counted nor bound.
                    if (this.fSaetze[this.currId].Insert)
                    {
                        anzahl++;
                        cmd.Parameters[this.fSaetze[this.currId].Name].Value = this.currValue.ParseDB(this.fSaetze[this.currId].DatenTyp, this.fSaetze[this.currId].Nullable, this.line);
                    }
                    this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                }
                if (anzahl != anzInserts)
                {
                    throw new PVException("[Datendienst] Fehler in Zeile " + line + ": Dem Statement wurden zu wenig oder zu viele Werte bereitgestellt");
                }
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failure whose message contains "doppelt" is treated as a duplicate primary
                    // key; every other error is logged and rethrown.
                    if (ex.Message.Contains("doppelt"))
                    {
                        // If every F record is a PK, there is nothing else to change, so the
                        // duplicate row is only logged.
                        if (!this.fSaetze.Where(f => f.Value.PK == false).Any())
                        {
                            Datendienst.Log("In Zeile " + line.ToString() + " wurde ein Datensatz mit einem Primary Key gefunden der bereits existiert, da die Tabelle nur aus PK's besteht => ignorieren");
                        }
                        else
                        {
                            Datendienst.Log("In Zeile " + line.ToString() + " wurde ein Datensatz mit einem Primary Key gefunden der bereits existiert, versuche den Wert upzudaten");
                            // Builds an UPDATE from all bound parameters, PK columns included,
                            // e.g. "A = @A, B = @B" for parameters A and B, and places it before
                            // the text of the U command for typ. Parameters are recreated instead
                            // of moved, because a SqlParameter can belong to only one collection
                            // and cmd is reused for the next record.
                            string set = "";
                            SqlCommand cmd2 = Datendienst.GetCommand(DatenSatz.USatz, this.typ);
                            cmd2.Connection = this.sqlConn;
                            cmd2.Transaction = this.sqlTrans;
                            foreach (SqlParameter p in cmd.Parameters)
                            {
                                set += p.ParameterName + " = @" + p.ParameterName + ", ";
                                cmd2.Parameters.Add(p.ParameterName, p.SqlDbType, p.Size).IsNullable = p.IsNullable;
                                cmd2.Parameters[p.ParameterName].Value = p.Value;
                            }
                            cmd2.CommandText = "UPDATE [dbo]." + this.typ.ToString() + " SET " + set.Substring(0, set.Length - 2) + " " + cmd2.CommandText;
                            try
                            {
                                cmd2.ExecuteNonQuery();
                                Datendienst.Log("Update erfolgreich");
                            }
                            catch (Exception exin)
                            {
                                Datendienst.Log("Update nicht erfolgreich, Details siehe unten");
                                throw exin;
                            }
                        }
                    }
                    else
                    {
                        Datendienst.Log("Fehler in Zeile " + line.ToString() + ": Details siehe unten");
                        throw ex;
                    }
                }
                anzahlISaetze++;
                // Progress is reported at every 1000th record, e.g. at 1000 and 2000, and only
                // when a delegate was given.
                if (this.anzahlISaetze % 1000 == 0)
                {
                    if (dlgreportStatus != null)
                    {
                        this.dlgreportStatus(this.anzahlISaetze.ToString() + " I-Sätze gelesen...");
                    }
                }
            }
            // GES files continue with U records. Delta files, whose D records came earlier, go
            // straight to the E record.
            if (this.endung == DateiEndung.GES)
            {
                this.datenSatz = DatenSatz.USatz;
            }
            else
            {
                this.datenSatz = DatenSatz.ESatz;
            }
        }

        /// <summary>
        /// Verarbeitet die U-Sätze, liest alle Felder und springt hinter den letzten U-Satz.
        /// </summary>
        public void LeseUSaetze()
        {
            if (this.datenSatz != DatenSatz.USatz)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, die U-Sätze in einem ungültigen Zustand zu lesen");
            }


            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;
            int ret;
            List<FSatz> primaryKeys = new List<FSatz>();

            // Replaces the command created just above. Its text is saved in sqlCmd because
            // CommandText is rebuilt for each record; without the copy, the second record would
            // put its SET in front of the previous full statement.
            cmd = Datendienst.GetCommand(DatenSatz.USatz, this.typ);
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;
            string sqlCmd = cmd.CommandText;

            while (this.currId == 0 && this.currValue == "U")
            {
                string set = "";
                // Parameters are rebuilt for each record, since each U record may carry a
                // different set of fields.
                cmd.Parameters.Clear();
                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                primaryKeys.Clear();
                while (this.currId != 0)
                {
                    if (this.fSaetze[this.currId].Insert)
                    {
                        // PK fields are bound but left out of SET; non-PK fields go into SET and
                        // are bound as well.
                        if (this.fSaetze[this.currId].PK)
                        {
                            primaryKeys.Add(this.fSaetze[this.currId]);
                        }
                        else
                        {
                            set += this.fSaetze[this.currId].Name + " = @" + this.fSaetze[this.currId].Name + ", ";
                        }
                        // The SQL type comes from the data type and the fixed/variable flag, and
                        // the size from the F record's Feldlaenge.
                        cmd.Parameters.Add(this.fSaetze[this.currId].Name, Datendienst.GetDBType(this.fSaetze[this.currId].DatenTyp, this.fSaetze[this.currId].variableLaenge), this.fSaetze[this.currId].Feldlaenge).IsNullable = this.fSaetze[this.currId].Nullable;
                        cmd.Parameters[this.fSaetze[this.currId].Name].Value = this.currValue.ParseDB(this.fSaetze[this.currId].DatenTyp, this.fSaetze[this.currId].Nullable, this.line);
                    }
                    this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                }
                // Every PK F record must occur in the record; Except removes those that did,
                // leaving only the missing ones.
                IEnumerable<FSatz> contain = this.fSaetze.Where(f => f.Value.PK == true).Select(f => f.Value).Except(primaryKeys);
                if (contain.Count() > 0)
                {
                    String test = "";
                    foreach (FSatz fsatz in contain)
                    {
                        test += fsatz.Name + ", ";
                    }
                    throw new PVException("[Datendienst] In Zeile " + line + " endet ein Datensatz, bei dem folgende PKs fehlen: " + test.Substring(0, test.Length - 2));
                }

                // Incremented before the empty-SET skip, so a U record holding only PKs still
                // counts toward the E record's total.
                anzahlUSaetze++;
                if (String.IsNullOrEmpty(set))
                {
                    Datendienst.Log("In Zeile " + line.ToString() + " endet ein Datensatz, bei dem keine Zeilen upgedated werden, die Zeile wird ignoriert");
                    continue;
                }
                // Example: non-PK fields B and C give "UPDATE [dbo].<typ> SET B = @B, C = @C "
                // followed by the saved text of the U command.
                cmd.CommandText = "UPDATE [dbo]." + typ.ToString() + " SET " + set.Substring(0, set.Length - 2) + " " + sqlCmd;
                ret = cmd.ExecuteNonQuery();
                // Zero affected rows is logged and the record is ignored; more than one affected
                // row aborts the run.
                if (ret == 0)
                {
                    Datendienst.Log("In Zeile " + line.ToString() + " endet ein Datensatz, bei dem keine Zeilen upgedated wurden, die Zeile wird ignoriert");
                }
                else if (ret > 1)
                {
                    throw new PVException("[Datendienst] In Zeile " + line.ToString() + " endet ein Datensatz, bei dem zu viele Zeilen upgedated wurden, der Datendienst wird abgebrochen");
                }
            }
            this.datenSatz = DatenSatz.ESatz;
        }

        /// <summary>
        /// Verarbeitet die D-Sätze, liest alle Felder und springt hinter den letzten D-Satz.
        /// </summary>
        public void LeseDSaetze()
        {
            if (this.datenSatz != DatenSatz.DSatz)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, die D-Sätze in einem ungültigen Zustand zu lesen");
            }
            
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;
            List<FSatz> primaryKeys = new List<FSatz>();

            // The delete command for typ is expected to carry parameters named after the PK
            // columns. It also receives @GeloeschtAm, the K record's validity date, and all of
            // these are reused for every D record.
            cmd = Datendienst.GetCommand(DatenSatz.DSatz, this.typ);
            cmd.Connection = sqlConn;
            cmd.Transaction = sqlTrans;
            cmd.Parameters.Add("@GeloeschtAm", System.Data.SqlDbType.DateTime).Value = this.Gueltigkeit;

            while (this.currId == 0 && this.currValue == "D")
            {
                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                primaryKeys.Clear();
                while (this.currId != 0)
                {
                    // Only PK fields are allowed here; a marked non-PK field aborts.
                    if (this.fSaetze[this.currId].Insert)
                    {
                        if (this.fSaetze[this.currId].PK)
                        {
                            cmd.Parameters[this.fSaetze[this.currId].Name].Value = this.currValue.ParseDB(this.fSaetze[this.currId].DatenTyp, this.fSaetze[this.currId].Nullable, this.line);
                            primaryKeys.Add(this.fSaetze[this.currId]);
                        }
                        else
                        {
                            throw new PVException("[Datendienst] Fehler in Zeile " + line.ToString() + ", bei D-Sätzen sind nur PKs erlaubt");
                        }
                    }
                    this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
                }
                // Parameters keep their values between records, so this check ensures every PK
                // value was set by the current record and none is left over from the previous one.
                IEnumerable<FSatz> contain = this.fSaetze.Where(f => f.Value.PK == true).Select(f => f.Value).Except(primaryKeys);
                if (contain.Count() > 0)
                {
                    String test = "";
                    foreach (FSatz fsatz in contain)
                    {
                        test += fsatz.Name + ", ";
                    }
                    throw new PVException("[Datendienst] In Zeile " + line + " endet ein Datensatz, bei dem folgende PKs fehlen: " + test.Substring(0, test.Length - 2));
                }
                // One affected row is expected. Zero is logged and skipped, and more than one
                // aborts.
                int retop = cmd.ExecuteNonQuery();
                if (retop == 0)
                {
                    Datendienst.Log("In Zeile " + line.ToString() + " wurden bei einem DELETE keine Datensätze gelöscht, die Anweisung wird ignoriert");
                }
                else if (retop > 1)
                {
                    throw new PVException("[Datendienst] In Zeile " + line.ToString() + " wurden bei einem DELETE zu viele Datensätze gelöscht, der Datendienst wird abgebrochen");
                }
                // Counted only for records that passed the checks, including those that deleted
                // nothing.
                anzahlDSaetze++;
            }
            this.datenSatz = DatenSatz.ISatz;
        }

        /// <summary>
        /// Verarbeitet den E-Satz, liest alle Felder und überprüft, ob die Datei nach dem E-Satz zu Ende ist.
        /// </summary>
        public void LeseESatz()
        {
            if (this.datenSatz != DatenSatz.ESatz)
            {
                throw new PVException("Datendienst: Interner Fehler: Es wurde versucht, den E-Satz in einem ungültigen Zustand zu lesen");
            }
            // count tallies the recognised E fields. The default branch cancels the increment
            // below, so only DSaetze, ISaetze, USaetze and ZeilenZahl are counted.
            int count = 0;
            if (this.currId != 0 || this.currValue != "E")
            {
                throw new PVException("[Datendienst] Es wird ein E-Satz in Zeile " + line.ToString() + " erwartet");
            }
            this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
            while (this.currId != 0)
            {
                switch ((ESatz.DatenFeld)this.currId)
                {
                    case ESatz.DatenFeld.DSaetze:
                        if (this.currValue.ParseInt(this.line) != this.anzahlDSaetze)
                        {
                            throw new PVException("[Datendienst] Die tatsächliche Anzahl der D-Sätze stimmt nicht mit der angegebenen Anzahl überein (angegeben: " + currValue + ", gefunden: " + this.anzahlDSaetze.ToString() + ")");
                        }
                        break;

                    case ESatz.DatenFeld.ISaetze:
                        if (this.currValue.ParseInt(this.line) != this.anzahlISaetze)
                        {
                            throw new PVException("[Datendienst] Die tatsächliche Anzahl der I-Sätze stimmt nicht mit der angegebenen Anzahl überein (angegeben: " + currValue + ", gefunden: " + this.anzahlISaetze.ToString() + ")");
                        }
                        break;

                    case ESatz.DatenFeld.USaetze:
                        if (this.currValue.ParseInt(this.line) != this.anzahlUSaetze)
                        {
                            throw new PVException("[Datendienst] Die tatsächliche Anzahl der U-Sätze stimmt nicht mit der angegebenen Anzahl überein (angegeben: " + currValue + ", gefunden: " + this.anzahlUSaetze.ToString() + ")");
                        }
                        break;

                    case ESatz.DatenFeld.ZeilenZahl:
                        // Compares the value with the line counter at the moment this field has
                        // been read.
                        if (this.currValue.ParseInt(this.line) != this.line)
                        {
                            throw new PVException("[Datendienst] Die tatsächliche Anzahl der Zeilen stimmt nicht mit der angegebenen Anzahl überein (angegeben: " + currValue + ", gefunden: " + this.line.ToString() + ")");
                        }
                        break;

                    default:
                        count--;
                        break;
                }
                count++;
                // Reading stops at the end of the stream or at the next header with id 0.
                if (this.stream.EndOfStream)
                {
                    break;
                }
                this.currLine = this.stream.ReadLineSplit(out this.currId, out this.currValue, ref this.line);
            }
            // Exactly four recognised fields are required; an E record that lacks one of them
            // fails here.
            if (count != 4)
            {
                throw new PVException("[Datendienst] Der E-Satz fehlt oder ist korrupt");
            }
            // A header after the E fields ends the loop before the end of the stream, so it fails
            // here unless it is the last line.
            if (!this.stream.EndOfStream)
            {
                throw new PVException("[Datendienst] Die Datei ist nach dem E-Satz noch immer nicht zu Ende");
            }
        }

    }
}
