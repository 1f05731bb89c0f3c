/*
 * Moves coupon, action and company master data between installations as a zipped, hash-signed XML
 * file, and applies imported data to the local database. Export builds detached DD copies of the
 * entities, filters them, runs stored-procedure checks, writes the zip and then reads it back
 * through Import to verify it. Import returns parsed lists. The GetCompared methods mark imported
 * items Neu, Ident or Geandert against local data and link each to its local partner. The
 * Create...Impl methods then write the marked items, one transaction per item. It also loads a
 * PZN/EAN CSV into the database and records PV data runs in DatendienstInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Globalization;
using System.Data.Common;

using DAL;
using BLL;
using SelsaVio;
using static DAL.AnyConnectionHelper;
using WebDAL.PV;



namespace DAL
{
    public static class DatendienstManager
    {
        /// <summary>
        /// Values for DatendienstInfo.Quelle; of these, only QUELLE_SVC is written by code here, in
        /// PVMgmt.InsertPV.
        /// </summary>
        public const int QUELLE_DIALOG = 1;
        public const int QUELLE_UI = 2;
        public const int QUELLE_SVC = 3;
        /// <summary>
        /// Values for DatendienstInfo.Typ.
        /// </summary>
        public const int TYP_PZN = 2;
        public const int TYP_XML_UNTERN = 3;
        public const int TYP_XML_COUP = 4;
        public const int TYP_XML_AKTION = 5;

        /// <summary>
        /// PVMgmt records and queries runs in DatendienstInfo by these two Typ values; InsertPV
        /// treats a run as full only when Typ equals TYP_PV_VOLL.
        /// </summary>
        public const int TYP_PV_INKRE = 6;
        public const int TYP_PV_VOLL = 7;  // Vollabrechnungslauf im Externen Datenprogramm

        /// <summary>
        /// Pattern for ToDateTime: two-digit day and month, four-digit year, dot-separated, no time
        /// part. Import parses the Datum attribute with a longer pattern that includes the time.
        /// </summary>
        public const string DATEFORMAT_ONLYDATE = "dd.MM.yyyy";






        /// <summary>
        /// Outcome of Export. On a failed check, ExceptionOccured is true, Exception and Result
        /// both hold the text Fehlerbericht, and Fehler lists the check messages. Otherwise Fehler
        /// stays null, and either Result carries the summary text or Exception holds the
        /// verification error.
        /// </summary>
        public class DatendienstResult
        {
            public string Exception { get; set; }
            public bool ExceptionOccured { get; set; }
            public string Result { get; set; }
            public List<string> Fehler { get; set; }
        }

        /// <summary>
        /// Returns an error report without writing anything if any check fails; otherwise it
        /// overwrites FilePath with the zip and verifies it. The sqlConn/st pair is used only for
        /// the checks. The context en supplies the entities read through the Get...Liste helpers,
        /// which lock on it.
        /// </summary>
        public static DatendienstResult Export(AIT2COUPEntities en,  SqlConnection sqlConn, SqlTransaction st, string FilePath)
        {
            // KOPIE!
            List<DDCoupon> lstCoupExpDatendienst = GetCouponListe(en);
            // Coupons ohne DD-ID rauswerfen
            lstCoupExpDatendienst.RemoveAll(n => n.DatendienstGuid == null);

            // Produkte und Codes ohne DD-ID rauswerfen
            foreach (DDCoupon dcoup in lstCoupExpDatendienst)
            {
                // Only the DD copies' child lists are trimmed, so products and codes without a DD
                // id are simply left out of this coupon's XML while the entities stay untouched.
                dcoup.CouponInhalt_Liste.RemoveAll(n => n.DatendienstGuid == null);
                dcoup.Couponcode_Liste.RemoveAll(n => n.DatendienstGuid == null);
            }

            // Coupons whose BisAbrechnung is now or earlier are dropped when their status is Neu,
            // Online, Geaendert or Deaktiviert; Abgelaufen coupons are dropped regardless of date.
            // Example: an Online coupon whose BisAbrechnung has just passed is removed, while the
            // same coupon ending tomorrow stays in. Statuses not named here are never removed by
            // date.
            lstCoupExpDatendienst.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Neu);
            lstCoupExpDatendienst.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Online);
            lstCoupExpDatendienst.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Geaendert);
            lstCoupExpDatendienst.RemoveAll(n => n.ExportStatus == (int)ExportStatus.Abgelaufen);
            lstCoupExpDatendienst.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Deaktiviert);

            // KOPIE!
            List<DDAktion> lstAkt = GetAktionsListe(en);
            // Aktionen ohne DD-ID rauswerfen
            lstAkt.RemoveAll(n => n.DatendienstGuid == null);

            // Same status and date filter as for coupons, applied to actions.
            lstAkt.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Neu);
            lstAkt.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Online);
            lstAkt.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Geaendert);
            lstAkt.RemoveAll(n => n.ExportStatus == (int)ExportStatus.Abgelaufen);
            lstAkt.RemoveAll(n => n.BisAbrechnung <= DateTime.Now && n.ExportStatus == (int)ExportStatus.Deaktiviert);

            // KOPIE!
            List<DDUnternehmen> lstUnternehmen = GetUnternehmenListe(en, true);
            // Unternehmen ohne DD-ID rauswerfen
            lstUnternehmen.RemoveAll(n => n.DatendienstGuid == null);

            // APs ohne DD-ID rauswerfen
            foreach (DDUnternehmen dun in lstUnternehmen)
            {
                // Contact persons without a DD id are removed from the copy only.
                dun.UnternehmenAP_Liste.RemoveAll(n => n.DatendienstGuid == null);
            }

            // PV-Unternehmen dürfen nicht exportiert werden, wenn bereits eine Berechnung stattgefunden hat.
            lstUnternehmen.RemoveAll(n => n.ExportStatus == (int)ExportStatus.Deaktiviert);

            // Collects the messages from every check call, so the user sees all problems at once
            // instead of only the first one.
            List<string> lstFehler = new List<string>();

            // Checks durchführen
            foreach (DDCoupon dCoup in lstCoupExpDatendienst)
            {
                // Checks run per coupon inside the caller's transaction, and the numeric arguments
                // are passed through unchanged to SPAccess. Companies are not checked.
                lstFehler.AddRange(SPAccess.DoExportChecks(sqlConn, st, dCoup.EF_Id,
                    20, 25, 10, 5, 15, 0));
            }

            foreach (DDAktion dAkt in lstAkt)
            {
                
                // Action checks use the same argument list as the coupon checks.
                lstFehler.AddRange(SPAccess.DoExportChecksAktion(sqlConn, st, dAkt.EF_Id,
                    20, 25, 10, 5, 15, 0));
            }

            // Any message aborts the export before the XML is built, so no file is created or
            // overwritten.
            if (lstFehler.Count > 0)
            {
                return new DatendienstResult()
                {
                    Exception = "Fehlerbericht",
                    Result = "Fehlerbericht",
                    ExceptionOccured = true,
                    Fehler = lstFehler
                };

            }



            // The root element Stammdaten carries Datum, Dateiversion and, after hashing, Hash;
            // Import reads exactly these three attributes and fails on any that is missing.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "utf-8";
            XmlElement xe = xmlDoc.CreateElement("Stammdaten");
            // At this point the document has no root yet, so DocumentElement is null and the
            // declaration is simply appended; appending the root afterwards keeps the declaration
            // first.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);

            // Datum und Dateiversion
            string sDateiDatum = DateTime.Now.ToDateTimeString();
            // Import parses this value with the pattern dd.MM.yyyy HH:mm:ss in de-DE, so
            // ToDateTimeString has to produce that form or verification fails. The same string is
            // also the salt of the hash.
            xe.SetAttribute("Datum", sDateiDatum);
            // Import accepts only 1.0, 1.01 and 1.02, and also requires
            // Fixwerte.GetDatendienstversion to know the value, so a new version has to be added
            // on both sides.
            xe.SetAttribute("Dateiversion", "1.02");
            xmlDoc.AppendChild(xe);

            // Coupons hinzufügen
            foreach (DDCoupon dCoup in lstCoupExpDatendienst)
            {
                // Coupons are appended first, then companies, then actions. Import finds each kind
                // by tag name anywhere in the document, so it does not rely on this order.
                xmlDoc.DocumentElement.AppendChild(dCoup.ToXML(xmlDoc, 102));
            }

            // Lieferanten hinzufügen
            foreach (DDUnternehmen dLief in lstUnternehmen)
            {
                xmlDoc.DocumentElement.AppendChild(dLief.ToXML(xmlDoc));
            }

            // Aktionen hinzufügen
            foreach (DDAktion dAkt in lstAkt)
            {
                xmlDoc.DocumentElement.AppendChild(dAkt.ToXML(xmlDoc, 102));
            }

            // Hash erstellen: XML-Dokument kann selbst nicht verwendet werden, da Hash-Verifizierung auf Zielrechner scheitert:
            // Anscheinend gibt es zwei Möglichkeiten des Zeilenumbruchs (CR+LF vs. CR), die sich von Rechner zu Rechner unterscheiden
            string sHash = PermissionManager.GeneratePasswordHash(GetXmlText(xmlDoc), sDateiDatum);
            // Hash hinzufügen
            xe.SetAttribute("Hash", sHash);

            // By now Hash is set. It was computed over the text before the attribute existed,
            // which is why Import removes the attribute before recomputing. The document is saved
            // to memory first and rewound, so the zip entry is read from its start.
            using (MemoryStream ms = new MemoryStream())
            {
                xmlDoc.Save(ms);

                // Zurückspulen
                ms.Seek(0, SeekOrigin.Begin);


                // FileMode.Create replaces any existing file at FilePath. The zip holds a single
                // entry named DATENDIENST_XML in the root folder, which is where Import looks for
                // it.
                using (FileStream fs = new FileStream(FilePath, FileMode.Create))
                {
                    ZipManager zipMgmt = new ZipManager(fs);
                    zipMgmt.AddFileFromStream(DATENDIENST_XML, "", ms);
                    // The archive is closed while the FileStream is still open, before the using
                    // block disposes the stream.
                    zipMgmt.Close();
                }
            }

            DatendienstResult dr = new DatendienstResult();
            try
            {
                // Reads the just-written file back through the full Import path, hash check
                // included, as verification. If Import reports a failure instead of throwing, its
                // lists stay null, so the Count access below throws and the catch records the
                // error.
                DatendienstImportResult rdr = Import(FilePath);

                // With 3 actions, 10 coupons and 2 companies this reads "3 Aktionen, 10 Coupons
                // und 2 Unternehmen erfolgreich exportiert..." The counts come from the re-read
                // file, not from the lists built above.
                dr.Result = rdr.lstAktionen.Count.ToString() + " Aktionen, " +
                     rdr.lstCoupons.Count.ToString() + " Coupons und " +
                     rdr.lstLieferanten.Count.ToString() + " Unternehmen erfolgreich exportiert. Datei verifiziert!\r\n" +
                     "Datendienst-Dateiversion: 1.02" + "\r\n" +
                     "Dateidatum: " + sDateiDatum;
                // Logged only after the file has been verified.
                Utils.LogWithNewEntities("Datendienst exportiert: " + FilePath, 15005, -1, -1);
            }
            catch (Exception ex)
            {
                // On failure the written file stays on disk; the caller only sees the exception
                // text.
                dr.ExceptionOccured = true;
                dr.Exception = ex.ToString();
            }
            return dr;
        }


        /// <summary>
        /// Converts every Aktion in the context into a detached DDAktion under a lock on the shared
        /// context. Unlike GetCouponListe, no Refresh is issued first.
        /// </summary>
        public static List<DDAktion> GetAktionsListe(AIT2COUPEntities en)
        {
            List<DDAktion> lst = new List<DDAktion>();
            lock (en)
            {
                List<Aktion> lowlst = new List<Aktion>();
                lowlst.AddRange(en.Aktion.ToList());
                foreach (Aktion c in lowlst.ToList())
                {
                    DDAktion a = new DDAktion();
                    a.FromEntity(c);
                    lst.Add(a);
                }
            }
            return lst;
        }

        /// <summary>
        /// Refreshes coupons, products, codes and actions from the store before copying. StoreWins
        /// overwrites the values cached in the context, so a long-lived context like the one Export
        /// receives still yields current database values.
        /// </summary>
        public static List<DDCoupon> GetCouponListe(AIT2COUPEntities en)
        {
            List<DDCoupon> lst = new List<DDCoupon>();
            lock (en)
            {
                List<Coupon> lowlst = new List<Coupon>();
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.Coupon);
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.CouponInhalt);
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.CouponCode);
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.Aktion);
                lowlst.AddRange(en.Coupon.ToList());
                foreach (Coupon c in lowlst.ToList())
                {
                    // Each coupon's own child collections are refreshed again before FromEntity
                    // reads them into the copy.
                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, c.CouponInhalt);
                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, c.CouponCode);
                    DDCoupon d = new DDCoupon();
                    d.FromEntity(c);
                    lst.Add(d);
                }
            }
            return lst;
        }

        /// <summary>
        /// With bIncludeDeaktivierte true, all companies are returned; with false, those with
        /// istDeaktiviert set are dropped. This flag is separate from ExportStatus, which Export
        /// filters on afterwards.
        /// </summary>
        public static List<DDUnternehmen> GetUnternehmenListe(AIT2COUPEntities en, bool bIncludeDeaktivierte)
        {
            List<DDUnternehmen> lst = new List<DDUnternehmen>();
            List<Unternehmen> lowlst = new List<Unternehmen>();
            lock (en)
            {
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.Unternehmen);
                lowlst.AddRange(en.Unternehmen.ToList());
                foreach (Unternehmen lief in lowlst)
                {
                    if (lief.istDeaktiviert == false || bIncludeDeaktivierte)
                    {
                        DDUnternehmen l = new DDUnternehmen();
                        l.FromEntity(lief);
                        lst.Add(l);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Produces the text that is hashed on both export and import. XmlDocument drops
        /// insignificant whitespace on Load by default, and this writer adds none, so both sides
        /// produce the same text for the same nodes however the file's line breaks were stored.
        /// </summary>
        static string GetXmlText(XmlDocument xmlDoc)
        {
            string ret = "";
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlDoc.WriteTo(xw);
                    // Flush moves the writer's buffered output into the StringWriter before its
                    // text is read.
                    xw.Flush();
                    ret = sw.GetStringBuilder().ToString();
                }
            }
            return ret;
        }

        
        /// <summary>
        /// Shared de-DE culture for the exact date parsing in ToDateTime and Import.
        /// </summary>
        static System.Globalization.CultureInfo deDE = new System.Globalization.CultureInfo("de-DE");
        


        /// <summary>
        /// Inverse of ToBool: true becomes Ja, false becomes Nein.
        /// </summary>
        public static string ToJaNein(this bool bIn)
        {
            if (bIn)
                return "Ja";
            else
                return "Nein";
        }

        /// <summary>
        /// Only the exact, case-sensitive text Ja yields true; Nein, ja, an empty string or null
        /// all yield false.
        /// </summary>
        public static bool ToBool(this string sIn)
        {
            if (sIn == "Ja")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the current thread culture and throws on null, empty or non-numeric text, and on
        /// values outside the Int32 range.
        /// </summary>
        public static Int32 ToInt32(this string sIn)
        {
            return Int32.Parse(sIn);
        }
        
        /// <summary>
        /// Parsed with the current thread culture, not deDE, so whether a comma or a dot is the
        /// decimal separator depends on the thread's culture.
        /// </summary>
        public static decimal ToDecimal(this string sIn)
        {
            return decimal.Parse(sIn);
        }

        /// <summary>
        /// Throws FormatException unless the text matches DATEFORMAT_ONLYDATE exactly, so a
        /// trailing time part or a single-digit day is rejected.
        /// </summary>
        public static DateTime ToDateTime(this string sIn)
        {
            return DateTime.ParseExact(sIn, DATEFORMAT_ONLYDATE, deDE);
        }



        /// <summary>
        /// Name of the single XML entry inside the zip; Export writes it and Import searches for
        /// it. It is a mutable static field, so changing it at runtime affects both.
        /// </summary>
        public static string DATENDIENST_XML = "SM.xml";

        /// <summary>
        /// Outcome of Import. The three lists are set only on full success. FileTypeOk becomes true
        /// once the XML entry has been found. DateiDatum holds the raw Datum text and
        /// DateiDatum_Date its parsed value.
        /// </summary>
        public class DatendienstImportResult
        {
            public List<DDAktion> lstAktionen { get; set; }
            public List<DDCoupon> lstCoupons { get; set; }
            public List<DDUnternehmen> lstLieferanten { get; set; }
            public string Exception { get; set; }
            public bool ExceptionOccured { get; set; }
            public bool FileTypeOk { get; set; }
            public string Result { get; set; }
            public string DateiDatum { get; set; }
            public string DateiVersion { get; set; }
            public DateTime DateiDatum_Date { get; set; }
        }


        /// <summary>
        /// Exceptions from opening, unzipping or parsing are caught and turned into an error result
        /// that carries the path and the exception text, so callers check the result rather than
        /// catch.
        /// </summary>
        public static DatendienstImportResult Import(string FilePath)
        {
            // Importiert Datendienst-Datei mit Stammdaten, bei Erfolg
            // werden LINQ-Enums zurück gegeben, die noch mit den lokalen
            // Daten verglichen werden müssen.
            //
            // bei Mißerfolg wird der Importer aufgefordert,
            // bei der Exportsausgangsstelle nachzufragen.
            //
            // Im Fall einer Exception ist die Datei bereits beim Export beschädigt worden.
            // Einspielen sinnlos, da es zu undefinierten Zuständen führen könnte.


            DatendienstImportResult rdr = new DatendienstImportResult();

            List<DDAktion> lstAktionen = new List<DDAktion>();
            List<DDCoupon> lstCoupons = new List<DDCoupon>();
            List<DDUnternehmen> lstUnternehmen = new List<DDUnternehmen>();

            try
            {
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    ZipInManager zipMgmt = new ZipInManager(fs);
                    // Looks only in the zip's root folder. A file without an entry named
                    // DATENDIENST_XML there is reported as damaged, and FileTypeOk stays false.
                    ZipFileInfo zfi = zipMgmt.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == DATENDIENST_XML);
                    if (zfi == null)
                    {
                        rdr.ExceptionOccured = true;
                        rdr.Exception = "Die Datei ist beschädigt!";
                        rdr.Result = "Fehler";
                        return rdr;
                    }

                    rdr.FileTypeOk = true;



                    using (MemoryStream xmlstream = new MemoryStream(zfi.Content))
                    {
                        xmlstream.Seek(0, SeekOrigin.Begin);
                        XmlDocument doc = new XmlDocument();
                        doc.Load(xmlstream);
                        XmlElement el = doc.DocumentElement;
                        // A missing Hash, Datum or Dateiversion attribute makes Attributes[...]
                        // return null, so .Value throws and the outer catch reports the file as
                        // invalid.
                        string sHash = el.Attributes["Hash"].Value;
                        // The Hash attribute is removed before hashing, so the text matches what
                        // Export hashed before adding it.
                        el.RemoveAttribute("Hash");
                        string sTime = el.Attributes["Datum"].Value;
                        rdr.DateiDatum = sTime;
                        // Parsing throws on any other Datum format, which also ends in the outer
                        // catch.
                        rdr.DateiDatum_Date = DateTime.ParseExact(sTime, "dd.MM.yyyy HH:mm:ss", deDE);

                        string sDateiVersion = el.Attributes["Dateiversion"].Value;
                        rdr.DateiVersion = sDateiVersion;

                        // GetDatendienstversion maps the version text to the integer handed to
                        // FromXML. A result of -1 ends the import at once with a fresh result
                        // object that has no Result text, has FileTypeOk false and has no file
                        // path in its message.
                        int dDateiVersion = AIT2CouponingData.Fixwerte.GetDatendienstversion(sDateiVersion);
                        if (dDateiVersion == -1)
                        {
                            return new DatendienstImportResult()
                            {
                                ExceptionOccured = true,
                                Exception = "Unbekannte Dateiversion!"
                            };

                        }

                        // Beyond the mapping, only these three version strings are accepted; any
                        // other version that maps to a number is rejected below with a message
                        // naming 1.02.
                        if ((sDateiVersion == "1.0") || (sDateiVersion == "1.01") || (sDateiVersion == "1.02"))
                        {
                            // Recomputes the hash with the Datum text as salt. A change to the
                            // content or to Datum after export gives a different hash, and the
                            // file is reported as damaged.
                            if (PermissionManager.GeneratePasswordHash(GetXmlText(doc), sTime) == sHash)
                            {
                                // Coupons einlesen
                                foreach (XmlNode xnCoup in doc.GetElementsByTagName("Coupon"))
                                {
                                    DDCoupon fCoup = new DDCoupon();
                                    // Coupons and actions receive the numeric version from
                                    // GetDatendienstversion; the companies' FromXML takes none.
                                    fCoup.FromXML(xnCoup, dDateiVersion);
                                    lstCoupons.Add(fCoup);
                                }

                                // Aktionen einlesen
                                foreach (XmlNode xnAkt in doc.GetElementsByTagName("Aktion"))
                                {
                                    DDAktion dAktion = new DDAktion();
                                    dAktion.FromXML(xnAkt, dDateiVersion);
                                    lstAktionen.Add(dAktion);
                                }

                                // Unternehmen einlesen
                                foreach (XmlNode xnUnt in doc.GetElementsByTagName("Unternehmen"))
                                {
                                    DDUnternehmen fLief = new DDUnternehmen();
                                    fLief.FromXML(xnUnt);
                                    lstUnternehmen.Add(fLief);
                                }


                                // Only this branch fills the lists, so callers have to check
                                // ExceptionOccured before using them.
                                rdr.Result = "OK";
                                rdr.lstCoupons = lstCoupons;
                                rdr.lstAktionen = lstAktionen;
                                rdr.lstLieferanten = lstUnternehmen;
                            }
                            else
                            {
                                rdr.ExceptionOccured = true;
                                rdr.Exception = "Die Datei ist beschädigt!" + "\r\n" +
                                    FilePath + "\r\n";
                                rdr.Result = "Fehler";
                            }

                        }
                        else
                        {
                            rdr.ExceptionOccured = true;
                            rdr.Exception = "Unbekannte Dateiversion " + sDateiVersion + ", erwartet: 1.02" +
                                "\r\n" + FilePath + "\r\n";
                            rdr.Result = "Fehler";
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                rdr.ExceptionOccured = true;
                rdr.Exception = "Die Datei ist ungültig!" + "\r\n" +
                                    FilePath + "\r\n" + ex.ToString();
                rdr.Result = "Fehler";
                return rdr;
            }

            return rdr;
        }


        public static string BuildPZNHash(List<DPZNEAN> lstPZNEAN)
        {
            // Sortierung
            lstPZNEAN = lstPZNEAN.OrderBy(n => n.PZN).ThenBy(n => n.EAN).ToList();
            StringBuilder sb = new StringBuilder();
            foreach (DPZNEAN pze in lstPZNEAN)
            {
                // AppendLine uses Environment.NewLine, so the hashed text contains the platform's
                // line break.
                sb.AppendLine(pze.PZN + "--" + pze.EAN);
            }

            return PermissionManager.GeneratePasswordHash(sb.ToString(), "noSalt");
        }



        /// <summary>
        /// Returns OK, or a German message naming the first faulty line. The file is validated
        /// completely before ClearAndInsertPZNEAN runs, so a faulty file leaves the stored list
        /// untouched.
        /// </summary>
        public static string ImportPZN_Strichcode(string FilePath)
        {
            // Datendienst kann diese Funktion nicht benutzen, da sonst Rückmeldung 
            // an User unmöglich ist.

            try
            {
                List<DPZNEAN> lstPZNEAN = new List<DPZNEAN>();
                // CSV-Datei wird mit Semikolon getrennt und hat folgende Spalten
                // PZN;EAN
                // Kopfzeile
                // Kopfzeile wird ignoriert, Integrität der Datei wird geprüft,
                // und aufgeflogen und Benutzer zwingt, Datei zu berichtigen.
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    // Skips the header. On an empty file ReadLine returns null, and the loop below
                    // does not run.
                    sr.ReadLine();
                    // Starts at 1 for the header and is incremented before each read, so the first
                    // data line is reported as Zeile 2.
                    int iLineNoChecker = 1;
                    while (!sr.EndOfStream)
                    {
                        iLineNoChecker++;
                        string sLine = sr.ReadLine();
                        // A line without a semicolon, an empty line included, stops the import.
                        if (sLine.Contains(";"))
                        {
                            // RemoveEmptyEntries drops empty fields. "123;;4000000000000" still
                            // yields two parts, and a trailing semicolon is ignored, while
                            // "123;456;789" yields three parts and is rejected.
                            string[] sLineSplit = sLine.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (sLineSplit.Length == 2)
                            {

                                // PZN max. 7 Stellen
                                if (sLineSplit[0].Length > 7)
                                {

                                    return "Zeile " + iLineNoChecker.ToString() + ": PZN zu lange!";
                                }

                                if (sLineSplit[0].Length == 0)
                                {
                                    return "Zeile " + iLineNoChecker.ToString() + ": PZN zu kurz!";
                                }

                                // The EAN must be exactly 13 characters. Digits are not checked,
                                // so spaces count toward the length; the PZN limit above likewise
                                // counts characters only.
                                if (sLineSplit[1].Length != 13)
                                {
                                    return "Zeile " + iLineNoChecker.ToString() + ": EAN-Länge <> 13!";
                                }

                                lstPZNEAN.Add(new DPZNEAN(sLineSplit[0], sLineSplit[1]));
                            }
                            else
                            {
                                return "Zeile " + iLineNoChecker.ToString() + ": Unerwartete Spaltenanzahl";
                            }
                        }
                        else
                        {
                            return "Zeile " + iLineNoChecker.ToString() + ": Kein Trennzeichen";
                        }
                    }

                }


                
                // Reached only after every line has passed, so the database is replaced in one go.
                // An empty data section clears the table and inserts nothing.
                ClearAndInsertPZNEAN(lstPZNEAN);

            }
            catch (Exception ex)
            {
                // Covers read errors and database errors from ClearAndInsertPZNEAN alike.
                return "Fehler beim Lesen der PZN-Strichcode-Liste!" + "\r\n\r\n" + ex.ToString();
            }

            return "OK";
        }

        /// <summary>
        /// Replaces the whole PZN/EAN table in one transaction: clear, then insert in list order,
        /// then commit. If an insert throws, the transaction is disposed without a commit and
        /// rolled back, which keeps the previous rows, and the exception propagates to the caller.
        /// </summary>
        public static void ClearAndInsertPZNEAN(List<DPZNEAN> lstRes)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlTransaction sqlTrans = sqlConn.BeginTransaction())
                {
                    SPAccess.ClearPZNStrichcode(sqlConn, sqlTrans);

                    for (int i = 0; i < lstRes.Count; i++)
                    {
                        SPAccess.InsertPZNStrichcode(sqlConn, sqlTrans, lstRes[i].PZN, lstRes[i].EAN);
                    }

                    sqlTrans.Commit();
                }
            }
        }









        /// <summary>
        /// Marks each imported action against a freshly loaded local list and returns the same list
        /// object from dir, modified in place. No match gives Neu. Exactly one match sets
        /// SyncPartner, and EqualsTo decides between Ident and Geandert. With several matches the
        /// item is left unchanged. Requires dir.lstAktionen to be set, which only happens after a
        /// successful Import.
        /// </summary>
        public static List<DDAktion> GetComparedAktionenList(DatendienstManager.DatendienstImportResult dir)
        {
            List<DDAktion> lstAktAll = null;

            // A fresh context, disposed right away, so the comparison sees current database values
            // independent of any long-lived context.
            using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
            {
                lstAktAll = GetAktionsListe(en);
            }

            List<DDAktion> lstToDisplay = dir.lstAktionen;

            for (int i = 0; i < lstToDisplay.Count; i++)
            {
                DDAktion ddAktVorlage = lstToDisplay[i];
                DDAktion[] dAktResult = lstAktAll.Where<DDAktion>(n => n.EqualsToById(ddAktVorlage)).ToArray();

                if (dAktResult.Length == 0)
                {
                    ddAktVorlage.SyncStatus = SyncState.Neu;
                    continue;
                }

                if (dAktResult.Length == 1)
                {
                    bool bEqual = dAktResult[0].EqualsTo(ddAktVorlage);
                    ddAktVorlage.SyncPartner = dAktResult[0];
                    if (bEqual)
                        ddAktVorlage.SyncStatus = SyncState.Ident;
                    else
                        ddAktVorlage.SyncStatus = SyncState.Geandert;
                }
            }

            return lstToDisplay;

        }

        /// <summary>
        /// Same matching as GetComparedAktionenList, extended to each coupon's products and codes.
        /// Children are matched only against the children of the one local partner coupon.
        /// </summary>
        public static List<DDCoupon> GetComparedCouponList(DatendienstManager.DatendienstImportResult dir)
        {
            List<DDCoupon> lstCoupAll = null;


            // Lokale Liste erstellen, Datendienst-Id's stehen nur im Datendienst-Properties-Bereich!;
            using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
            {
                lstCoupAll = GetCouponListe(en);
            }


            // Kontrolle

            List<DDCoupon> lstToDisplay = dir.lstCoupons;

            for (int i = 0; i < lstToDisplay.Count; i++)
            {
                DDCoupon ddCoupVorlage = lstToDisplay[i];
                DDCoupon[] dCoupResult = lstCoupAll.Where<DDCoupon>(n => n.EqualsToById(ddCoupVorlage)).ToArray();


                // A new coupon marks all of its children Neu, so they are created along with it.
                if (dCoupResult.Length == 0)
                {
                    ddCoupVorlage.SyncStatus = SyncState.Neu;

                    // Kind-Objekte ebenfalls als neu setzen, zum Anlegen. Markieren
                    foreach (DDCouponInhalt ddci in ddCoupVorlage.CouponInhalt_Liste)
                    {
                        ddci.SyncStatus = SyncState.Neu;
                    }
                    foreach (DDCouponCode ddcc in ddCoupVorlage.Couponcode_Liste)
                    {
                        ddcc.SyncStatus = SyncState.Neu;
                    }
                }
                else if (dCoupResult.Length == 1)
                {
                    bool bCouponEqual = dCoupResult[0].EqualsTo(ddCoupVorlage);
                    ddCoupVorlage.SyncPartner = dCoupResult[0];

                    if (bCouponEqual)
                        ddCoupVorlage.SyncStatus = SyncState.Ident;
                    else
                        ddCoupVorlage.SyncStatus = SyncState.Geandert;


                    // A child with several id matches keeps whatever status it already had.
                    foreach (DDCouponInhalt ddci in ddCoupVorlage.CouponInhalt_Liste)
                    {
                        DDCouponInhalt[] ddciResult = dCoupResult[0].CouponInhalt_Liste.Where(n => n.EqualsToById(ddci)).ToArray();

                        if (ddciResult.Length == 0)
                        {
                            ddci.SyncStatus = SyncState.Neu;
                        }
                        else if (ddciResult.Length == 1)
                        {
                            ddci.SyncPartner = ddciResult[0];

                            if (ddciResult[0].EqualsTo(ddci))
                                ddci.SyncStatus = SyncState.Ident;
                            else
                                ddci.SyncStatus = SyncState.Geandert;
                        }
                    }

                    foreach (DDCouponCode ddcc in ddCoupVorlage.Couponcode_Liste)
                    {
                        DDCouponCode[] ddccResult = dCoupResult[0].Couponcode_Liste.Where(n => n.EqualsToById(ddcc)).ToArray();

                        if (ddccResult.Length == 0)
                        {
                            ddcc.SyncStatus = SyncState.Neu;
                        }
                        else if (ddccResult.Length == 1)
                        {
                            ddcc.SyncPartner = ddccResult[0];

                            if (ddccResult[0].EqualsTo(ddcc))
                                ddcc.SyncStatus = SyncState.Ident;
                            else
                                ddcc.SyncStatus = SyncState.Geandert;
                        }
                    }

                    // Messages an Eltern übermitteln

                    // CouponInhalt
                    ddCoupVorlage.SyncStatusCouponInhalt =
                        (ddCoupVorlage.CouponInhalt_Liste.Any(n => n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu) ? SyncState.Geandert : SyncState.Ident);

                    // Wird das Coupon-Produkt wirklich als geändert angezeigt, wenn in der Eingabedatei mehr ist,
                    // als in der Quelle deklariert?
                    if (ddCoupVorlage.SyncStatusCouponInhalt == SyncState.Ident || ddCoupVorlage.SyncStatusCouponInhalt == SyncState.None)
                    {
                        // Comparing counts catches local children that are missing from the file,
                        // which the per-child loop cannot see. Example: 2 imported products are
                        // both Ident, but the local coupon has 3. The counts differ, so the coupon
                        // itself becomes Geandert, while SyncStatusCouponInhalt stays Ident and
                        // CreateCouponImpl skips the product loop.
                        if (ddCoupVorlage.CouponInhalt_Liste.Count != dCoupResult[0].CouponInhalt_Liste.Count)
                            ddCoupVorlage.SyncStatus = SyncState.Geandert;
                    }

                    // CouponCode
                    ddCoupVorlage.SyncStatusCouponCode =
                        (ddCoupVorlage.Couponcode_Liste.Any(n => n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu) ? SyncState.Geandert : SyncState.Ident);

                    // Wird der Coupon-Code wirklich als geändert angezeigt, wenn in der Eingabedatei mehr ist,
                    // als in der Quelle deklariert?
                    if (ddCoupVorlage.SyncStatusCouponCode == SyncState.Ident || ddCoupVorlage.SyncStatusCouponCode == SyncState.None)
                    {
                        // Same count comparison for codes; it likewise raises only the coupon's
                        // own status.
                        if (ddCoupVorlage.Couponcode_Liste.Count != dCoupResult[0].Couponcode_Liste.Count)
                            ddCoupVorlage.SyncStatus = SyncState.Geandert;
                    }
                }
            }

            return lstToDisplay;

        }

        /// <summary>
        /// Same scheme for companies and their contact persons. Local companies are loaded
        /// including deactivated ones, so those can still be matched.
        /// </summary>
        public static List<DDUnternehmen> GetComparedUnternehmenList(DatendienstManager.DatendienstImportResult dir)
        {

            // Liste aller lokalen Lieferanten
            List<DDUnternehmen> lstLiefAll = null;
            using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
            {
                lstLiefAll = GetUnternehmenListe(en, true);
            }
            List<DDUnternehmen> lstToDisplay = dir.lstLieferanten;


            for (int i = 0; i < lstToDisplay.Count; i++)
            {
                DDUnternehmen ddLiefVorlage = lstToDisplay[i];
                DDUnternehmen[] dLiefResult = lstLiefAll.Where<DDUnternehmen>(n => n.EqualsToById(ddLiefVorlage)).ToArray();


                if (dLiefResult.Length == 0)
                {
                    ddLiefVorlage.SyncStatus = SyncState.Neu;

                    // Kind-Objekte ebenfalls als neu setzen, zum Anlegen. Markieren
                    foreach (DDUnternehmenAP ddLAp in ddLiefVorlage.UnternehmenAP_Liste)
                    {
                        ddLAp.SyncStatus = SyncState.Neu;
                    }
                }
                else if (dLiefResult.Length == 1)
                {
                    var result0 = dLiefResult[0];





                    bool bLiefEqual = result0.EqualsTo(ddLiefVorlage);
                    ddLiefVorlage.SyncPartner = result0;
                    if (bLiefEqual)
                        ddLiefVorlage.SyncStatus = SyncState.Ident;
                    else
                        ddLiefVorlage.SyncStatus = SyncState.Geandert;


                    foreach (DDUnternehmenAP ddAPl in ddLiefVorlage.UnternehmenAP_Liste)
                    {
                        DDUnternehmenAP[] dAPlResult = result0.UnternehmenAP_Liste
                            .Where(n => n.EqualsToById(ddAPl)).ToArray();

                        if (dAPlResult.Length == 0)
                        {
                            ddAPl.SyncStatus = SyncState.Neu;
                        }
                        else if (dAPlResult.Length == 1)
                        {
                            ddAPl.SyncPartner = dAPlResult[0];

                            if (dAPlResult[0].EqualsTo(ddAPl))
                                ddAPl.SyncStatus = SyncState.Ident;
                            else
                                ddAPl.SyncStatus = SyncState.Geandert;
                        }
                    }

                    // Messages an Eltern übermitteln

                    // UnternehmenAP
                    ddLiefVorlage.SyncStatusUnternehmenAP =
                        (ddLiefVorlage.UnternehmenAP_Liste.Any(n => n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu) ? SyncState.Geandert : SyncState.Ident);

                    // Wird der Ansprechpartner wirklich als geändert angezeigt, wenn in der Eingabedatei mehr ist,
                    // als in der Quelle deklariert?
                    if (ddLiefVorlage.SyncStatusUnternehmenAP == SyncState.Ident || ddLiefVorlage.SyncStatusUnternehmenAP == SyncState.None)
                    {
                        // A local partner with more contact persons than the file makes the
                        // company Geandert, even when every imported contact person is Ident.
                        if (ddLiefVorlage.UnternehmenAP_Liste.Count != dLiefResult[0].UnternehmenAP_Liste.Count)
                            ddLiefVorlage.SyncStatus = SyncState.Geandert;
                    }
                }
            }

            return lstToDisplay;

        }







        /// <summary>
        /// Callbacks through which the Create...Impl methods report progress and status text and
        /// trigger logging. LogStatus gets the working context, LogStatusWithNewContext is called
        /// after a rollback, and ClearStatus follows each logging call.
        /// </summary>
        public delegate void dlgReportProgress(int p);
        public delegate void dlgReportStatus(string text);
        public delegate void dlgLogStatus(AIT2COUPEntities en);
        public delegate void dlgLogStatusWithNewContext();
        public delegate void dlgLogClearStatus();



        /// <summary>
        /// Writes marked companies, one transaction per company. AllSuccessful is set to false on
        /// any failure and never back to true. Neu creates a company. Geandert, or contact persons
        /// that are not Ident, update the local partner found by SyncPartner.EF_Id; otherwise
        /// nothing changes. With bLogOnly set, changes are only logged and rolled back. The passed
        /// list ends up emptied.
        /// </summary>
        public static void CreateUnternehmenImpl(bool bLogOnly, ref bool AllSuccessful,
            dlgReportStatus ReportStatus, dlgReportProgress ReportProgress, dlgReportProgress ReportProgressMax,
            dlgLogStatus LogStatus, dlgLogStatusWithNewContext LogStatusWithNewContext, dlgLogClearStatus ClearStatus,
            List<DDUnternehmen> lstToDoCreateUnternehmen)
        {
            // The progress range is the initial count. ReportProgress later receives the item's
            // index in the still-pending list, which restarts at 0 when a new pass begins.
            ReportProgressMax(lstToDoCreateUnternehmen.Count);


            // Items handled in a pass are collected here and removed only at the start of the next
            // pass, because the list cannot change while the foreach enumerates it. After an
            // exception the foreach breaks and the context is disposed, and the next pass opens a
            // new context for the rest; the failed item is not retried.
            List<DDUnternehmen> lstRemoveNow = new List<DDUnternehmen>();
            while (lstToDoCreateUnternehmen.Count > 0)
            {
                lstRemoveNow.ForEach(n => { lstToDoCreateUnternehmen.Remove(n); });
                lstRemoveNow.Clear();

                ReportStatus("Öffne Datenbankverbindung ...");
                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {
                    foreach (DDUnternehmen lief in lstToDoCreateUnternehmen)
                    {
                        // Added before the try, so an item counts as handled whether or not it
                        // succeeds.
                        lstRemoveNow.Add(lief);
                        try
                        {
                            ReportStatus("Beginne Transaktion ...");
                            using (DbTransaction sqlTransaction = BLL.DT.BeginTransaction(en))
                            {
                                Unternehmen l = null;
                                if (lief.SyncStatus == SyncState.Neu)
                                {
                                    ReportStatus(" Lege Unternehmen \"" + lief.Bezeichnung + "\" an ... ");
                                    l = new Unternehmen();
                                    lief.ToEntity(l, false, true);
                                    en.AddToUnternehmen(l);
                                }
                                else if (lief.SyncStatus == SyncState.Geandert || lief.SyncStatusUnternehmenAP != SyncState.Ident)
                                {
                                    if (lief.SyncStatus == SyncState.Geandert)
                                    {
                                        ReportStatus(" Aktualisiere Unternehmen \"" + lief.Bezeichnung + "\" ... ");
                                    }
                                    if (lief.SyncStatusUnternehmenAP != SyncState.Ident)
                                    {
                                        ReportStatus(" Aktualisiere Unternehmens-Ansprechpartner \"" + lief.Bezeichnung + "\" ... ");
                                    }

                                    // SyncPartner is the local copy set by
                                    // GetComparedUnternehmenList, and its EF_Id is the key of the
                                    // local row.
                                    l = en.Unternehmen.FirstOrDefault(n => n.UnternehmenNr == lief.SyncPartner.EF_Id);
                                    if (l == null)
                                    {
                                        // A missing local row skips only this company. The
                                        // transaction is rolled back, the outcome is logged
                                        // through a separate context, and the loop continues with
                                        // the next item in the same context.
                                        sqlTransaction.Rollback();
                                        ReportStatus(" Lokales Unternehmen (ID=" + lief.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + lief.Bezeichnung + "\" ... ");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        AllSuccessful = false;
                                        continue;
                                    }
                                    lief.ToEntity(l, true, true);
                                }


                                ReportStatus("Schließe Transaktion ...");
                                // LogStatus runs before saving and sees the context's pending
                                // changes. In log-only mode SaveChanges is never called and the
                                // transaction is rolled back, so the run changes nothing.
                                LogStatus(en);
                                ClearStatus();
                                if (!bLogOnly)
                                {
                                    en.SaveChanges();
                                    sqlTransaction.Commit();
                                }
                                else
                                {
                                    sqlTransaction.Rollback();
                                }
                            }
                            ReportProgress(lstToDoCreateUnternehmen.IndexOf(lief));
                        }
                        catch (Exception ex)
                        {
                            // The exception text goes to the status callback; the break ends this
                            // pass, and the remaining items continue in a new context.
                            AllSuccessful = false;
                            ReportStatus("Fehler: " + ex.ToString());
                            break;
                        }
                    }
                }
            }
        }//Ende void

        /// <summary>
        /// Same pass-and-transaction scheme as CreateUnternehmenImpl, applied to actions. Neu and
        /// Geandert are handled in separate if blocks, and Ident only looks up the local action.
        /// The empty check after removal ends the loop without opening another context.
        /// </summary>
        public static void CreateAktionenImpl(bool bLogOnly, ref bool AllSuccessful,
            dlgReportStatus ReportStatus, dlgReportProgress ReportProgress, dlgReportProgress ReportProgressMax,
            dlgLogStatus LogStatus, dlgLogStatusWithNewContext LogStatusWithNewContext, dlgLogClearStatus ClearStatus,
            List<DDAktion> lstToDoCreateAktion)
        {
            ReportProgressMax(lstToDoCreateAktion.Count);

            List<DDAktion> lstRemoveNow = new List<DDAktion>();
            while (lstToDoCreateAktion.Count > 0)
            {
                lstRemoveNow.ForEach(n => { lstToDoCreateAktion.Remove(n); });
                lstRemoveNow.Clear();
                if (lstToDoCreateAktion.Count == 0)
                    break;


                ReportStatus("Öffne Datenbankverbindung ...");
                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {

                    foreach (DDAktion aktionToCreate in lstToDoCreateAktion)
                    {
                        lstRemoveNow.Add(aktionToCreate);
                        try
                        {
                            ReportStatus("Beginne Transaktion ...");
                            using (DbTransaction sqlTransaction = BLL.DT.BeginTransaction(en))
                            {
                                Aktion l = null;
                                if (aktionToCreate.SyncStatus == SyncState.Neu)
                                {
                                    ReportStatus(" Lege Aktion \"" + aktionToCreate.Bezeichnung + "\" an ... ");
                                    l = new Aktion();
                                    // New actions are mapped with flags (false, false) and updates
                                    // with (true, true); both also receive the context.
                                    aktionToCreate.ToEntity(l, false, false, en);
                                    en.AddToAktion(l);
                                }

                                if (aktionToCreate.SyncStatus == SyncState.Geandert)
                                {
                                    ReportStatus(" Aktualisiere Aktion \"" + aktionToCreate.Bezeichnung + "\" ... ");
                                    l = en.Aktion.FirstOrDefault(n => n.AktionNr == aktionToCreate.SyncPartner.EF_Id);
                                    if (l == null)
                                    {
                                        sqlTransaction.Rollback();
                                        ReportStatus(" Lokale Aktion (ID=" + aktionToCreate.SyncPartner.EF_Id.ToString() +
                                            ") nicht gefunden \"" + aktionToCreate.Bezeichnung + "\" ... ");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        AllSuccessful = false;
                                        continue;
                                    }
                                    aktionToCreate.ToEntity(l, true, true, en);
                                }

                                if (aktionToCreate.SyncStatus == SyncState.Ident)
                                {
                                    l = en.Aktion.FirstOrDefault(n => n.AktionNr == aktionToCreate.SyncPartner.EF_Id);
                                }

                                ReportStatus("Schließe Transaktion ...");
                                LogStatus(en);
                                ClearStatus();
                                if (!bLogOnly)
                                {
                                    en.SaveChanges();
                                    sqlTransaction.Commit();
                                }
                                else
                                {
                                    sqlTransaction.Rollback();
                                }
                            }
                            ReportProgress(lstToDoCreateAktion.IndexOf(aktionToCreate));
                        }
                        catch (Exception ex)
                        {
                            AllSuccessful = false;
                            ReportStatus("Fehler: " + ex.ToString());
                            break;
                        }
                    }
                }
            }
        }//Ende void

        /// <summary>
        /// Writes marked coupons and, within the same transaction, their products and codes. The
        /// coupon entity l is resolved for Neu, Geandert and Ident so the child entities can be
        /// tied to it. A failure on a child rolls back the whole coupon, its own changes included.
        /// </summary>
        public static void CreateCouponImpl(bool bLogOnly, ref bool AllSuccessful,
            dlgReportStatus ReportStatus, dlgReportProgress ReportProgress, dlgReportProgress ReportProgressMax,
            dlgLogStatus LogStatus, dlgLogStatusWithNewContext LogStatusWithNewContext, dlgLogClearStatus ClearStatus,
            List<DDCoupon> lstToDoCreateCoupon)
        {
            ReportProgressMax(lstToDoCreateCoupon.Count);

            List<DDCoupon> lstRemoveNow = new List<DDCoupon>();
            while (lstToDoCreateCoupon.Count > 0)
            {
                lstRemoveNow.ForEach(n => { lstToDoCreateCoupon.Remove(n); });
                lstRemoveNow.Clear();
                if (lstToDoCreateCoupon.Count == 0)
                    break;


                ReportStatus("Öffne Datenbankverbindung ...");
                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {

                    foreach (DDCoupon sm in lstToDoCreateCoupon)
                    {
                        lstRemoveNow.Add(sm);
                        try
                        {
                            ReportStatus("Beginne Transaktion ...");
                            using (DbTransaction sqlTransaction = BLL.DT.BeginTransaction(en))
                            {
                                Coupon l = null;
                                if (sm.SyncStatus == SyncState.Neu)
                                {
                                    ReportStatus(" Lege Coupon \"" + sm.Bezeichnung + "\" an ... ");
                                    l = new Coupon();
                                    sm.ToEntity(l, false, false, en);
                                    en.AddToCoupon(l);
                                }

                                if (sm.SyncStatus == SyncState.Geandert)
                                {
                                    ReportStatus(" Aktualisiere Coupon \"" + sm.Bezeichnung + "\" ... ");
                                    l = en.Coupon.FirstOrDefault(n => n.CouponNr == sm.SyncPartner.EF_Id);
                                    if (l == null)
                                    {
                                        sqlTransaction.Rollback();
                                        ReportStatus(" Lokaler Coupon (ID=" + sm.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        AllSuccessful = false;
                                        continue;
                                    }
                                    sm.ToEntity(l, true, true, en);
                                }

                                if (sm.SyncStatus == SyncState.Ident)
                                {
                                    // Ident coupons are still loaded, because their products or
                                    // codes may need changes and the child ToEntity calls need the
                                    // parent.
                                    l = en.Coupon.FirstOrDefault(n => n.CouponNr == sm.SyncPartner.EF_Id);
                                }



                                bool bCouponInhaltSuccess = true;
                                // Children are visited only when the aggregate status from
                                // GetComparedCouponList is not Ident. Ident children pass through
                                // the loop without any branch applying.
                                if (sm.SyncStatusCouponInhalt != SyncState.Ident)
                                {
                                    ReportStatus(" Aktualisiere Coupon-Produkte von \"" + sm.Bezeichnung + "\" ... ");
                                    foreach (DDCouponInhalt ci in sm.CouponInhalt_Liste)
                                    {
                                        if (ci.SyncStatus == SyncState.Neu)
                                        {
                                            ReportStatus("  Lege Coupon-Produkt \"" + ci.UI_Bezeichnung + "\" an ...");
                                            CouponInhalt ciNeu = new CouponInhalt();
                                            // New products are built from a new entity and handed
                                            // the parent coupon l.
                                            ci.ToEntity(ciNeu, l, false);
                                        }
                                        else if (ci.SyncStatus == SyncState.Geandert)
                                        {
                                            ReportStatus("  Aktualisiere Coupon-Produkt \"" + ci.UI_Bezeichnung + "\" ...");
                                            CouponInhalt ciNeu = en.CouponInhalt.FirstOrDefault(n => n.CouponInhaltNr == ci.SyncPartner.EF_Id);
                                            if (ciNeu == null)
                                            {
                                                ReportStatus("  Lokales Coupon-Produkt (ID=" + ci.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                                bCouponInhaltSuccess = false;
                                                // The first missing product stops the product loop,
                                                // and the remaining products of this coupon are not
                                                // processed.
                                                break;
                                            }
                                            ci.ToEntity(ciNeu, l, true);
                                        }
                                    }


                                    if (!bCouponInhaltSuccess)
                                    {
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        sqlTransaction.Rollback();
                                        AllSuccessful = false;
                                        // This break leaves the loop over coupons, not just the
                                        // product loop. No progress is reported for this coupon,
                                        // the context is disposed, and the next pass continues
                                        // with the remaining coupons.
                                        break;
                                    }
                                    bCouponInhaltSuccess = true;
                                }






                                bool bCouponCodeSuccess = true;
                                // Codes follow exactly the same pattern as products, after them
                                // and in the same transaction.
                                if (sm.SyncStatusCouponCode != SyncState.Ident)
                                {
                                    ReportStatus(" Aktualisiere Coupon-Codes von \"" + sm.Bezeichnung + "\" ... ");
                                    foreach (DDCouponCode cc in sm.Couponcode_Liste)
                                    {
                                        if (cc.SyncStatus == SyncState.Neu)
                                        {
                                            ReportStatus("  Lege Coupon-Code \"" + cc.UI_Bezeichnung + "\" an ...");
                                            CouponCode ccNeu = new CouponCode();
                                            cc.ToEntity(ccNeu, l, false);
                                        }
                                        else if (cc.SyncStatus == SyncState.Geandert)
                                        {
                                            ReportStatus("  Aktualisiere Coupon-Code \"" + cc.UI_Bezeichnung + "\" ...");
                                            CouponCode ccNeu = en.CouponCode.FirstOrDefault(n => n.CouponCodeNr == cc.SyncPartner.EF_Id);
                                            if (ccNeu == null)
                                            {
                                                ReportStatus("  Lokaler Coupon-Code (ID=" + cc.SyncPartner.EF_Id.ToString() + ") nicht gefunden \"" + sm.Bezeichnung + "\" ... ");
                                                bCouponCodeSuccess = false;
                                                break;
                                            }
                                            cc.ToEntity(ccNeu, l, true);
                                        }
                                    }

                                    if (!bCouponCodeSuccess)
                                    {
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        sqlTransaction.Rollback();
                                        AllSuccessful = false;
                                        // Same effect as a product failure: the coupon is rolled
                                        // back and the pass ends.
                                        break;
                                    }
                                    bCouponCodeSuccess = true;
                                }






                                ReportStatus("Schließe Transaktion ...");
                                LogStatus(en);
                                ClearStatus();
                                if (!bLogOnly)
                                {
                                    en.SaveChanges();

                                    sqlTransaction.Commit();
                                }
                                else
                                {
                                    sqlTransaction.Rollback();
                                }
                            }
                            ReportProgress(lstToDoCreateCoupon.IndexOf(sm));
                        }
                        catch (Exception ex)
                        {
                            AllSuccessful = false;
                            ReportStatus("Fehler: " + ex.ToString());
                            break;
                        }
                    }
                }
            }
        }//Ende void










        /// <summary>
        /// Bookkeeping for PV data runs in DatendienstInfo. InsertPV processes a file and records
        /// the run, and the Is...Eingespielt methods query those records.
        /// </summary>
        public static class PVMgmt
        {






            /// <summary>
            /// Looks at the newest full-run record by Datum and returns true only if that one
            /// succeeded, so an older successful full run does not count once a newer one has
            /// failed. No record at all gives false.
            /// </summary>
            public static bool IsFullEingespielt()
            {
                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {
                    DatendienstInfo ddi = null;
                    ddi = en.DatendienstInfo.Where(n => n.Typ == TYP_PV_VOLL).OrderByDescending(n => n.Datum).FirstOrDefault();

                    if (ddi != null && ddi.Success)
                    {
                        return true;
                    }
                }

                return false;
            }



            /// <summary>
            /// Takes the newest successful record of either run type and compares its Datum with
            /// monat. Example: if that record's Datum is the first of month M and monat is the
            /// first of an earlier month, the result is true; for monat in month M+1 it is false.
            /// </summary>
            public static bool IsInkrEingespielt(DateTime monat)
            {
                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {
                    DatendienstInfo ddi = null;
                    ddi = en.DatendienstInfo.Where(n => (n.Typ == TYP_PV_VOLL || n.Typ == TYP_PV_INKRE) && n.Success).OrderByDescending(n => n.Datum).FirstOrDefault();

                    if (ddi != null && ddi.Datum >= monat)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Processes the file in one SQL transaction and commits. It then writes a
            /// DatendienstInfo record in a separate context with Datum set to datumMonat, Success
            /// true, Quelle QUELLE_SVC and Dateiversion 0. If StarteDatendienst throws, the
            /// transaction is disposed uncommitted and no record is written. If only writing the
            /// record fails, the data is already committed.
            /// </summary>
            public static void InsertPV(string filename, dlgSchreibeLog SchreibeLog, WebDAL.PV.Datendienst.dlgReportStatus reportStatus, int Typ, DateTime datumMonat)
            {
                using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
                {
                    sqlConn.Open();

                    using (SqlTransaction sqlTrans = sqlConn.BeginTransaction())
                    {
                        WebDAL.PV.Datendienst ddNeu = new WebDAL.PV.Datendienst()
                        {
                            _ReportStatusDlg = reportStatus
                        };
                        // Verarbeitung
                        ddNeu.StarteDatendienst(sqlConn, sqlTrans, filename, (Typ == TYP_PV_VOLL), datumMonat);


                        // Einspielprotokoll
                        sqlTrans.Commit();
                    }
                }

                using (AIT2COUPEntities en = BLL.DT.GetNewEntities())
                {
                    DatendienstInfo ddi = new DatendienstInfo();
                    ddi.Dateiversion = "0";
                    // Datum holds the processed month, not the run time, and IsInkrEingespielt
                    // compares against it; Einspieldatum keeps the run time.
                    ddi.Datum = datumMonat;
                    ddi.Einspieldatum = DateTime.Now;
                    ddi.Quelle = DatendienstManager.QUELLE_SVC;
                    ddi.Typ = Typ;
                    ddi.Success = true;

                    en.AddToDatendienstInfo(ddi);
                    en.SaveChanges();
                }
            }
        }









    }



}
