/*
 * Runs the service's recurring jobs as static methods, each returning a
 * ServiceMain.ServiceActionResult. Program packages (store type 'X'), data-service packages ('S')
 * and PV packages ('P' full, 'O' incremental) are found over HTTP and skipped when their HEAD
 * headers (Content-Length, Last-Modified) match the last DUpdateInfo or DDownloadInfo record.
 * Otherwise they are downloaded and kept in two SQL stores: the bytes in the file store reached
 * through the UPD connection string, the metadata through NORM. Later jobs take a stored package,
 * write it under an upd folder and run the main executable or msiexec. A backup job writes SQL
 * backups, prunes old generations by file-name timestamp and copies each backup to a secondary
 * path. Shared static state is the update-in-progress flag and a daily backup error counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using SelsaVio.DAL;
using System.Security.Principal;

namespace SelsaVio
{
  /// <summary>
  /// Static class, so its fields are shared by every job that calls into it in this process.
  /// </summary>
  public static class Aufgaben
  {
    /// <summary>
    /// Stops DoCheckForUpdate_InLocalDB from being entered twice. It is set at entry and cleared on
    /// every early return and in the catch. It stays true once msiexec has been started, so later
    /// calls get the silent "Update bereits gestartet" result. volatile makes every thread read the
    /// latest written value.
    /// </summary>
    private static volatile bool _bUpdateStarted = false;

    /// <summary>
    /// Separator between entries in the server's listing responses. ParseLatest and Get2Load both
    /// split on it and drop empty entries.
    /// </summary>
    private const string TRENNZEICHEN = "<br/>\r\n";
    /// <summary>
    /// Number of failed backup runs per calendar day after which unforced DoCheckForBackup calls
    /// return at once.
    /// </summary>
    private const int MAX_ERRORCOUNT = 3;

    /// <summary>
    /// Incremented once per DoCheckForBackup run in which any database backup threw. Reset when
    /// ErrorCounter_Date no longer equals today.
    /// </summary>
    private static int ErrorCounter = 0;
    private static DateTime ErrorCounter_Date = DateTime.Now.Date;

    /// <summary>
    /// Fixed-width, 14-digit timestamp used in backup file names. DSQLBackupFile.Parse reads it
    /// back with the same pattern when backup generations are pruned.
    /// </summary>
    private static String DT_FORMATSTRING = "yyyyMMddHHmmss";

    /// <summary>
    /// Joins database name and timestamp in backup file names, as name + "_at_" + stamp + ".bak".
    /// The same value forms the "*_at_*.bak" pattern for listing remote backups and is passed to
    /// DSQLBackupFile.Parse.
    /// </summary>
    public const String SEPERATOR = "_at_";

    public const Int32 STATE_CREATE_SOURCE = 1;
    public const Int32 STATE_COPY_TARGET = 2;
    public const Int32 STATE_CONNECT_TARGET = 3;
    public const Int32 STATE_DELETE_SOURCE = 4;
    public const Int32 STATE_DELETE_TARGET = 5;

    /// <summary>
    /// Fetches at most one pending data-service ZIP per call. It reads the newest package name from
    /// a short listing and compares it with the stored records. The full listing then picks the
    /// package that follows the last one downloaded. That package is downloaded, checked for an XML
    /// entry and handed to VerarbeiteDatendienstUpdateZIP, with DDownloadInfo records written
    /// before and after. bForce only lifts the machine restriction. Every exception inside the try
    /// ends in a logged warning and a completed, failed result.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckNewDatendienstVersionHTTPs(Boolean bForce)
    {
      var webrequest = WebRequest.Create(Fixwerte.GetDownloadURLXMLLatest());
      webrequest.Timeout = 20000;
      webrequest.Method = "GET";
      DateTime dtLastChangedDate;
      String strLastModifiedDate = null;
      String strContentLength = null;
      String latest = null;
      try
      {
        // Unless forced, only the SQL host itself or one of the listed machine names may download.
        // The host comparison ignores case, and the listed-name checks do not call
        // CleanupOldUpdateVersion or touch the network first.
        if (!bForce && Environment.MachineName != "DEVPC2" && Environment.MachineName.ToUpper() != "DevPc-Win8-1".ToUpper() && string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Client darf keinen Datendienst herunterladen"
          };
        }
        // Cleanup runs before the download so stale store entries are gone before a new one is
        // added. It swallows its own errors, so the check continues even when cleanup fails.
        CleanupOldUpdateVersion();
        var response = webrequest.GetResponse();
        // The GET body is expected to hold exactly two entries, the second being the newest
        // package name. Any other shape makes ParseLatest return null, which the next check
        // catches.
        latest = ParseLatest(WebResponseToString(response));
        strContentLength = response.Headers.Get("Content-Length");
        strLastModifiedDate = response.Headers.Get("Last-Modified");
        response.Close();
        // This is the only early exit of this method with MarkAsCompleted false. An empty or
        // malformed listing is reported as not done, unlike the skip results below.
        if (String.IsNullOrWhiteSpace(latest))
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Fehler - kein Datend"
          };
        }

        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();
          // di is the last stored 'S' update record, di2 the last 'S' download record. The two
          // skip rules below use them differently. The first matches by name only when nothing was
          // downloaded yet. The second matches whenever the last download already has the newest
          // name.
          DUpdateInfo di = DUpdateInfo.GetLastUpdateInfoFromStore('S', cn, null, false);
          DB.DDownloadInfo di2 = DB.GetLastDownloadInfo('S');
          if (di != null && di2 == null && di.FileName == latest)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein neuerer Datendienst verfügbar {DU1, " + latest + "}"
            };
          }
          else if (di2 != null && di2.FileName == latest)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein neuerer Datendienst verfügbar {DI, " + latest + "}"
            };
          }

          // HEAD request on the newest package, used only for its size and modification time. No
          // body is transferred here.
          webrequest = WebRequest.Create(Fixwerte.GetDownloadURLXML(latest));
          webrequest.Timeout = 20000;
          webrequest.Method = "HEAD";
          response = webrequest.GetResponse();
          strContentLength = response.Headers.Get("Content-Length");
          strLastModifiedDate = response.Headers.Get("Last-Modified");
          response.Close();

          Int64 lContentLength;
          // Both headers must parse, or the run ends as completed with a parse error.
          // DateTime.TryParse reads the HTTP date in local time.
          if (!DateTime.TryParse(strLastModifiedDate, out dtLastChangedDate) ||
              !Int64.TryParse(strContentLength, out lContentLength))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Fehler beim Parsen des HTTP-Timestamps"
            };
          }
          // Skips when the stored record matches name, size and timestamp of the newest package.
          // This catches a package that is already stored while a download record for an older
          // name exists.
          if (di != null && di.FileSize == lContentLength && di.LastModifiedDate == dtLastChangedDate && di.FileName == latest)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein neuerer Datendienst verfügbar {DU2, " + strContentLength + ", " + strLastModifiedDate + "}"
            };
          }

          List<String> lst2Load = new List<string>();
          webrequest = WebRequest.Create(Fixwerte.GetDownloadURLXMLList());
          webrequest.Timeout = 20000;
          // The listing's first entry is dropped and only names with the data-service prefix are
          // kept, in listing order. Get2Load then returns those after the last downloaded package
          // (di2), or all of them when di2 is null or unknown.
          lst2Load = Get2Load(WebResponseToString(webrequest.GetResponse()), di2);
          // di2 == lastInstalled Package

          if (lst2Load.Count() == 0)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "lst2Load war leer!"
            };
            
          }
          // From here on, the package is the first pending one, which need not be the newest.
          // lContentLength and dtLastChangedDate are overwritten with its headers and are what get
          // recorded and stored below.
          webrequest = WebRequest.Create(Fixwerte.GetDownloadURLXML(lst2Load.First()));
          webrequest.Timeout = 20000;
          webrequest.Method = "HEAD";
          response = webrequest.GetResponse();
          strContentLength = response.Headers.Get("Content-Length");
          strLastModifiedDate = response.Headers.Get("Last-Modified");
          response.Close();

          if (!DateTime.TryParse(strLastModifiedDate, out dtLastChangedDate) ||
              !Int64.TryParse(strContentLength, out lContentLength))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Fehler beim Parsen des HTTP-Timestamps"
            };
          }

          if (di != null && di.FileSize == lContentLength && di.LastModifiedDate == dtLastChangedDate && di.FileName == latest)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein neuerer Datendienst verfügbar {DU2, " + strContentLength + ", " + strLastModifiedDate + "}"
            };
          }

          Byte[] baNewFile = null;
          using (WebClient webClient = new WebClient())
          {
            // The whole ZIP is held in memory. The same bytes are later written to the file store
            // unchanged.
            baNewFile = webClient.DownloadData(Fixwerte.GetDownloadURLXML(lst2Load.First()));
          }
          // ZipInManager is built with no filter. The first entry whose name ends in ".xml" is the
          // one validated in VerarbeiteDatendienstUpdateZIP.
          var zic = new ZipInManager(baNewFile, null);
          var allFiles = zic.GetFilesFromFolder("");
          var fileInfo = allFiles.FirstOrDefault(n => n.FileName.EndsWith(".xml"));
          if (fileInfo == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein XML-File in ZIP-File gefunden"
            };
          }
          // "Downloaded" is recorded before processing. If processing throws, this record still
          // names the package, so the next run's Get2Load starts after it instead of retrying it.
          DB.DDownloadInfo dl = new DB.DDownloadInfo();
          dl.CheckedTime = DateTime.Now;
          dl.FileName = lst2Load.First();
          dl.FileSize = lContentLength;
          dl.LastModifiedDate = dtLastChangedDate;
          dl.ResultText = "Downloaded";
          dl.Typ = 'S';
          DB.SetLastDownloadInfo(dl);

          // The processing result is returned as is. The "Processed" record below is written
          // whether processing succeeded or reported failure.
          ServiceMain.ServiceActionResult thisAction = VerarbeiteDatendienstUpdateZIP(dtLastChangedDate, lContentLength, baNewFile, fileInfo, lst2Load.First());

          dl = new DB.DDownloadInfo();
          dl.CheckedTime = DateTime.Now;
          dl.FileName = lst2Load.First();
          dl.FileSize = lContentLength;
          dl.LastModifiedDate = dtLastChangedDate;
          dl.ResultText = "Processed";
          dl.Typ = 'S';
          DB.SetLastDownloadInfo(dl);

          return thisAction;
        }
      }
      catch (Exception excNewUpdate)
      {
        // Only the exception message is logged. The returned status names just the exception type.
        QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_DATENDIENST, "Fehler beim Herunterladen einer neuen Datendienstversion aus dem Internet.\r\n" + excNewUpdate.Message.ToString());
        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Exception (" + excNewUpdate.GetType().ToString() + ") beim Herunterladen" };
      }
    }

    /// <summary>
    /// Turns the listing into the ordered names still to load. For example, entries [header, A, B,
    /// C] with last installed B give [C]. With last installed C the result is empty, which the
    /// caller reports as "lst2Load war leer!". Entries not starting with the data-service prefix
    /// are ignored.
    /// </summary>
    private static List<String> Get2Load(String responseString, DB.DDownloadInfo lastInstalled)
    {
      List<String> allZipPackages = 
        responseString.Split(new string[] { TRENNZEICHEN }, StringSplitOptions.RemoveEmptyEntries).Skip(1).
        Where(n => n.StartsWith(Fixwerte.DATENDIENST_ZIP_PRAEFIX)).ToList();
      
      if (lastInstalled == null) return allZipPackages;

      Boolean last = false;
      foreach (String s in allZipPackages)
      {
        if (last) last = false;
        if (s == lastInstalled.FileName) last = true;
      }
      // Name comparison is exact and case-sensitive. SkipWhile drops everything up to the last
      // installed name, and Skip(1) drops that name itself.
      if (allZipPackages.Contains(lastInstalled.FileName))
      {
        return allZipPackages.SkipWhile(n => n != lastInstalled.FileName).Skip(1).ToList();
      }
      // The last download name is no longer listed. Its download record is deleted by id and the
      // full list is returned, so loading restarts at the first listed package.
      DB.DeleteDownloadInfo(lastInstalled.DownloadInfoId);
      return allZipPackages;
    }



    /// <summary>
    /// Returns the second entry only when the response contains the separator and splits into
    /// exactly two non-empty parts. For example, "header&lt;br/&gt;\r\npkg.zip&lt;br/&gt;\r\n"
    /// splits into ["header", "pkg.zip"] and gives "pkg.zip". Three entries, or one, give null.
    /// </summary>
    private static string ParseLatest(String responseString)
    {
      if (responseString.Contains(TRENNZEICHEN))
      {
        string[] all = responseString.Split(new string[] { TRENNZEICHEN }, StringSplitOptions.RemoveEmptyEntries);
        if (all.Count() == 2)
        {
          return all[1];
        }
      }
      return null;
    }

    #region innerActions
    /// <summary>
    /// Reads the whole response body as UTF-8. Disposing the response stream also releases the
    /// response, so callers that pass a response here do not close it themselves.
    /// </summary>
    private static String WebResponseToString(WebResponse wr)
    {
      String sresult = "";
      using (Stream stream = wr.GetResponseStream())
      using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
      {
        sresult = sr.ReadToEnd();
      }
      return sresult;
    }

    /// <summary>
    /// Checks and stores one data-service package. The XML entry's root carries a Hash and a Datum
    /// attribute. The hash is recomputed over the document without Hash, salted with Datum, and
    /// must equal the stored one. The whole ZIP then goes into the UPD file store under a new GUID
    /// name, and a 'S' update record with Datum as its version goes into NORM. A missing Hash or
    /// Datum attribute throws a NullReferenceException to the caller.
    /// </summary>
    public static ServiceMain.ServiceActionResult VerarbeiteDatendienstUpdateZIP(DateTime dtLastChanged, Int64 lContentLength, Byte[] baNewFile, ZipFileInfo zi, String strFileName)
    {
      String originalContent = null;
      // StreamReader detects a byte-order mark and otherwise reads UTF-8. The XML must decode that
      // way for the hash to match.
      using (MemoryStream ms = new MemoryStream(zi.Content))
      using (StreamReader readStream = new StreamReader(ms))
      {
        originalContent = readStream.ReadToEnd();
      }

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(originalContent);

      //Attribute hash auslesen und lokal entfernen
      XmlElement rootNode = doc.DocumentElement;
      String origHash = rootNode.Attributes["Hash"].Value;
      // Hash is removed before hashing because the value cannot have been part of its own input.
      // Leaving it in would make every comparison fail.
      rootNode.RemoveAttribute("Hash");

      //Datum auslesen
      String strLastModifiedDate2 = rootNode.Attributes["Datum"].Value;

      // Datum is later stored as FileInfoVersion. DoCheckForDatendienst_InLocalDB requires it to
      // parse as "dd.MM.yyyy HH:mm:ss", so a package with another date format stores fine but is
      // refused at import.
      String calcHash = DALH.GenerateHash(DALH.GetXmlText(doc), strLastModifiedDate2);

      if (calcHash != origHash)
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = false,
          Status = "Fehler beim Einspielen des ZIP-Files ... ungültiger Hash {" + calcHash + ", " + origHash + "}"
        };

      String strFileNameInDbStore = null;

      using (SqlConnection cnDB3 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
      {
        cnDB3.Open();
        using (SqlTransaction stn1 = cnDB3.BeginTransaction())
        {
          Guid g = Guid.NewGuid();
          // The GUID gives each stored copy a unique store name, even when the same package is
          // stored twice. The readable name passed to AddFile is "COUP_xml_" + Datum after
          // TopChars with limit 100.
          strFileNameInDbStore = "COUP_xml_" + g.ToString("D"); ;

          FileStoreDAL.AddFile(DALH.TopChars("COUP_xml_" + strLastModifiedDate2, 100), "", strFileNameInDbStore, baNewFile, cnDB3, stn1);

          using (SqlConnection cnDB1 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
          {
            cnDB1.Open();
            using (SqlTransaction stn2 = cnDB1.BeginTransaction())
            {
              // Two connections, two transactions. NORM commits first, then UPD. If InsLastUpdate
              // returns false, neither is committed, and disposing both transactions rolls back
              // the file and the record.
              if (DUpdateInfo.InsLastUpdate(strFileNameInDbStore, strFileName, lContentLength, dtLastChanged, 'S', strLastModifiedDate2, cnDB1, stn2))
              {
                stn2.Commit();
                stn1.Commit();
                return new ServiceMain.ServiceActionResult()
                {
                  BeSilent = false,
                  ActionResult = true,
                  MarkAsCompleted = true,
                  Status = "ZIP-File erfolgreich eingespielt {\r\n          " + strLastModifiedDate2 + ", \r\n          " + calcHash + ", \r\n          " + strFileName + "}"
                };
              }
            }
          }
        }
      }
      // Reached only when InsLastUpdate returned false. MarkAsCompleted is false here, unlike the
      // hash-mismatch path which also reports false.
      return new ServiceMain.ServiceActionResult()
      {
        BeSilent = false,
        ActionResult = false,
        MarkAsCompleted = false,
        Status = "Fehler beim Einspielen des ZIP-Files"
      };
    }
    #endregion

    #region Update
    /// <summary>
    /// Removes update records that GetUpdateInfoFromStoreToDelete selects, together with their
    /// files in the UPD store. Each record is deleted in NORM and its FileId in UPD inside two open
    /// transactions. NORM commits before UPD. Any exception is swallowed, so callers always go on
    /// with their download. An exception before the commits leaves both transactions to roll back
    /// on dispose.
    /// </summary>
    public static void CleanupOldUpdateVersion()
    {
      try
      {
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();

          using (SqlTransaction stn = cn.BeginTransaction())
          {
            List<DUpdateInfo> delList = DUpdateInfo.GetUpdateInfoFromStoreToDelete(cn, stn);  //non active download

            using (SqlConnection cnDB3 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
            {
              cnDB3.Open();
              using (SqlTransaction stn2 = cnDB3.BeginTransaction())
              {
                foreach (var x in delList)
                {
                  //Loeschen aus Lokaler Datenbank
                  DUpdateInfo.DelUpdateInfo(x.UpdateInfoId, cn, stn);
                  //Loeschen aus Loginfodb
                  FileStoreDAL.DeleteFile(x.FileId, cnDB3, stn2);
                }
                stn.Commit();
                stn2.Commit();
              }
            }
          }
        }
      }
      catch
      {
      }
    }
    /// <summary>
    /// True while any process named Fixwerte.SETUP runs. The Process handles are disposed before
    /// returning. An empty array has nothing to dispose.
    /// </summary>
    private static Boolean CheckRunningProcsSetup()
    {
      Process[] pExes = Process.GetProcessesByName(Fixwerte.SETUP);
      if (pExes.Length > 0)
      {
        DisposeProcArray(pExes);
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Downloads the single program package at a fixed URL when its headers differ from what is
    /// stored, verifies its signature and stores it through VerarbeiteProgZip. It runs only on the
    /// SQL host, unlike the data-service check there is no machine list, and it never runs while
    /// setup is running. bForce only affects the download-record rule below. All exceptions end in
    /// a logged warning and a completed, failed result.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckNewVersionHTTPs(Boolean bForce)
    {
      try
      {
        if (Fixwerte.DisableGetUpdate)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Update deaktiviert"
          };
        }

        if (String.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Client darf keine Updates herunterladen"
          };
        }

        // While setup runs, the job is reported as not completed, unlike the other refusals here.
        if (CheckRunningProcsSetup())
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Setup läuft noch"
          };
        }

        CleanupOldUpdateVersion(); //loeschen der alten Versionen
        var wc = WebRequest.Create(Fixwerte.GetDownloadURL());
        wc.Timeout = 20000;
        wc.Method = "HEAD";
        String strLastModifiedDate = null;
        String strContentLength = null;

        var response = wc.GetResponse();
        strContentLength = response.Headers.Get("Content-Length");
        strLastModifiedDate = response.Headers.Get("Last-Modified");
        response.Close();

        DateTime dtLastChangedDate;
        Int64 lContentLength;

        if (DateTime.TryParse(strLastModifiedDate, out dtLastChangedDate) &&
            Int64.TryParse(strContentLength, out lContentLength))
        {
          using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
          {
            cn.Open();
            // di is the last stored 'X' update, di2 the last 'X' download record. Three skip rules
            // follow, each ending the run as completed without download.
            DUpdateInfo di = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn, null, false);
            DB.DDownloadInfo di2 = DB.GetLastDownloadInfo('X');
            // With no download record yet, a stored package of the same size counts as current;
            // the date is ignored in this rule.
            if (di != null && di2 == null && di.FileSize == lContentLength)
            {
              return new ServiceMain.ServiceActionResult()
              {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = true,
                Status = "Keine neuere Version verfügbar {DU1, " + strContentLength + ", " + strLastModifiedDate + "}"
              };
            }
            if (di2 != null && 
                di2.LastModifiedDate == dtLastChangedDate &&
                di2.FileSize == lContentLength)
            {
              // When the last download matches both headers, a normal run skips. A forced run goes
              // on only if that download stopped at "Downloaded". Traced: bForce true with
              // "Processed" makes the condition true and skips; bForce true with "Downloaded"
              // makes it false and the download repeats.
              if (!bForce || (di2 != null && di2.ResultText != "Downloaded"))
              {
                return new ServiceMain.ServiceActionResult()
                {
                  BeSilent = false,
                  ActionResult = false,
                  MarkAsCompleted = true,
                  Status = "Keine neuere Version verfügbar {DI, " + strContentLength + ", " + strLastModifiedDate + "}"
                };
              }
            }
            // Skips when the stored package matches size and date even though the download record
            // differs.
            if (di != null && di.FileSize == lContentLength && di.LastModifiedDate == dtLastChangedDate)
            {
              return new ServiceMain.ServiceActionResult()
              {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = true,
                Status = "Keine neuere Version verfügbar {DU2, " + strContentLength + ", " + strLastModifiedDate + "}"
              };
            }

            Byte[] baNewFile = null;
            using (WebClient webClient = new WebClient())
            {
              baNewFile = webClient.DownloadData(Fixwerte.GetDownloadURL());
            }

            // The "Downloaded" record is written before the signature check. A file that fails the
            // check still leaves a matching record, so later unforced runs stop at the
            // download-record rule until the server file changes.
            DB.DDownloadInfo dl = new DB.DDownloadInfo();
            dl.CheckedTime = DateTime.Now;
            dl.FileSize = lContentLength;
            dl.FileName = Fixwerte.UPD_FILENAME;
            dl.LastModifiedDate = dtLastChangedDate;
            dl.ResultText = "Downloaded";
            dl.Typ = 'X';
            DB.SetLastDownloadInfo(dl);

            using (MemoryStream ms = new MemoryStream(baNewFile))
            {
              try
              {
                // Any string other than "OK" from CheckZipFileSignature is a failed check and is
                // shown in the status. An exception from the check is logged in full and reported
                // separately as "#2".
                var res = ImportUpdate.CheckZipFileSignature(ms);
                if (res != "OK")
                {
                  return new ServiceMain.ServiceActionResult()
                  {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Fehler bei der Hashprüfung der Datei {" + res + "}"
                  };
                }
              }
              catch (Exception ex)
              {
                Logging.WriteError("Fehler bei der Signaturprüfung der heruntergeladenen Datei!\r\n" + ex.ToString());
                return new ServiceMain.ServiceActionResult()
                {
                  BeSilent = false,
                  ActionResult = false,
                  MarkAsCompleted = true,
                  Status = "Fehler #2 bei der Hashprüfung der Datei"
                };
              }
            }

            // Runs only after the signature passed. The "Processed" record below is written for
            // every result VerarbeiteProgZip returns.
            ServiceMain.ServiceActionResult thisAction = VerarbeiteProgZip(dtLastChangedDate, lContentLength, baNewFile, Fixwerte.UPD_FILENAME);


            dl = new DB.DDownloadInfo();
            dl.CheckedTime = DateTime.Now;
            dl.FileSize = lContentLength;
            dl.FileName = Fixwerte.UPD_FILENAME;
            dl.LastModifiedDate = dtLastChangedDate;
            dl.ResultText = "Processed";
            dl.Typ = 'X';
            DB.SetLastDownloadInfo(dl);
            return thisAction;
          }
        }
        // Reached when Last-Modified or Content-Length did not parse. No download record is
        // written in that case.
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Datum konnte nicht geparsed werden"
        };
      }
      catch (Exception excNewUpdate)
      {
        QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_UPDATE, "Fehler beim Herunterladen einer neuen Programmversion aus dem Internet.\r\n" + excNewUpdate.Message.ToString());
        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Exception (" + excNewUpdate.GetType().ToString() + ") beim Herunterladen" };
      }
    }

    /// <summary>
    /// Reads Info.txt from the package: its first line is the version, its second the build type,
    /// which must equal "BRIDALIN". The package is compared with the last stored 'X' record and,
    /// unless it is older, stored as file plus record in two transactions. Malformed version
    /// strings throw FormatException from the Version constructor to the caller.
    /// </summary>
    public static ServiceMain.ServiceActionResult VerarbeiteProgZip(DateTime dtLastChanged, Int64 lContentLength, Byte[] baNewFile, String strFileName)
    {
      var zic = new ZipInManager(baNewFile, "Info.txt");
      var allFiles = zic.GetFilesFromFolder("");
      var fileInfo = allFiles.FirstOrDefault(n => n.FileName == "Info.txt");
      if (fileInfo == null)
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "ZIP-File enthielt keine Info-Datei"
        };
      }
      String strNewVersion = "";
      String strBuildType = "";
      String[] allLines;
      using (MemoryStream ms = new MemoryStream(fileInfo.Content))
      using (StreamReader readStream = new StreamReader(ms))
      {
        // Only "\r\n" splits lines. A file using bare "\n" stays one line and fails the check
        // below. For example, "v\r\nBRIDALIN\r\n" gives ["v", "BRIDALIN", ""], so extra trailing
        // lines are allowed.
        allLines = readStream.ReadToEnd().Split(new String[] { "\r\n" }, StringSplitOptions.None);
        if (allLines.Length < 2)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Unbekannter Info-Dateiaufbau"
          };
        }
        strNewVersion = allLines[0];
        strBuildType = allLines[1];
      }
      if (strBuildType != "BRIDALIN")
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = false,
          Status = "Falscher Buildtyp"
        };

      using (SqlConnection cn1 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
      {
        cn1.Open();
        //verhindere updaten von dev auf live
        DUpdateInfo lastInstalledUpdateInfo = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn1, null, false);
        if (lastInstalledUpdateInfo != null)
        {
          String strLastVersion = lastInstalledUpdateInfo.FileInfoVersion;
          Version versionNew = new Version(strNewVersion);
          Version versionLast = new Version(strLastVersion);
          // Version compares each part numerically, so 2.9 counts as older than 2.10. Only a
          // strictly older package is skipped; an equal version is stored again. The skip reports
          // ActionResult true because nothing failed.
          if (versionNew < versionLast)
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = true,
              MarkAsCompleted = true,
              Status = "Update-ZIP übersprungen, da älter als die Version der DB {" + strNewVersion + ", " + strBuildType + ", DB: " + versionLast?.ToString() + "}"
            };
        }
      }

      String strFileNameInDbStore = null;

      using (SqlConnection cnDB3 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
      {
        cnDB3.Open();
        using (SqlTransaction stn1 = cnDB3.BeginTransaction())
        {
          Guid g = Guid.NewGuid();
          strFileNameInDbStore = "COUP_zip_" + g.ToString("D"); ;

          // Readable store name "COUP_zip_" + version, GUID store name for uniqueness. The version
          // string becomes FileInfoVersion, which UpdateAvailable later compares with the
          // installed executable.
          FileStoreDAL.AddFile("COUP_zip_" + strNewVersion, "", strFileNameInDbStore, baNewFile, cnDB3, stn1);

          using (SqlConnection cnDB1 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
          {
            cnDB1.Open();
            using (SqlTransaction stn2 = cnDB1.BeginTransaction())
            {

              // Same commit order as the data-service path: NORM first, then UPD. A false result
              // from InsLastUpdate leaves both transactions uncommitted, and they roll back on
              // dispose.
              if (DUpdateInfo.InsLastUpdate(strFileNameInDbStore, strFileName, lContentLength, dtLastChanged, 'X', strNewVersion, cnDB1, stn2))
              {
                stn2.Commit();
                stn1.Commit();
                return new ServiceMain.ServiceActionResult()
                {
                  BeSilent = false,
                  ActionResult = true,
                  MarkAsCompleted = true,
                  Status = "Update-ZIP erfolgreich in den Datenspeicher eingespielt {" + strNewVersion + ", " + strBuildType + "}"
                };
              }
            }
          }
        }
      }
      return new ServiceMain.ServiceActionResult() 
      { 
        BeSilent = false, 
        ActionResult = false, 
        MarkAsCompleted = false, 
        Status = "Fehler beim Speichern des Update-ZIPs in den Datenspeicher." 
      };
    }
    #endregion
    #region Program
    /// <summary>
    /// Checks four process names in turn and stops at the first one that has any running instance.
    /// Only that array's handles are disposed before returning true. Arrays found empty need no
    /// disposal.
    /// </summary>
    public static Boolean CheckRunningProcs()
    {
      Process[] pExes = Process.GetProcessesByName(Fixwerte.MAIN);
      if (pExes.Length > 0)
      {
        DisposeProcArray(pExes);
        return true;
      }

      pExes = Process.GetProcessesByName(Fixwerte.MAIN_32);
      if (pExes.Length > 0)
      {
        DisposeProcArray(pExes);
        return true;
      }

      pExes = Process.GetProcessesByName(Fixwerte.QUASALIX);
      if (pExes.Length > 0)
      {
        DisposeProcArray(pExes);
        return true;
      }

      pExes = Process.GetProcessesByName(Fixwerte.CONNECT);
      if (pExes.Length > 0)
      {
        DisposeProcArray(pExes);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Kills every running instance of the same four names that CheckRunningProcs looks for. The
    /// return value is always false, and the callers here ignore it.
    /// </summary>
    private static Boolean KillRunningProcs()
    {
      Process[] pExes = Process.GetProcessesByName(Fixwerte.MAIN);
      if (pExes.Length > 0)
      {
        KillAndDisposeProcArray(pExes);
      }

      pExes = Process.GetProcessesByName(Fixwerte.MAIN_32);
      if (pExes.Length > 0)
      {
        KillAndDisposeProcArray(pExes);
      }

      pExes = Process.GetProcessesByName(Fixwerte.QUASALIX);
      if (pExes.Length > 0)
      {
        KillAndDisposeProcArray(pExes);
      }

      pExes = Process.GetProcessesByName(Fixwerte.CONNECT);
      if (pExes.Length > 0)
      {
        KillAndDisposeProcArray(pExes);
      }
      return false;
    }

    private static void DisposeProcArray(Process[] pExes)
    {
      for (int x = 0; x < pExes.Length; x++)
      {
        pExes[x].Dispose();
      }
    }

    /// <summary>
    /// Kill is asked for each process before its handle is disposed.
    /// </summary>
    private static void KillAndDisposeProcArray(Process[] pExes)
    {
      for (int x = 0; x < pExes.Length; x++)
      {
        pExes[x].Kill();
        pExes[x].Dispose();
      }
    }
    #endregion
    #region Datendienst
    public static ServiceMain.ServiceActionResult DoCheckForDatendienst_InLocalDB()
    {
      try
      {
        Byte[] byCont = null;
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();

          DUpdateInfo afu = DUpdateInfo.GetFirstNewUpdateInfoFromStore('S', cn, null, false);
          if (afu == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein Datendienst-Update in lokaler DB"
            };
          }
          System.DateTime parsedDate;
          System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de-DE");
          if (!DateTime.TryParseExact(afu.FileInfoVersion, "dd.MM.yyyy HH:mm:ss", culture, System.Globalization.DateTimeStyles.None, out parsedDate))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Update beschädigt {" + afu.FileInfoVersion + "}"
            };
          }

          // Registry.GetValue returns the default "[null]" when the value is missing and null when
          // the key is missing. The ?? folds both into "[null]".
          String strExePath = (Microsoft.Win32.Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, "InstallationFolder", "[null]") ?? "[null]").ToString();
          String strExe = null;
          if (strExePath != "[null]")
          {
            strExe = Path.Combine(strExePath, Consts.MAIN_EXE);
          }
          // When the registry gave "[null]", strExe stays null and File.Exists(null) is false, so
          // a missing installation ends here.
          if (!File.Exists(strExe))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Hauptprogramm-EXE nicht gefunden"
            };
          }

          byCont = FileStoreDAL.GetFile(afu.FileId);
          if (byCont == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Update in lokaler DB nicht gefunden"
            };
          }

          var zic = new ZipInManager(byCont, null);
          var allFiles = zic.GetFilesFromFolder("");
          if (allFiles.FirstOrDefault(n => n.FileName.EndsWith(".xml")) == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Kein XML in ZIP-File gefunden"
            };
          }

          String strUpPath = Program.BaseDir + "\\upd\\";
          if (!Directory.Exists(strUpPath))
            Directory.CreateDirectory(strUpPath);

          // The file keeps its stored name, so a later run with the same package overwrites the
          // earlier copy.
          File.WriteAllBytes(strUpPath + afu.FileName, byCont);

          //AIT2Coup.exe /ddxml
          Process pExe = new Process()
          {
            StartInfo = new ProcessStartInfo()
            {
              FileName = strExe,
              Arguments = "/ddxml \"" + strUpPath + afu.FileName + "\""
            }
          };
          pExe.Start();
          pExe.WaitForExit();
          int iExitCode = pExe.ExitCode;
          // Any other exit code leaves the record unapplied, so the next run tries the same
          // package again, except for 6005, handled below.
          if (iExitCode == 6003 || iExitCode == 6002 || iExitCode == 0)
          {
            DUpdateInfo.SetUpdateInfoEingespielt(cn, null, afu.UpdateInfoId);
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = true,
              MarkAsCompleted = true,
              Status = "Datendienst erfolgreich importiert {" + iExitCode.ToString() + ", " + afu.FileName + "}"
            };
          }
          else
          {
            if (iExitCode == 6005)
            {
              using (SqlConnection cnDB3 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
              {
                cnDB3.Open();
                // The NORM transaction runs on the already open cn and the UPD one on cnDB3. Here
                // UPD commits before NORM, the reverse of the store-and-record paths above.
                using (SqlTransaction stn = cn.BeginTransaction())
                {
                  using (SqlTransaction stn2 = cnDB3.BeginTransaction())
                  {
                    DUpdateInfo.DelUpdateInfo(afu.UpdateInfoId, cn, stn);
                    FileStoreDAL.DeleteFile(afu.FileId, cnDB3, stn2);
                    stn2.Commit();
                    stn.Commit();
                  }
                }
              }
            }
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Datendienst fehlerhaft {" + iExitCode.ToString() + "}"
            };
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }
    #endregion
    #region Backup

    /// <summary>
    /// Backs up every database from DB.GetBackupHistory that is due, then keeps at most Generations
    /// files per database locally and, when the secondary path is active, copies each new backup
    /// there. Copies left open by earlier runs are retried first. bErrorNetworkDrive collects any
    /// secondary-path or pruning failure; bUpd turns false when any backup throws. iCount counts
    /// databases whose backup block finished. These three values pick the result at the end.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckForBackup(Boolean bForce)
    {
      Boolean bUpd = true;
      Boolean bErrorNetworkDrive = false;
      Int32 iCount = 0;

      #region ErrorHandling
      //Reset Errorhandling ZAEHLER
      if (ErrorCounter_Date != DateTime.Now.Date)
      {
        ErrorCounter = 0;
        ErrorCounter_Date = DateTime.Now.Date;
      }

      // A forced run ignores the daily limit.
      if (!bForce && ErrorCounter >= MAX_ERRORCOUNT)
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = true,
          ActionResult = false,
          BeSilent = false,
          Status = "Aufgrund von zu vielen Fehlern beendet"
        };
      }
      #endregion

      #region Prüfung, ob ich der letzte aktive Client bin ... Server haben immer recht -> Client ignorieren
      // When DB.IsProgramRunningOnServer is false, only a forced run continues. Such a run skips
      // the late copies, deletes old local backups through DB.DeleteFile instead of File.Delete,
      // and records secondary copies as status 2 instead of copying them.
      Boolean bOpen = DB.IsProgramRunningOnServer();

      if (!bForce && !bOpen)
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Client führt keine Sicherung durch"
        };
      }
      #endregion

      DB.BackupSettings settingsBackup = DB.GetBackupSettings();

      NetworkDrive nd = null;
      // The settings null check here precedes the parameter validation further down, so missing
      // settings skip this block without error.
      if (settingsBackup != null && settingsBackup.SicherungsstreckeAktiv && bOpen)
      {
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
        {
          cn.Open();
          // Each pending entry is copied and its history row finished with 1 when the copy call
          // does not throw, and with 0 on an exception. After a mapping failure every entry is
          // finished with 0 and not copied.
          List<DB.DBBackupStatus> listSStreckeToDo = DB.GetSicherungsstreckeToDo();

          if (listSStreckeToDo.Count > 0)
          {
            Logging.WriteMessage("LateCopySicherungsstrecke", "Noch zu duplizierende Files gefunden ... {" + listSStreckeToDo.Count + "}");

            PrepareNetworkDrive(settingsBackup, ref nd, ref bErrorNetworkDrive);

            foreach (DB.DBBackupStatus dbbs in listSStreckeToDo)
            {
              if (!bErrorNetworkDrive)
              {
                try
                {
                  Logging.WriteMessage("LateCopySicherungsstrecke", "Kopiere {\"" + dbbs.FromPath + "\"} -> {\"" + dbbs.ToPath + "\"}");

                  Boolean bResult = DoSicherungsstrecke(settingsBackup, nd, dbbs, SEPERATOR, dbbs.FromPath, dbbs.ToPath);

                  Logging.WriteMessage("LateCopySicherungsstrecke", "Ergebnis: " + bResult.ToString());

                  DB.FinishSicherungsstreckeHistory(cn, dbbs.SicherungsstreckeHistoryNr, DateTime.Now, 1);
                }
                catch (Exception ex)
                {
                  Logging.WriteMessage("LateCopySicherungsstrecke", "Fehler: " + ex.ToString());
                  DB.FinishSicherungsstreckeHistory(cn, dbbs.SicherungsstreckeHistoryNr, DateTime.Now, 0);
                }
              }
              else
              {
                DB.FinishSicherungsstreckeHistory(cn, dbbs.SicherungsstreckeHistoryNr, DateTime.Now, 0);
              }
            }
          }
        }
      }

      //liste der Datenbanken, die gesichert werden sollen
      List<DB.DBBackupStatus> allSicherungen = DB.GetBackupHistory();

      // Validation comes after the late-copy block. Missing settings, time or path ends the run as
      // not completed with no backup made.
      if (settingsBackup == null || settingsBackup.Time == null || String.IsNullOrWhiteSpace(settingsBackup.Path))
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = false,
          ActionResult = false,
          BeSilent = false,
          Status = "Ungültige Parameter"
        };
      }
      
      foreach (DB.DBBackupStatus dbStatus in allSicherungen)
      {
        Boolean toBackup = false;

        // A database never backed up is due at once. Otherwise it is due when its last backup is
        // before today's configured time and that time has passed. With a set time of 22:00 and a
        // current time of 22:30, a last backup from yesterday or from 21:00 today is due, and one
        // from 22:10 today is not.
        if (bForce || !dbStatus.LastBackup.HasValue)
        {
          toBackup = true;
        }
        else
        {
          DateTime tagHeute = System.DateTime.Today;
          DateTime dtHeuteSichern = new DateTime(tagHeute.Year, tagHeute.Month, tagHeute.Day, settingsBackup.Time.Value.Hour, settingsBackup.Time.Value.Minute, settingsBackup.Time.Value.Second);
          if (dbStatus.LastBackup.Value.Date < tagHeute || (dbStatus.LastBackup.Value.Date == tagHeute && dbStatus.LastBackup.Value < dtHeuteSichern))
          {   //wurde noch nicht gesichert?
            if (DateTime.Now >= dtHeuteSichern)
            {
              toBackup = true;
            }
          }
        }
        if (toBackup)
        {
          // The drive is prepared lazily, on the first due database, when the late-copy block has
          // not already done it. For a path not starting with a backslash nd stays null, so this
          // call repeats per database without effect.
          if (nd == null)
            PrepareNetworkDrive(settingsBackup, ref nd, ref bErrorNetworkDrive);
          //try-catch Backupordner anlegen  
          try
          {
            // A failure to create the folder is only logged. The backup below is still attempted
            // and fails on its own if the folder is missing.
            DB.CreateSubFolder(settingsBackup.Path);
          }
          catch (Exception ex)
          {
            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_BACKUP_FOLDER, "Fehler beim Anlegen des Sicherungsordners {" + settingsBackup.Path + "}" + ex.ToString());
          }
          //try-catch Backup
          try
          {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
              cn.Open();
              String sPath = settingsBackup.Path;
              String dbName = dbStatus.DBName;
              String strSep = SEPERATOR;
              String strDat = DateTime.Now.ToString(DT_FORMATSTRING);
              // For example, a database named X gets "X_at_" + 14 digits + ".bak".
              // DSQLBackupFile.Parse reads that pattern back when pruning.
              String strFileName = dbName + strSep + strDat + ".bak";

              String strFullLocalPath = System.IO.Path.Combine(sPath, strFileName);

              // Database name and path are sent as parameters, which BACKUP DATABASE accepts. The
              // server writes the file, so the path is as the SQL Server sees it. The 900-second
              // timeout allows backups of up to 15 minutes.
              using (SqlCommand cm = new SqlCommand("BACKUP DATABASE @dbName TO DISK = @diskPath"))
              {
                cm.Parameters.AddWithValue("@dbName", dbStatus.DBName);
                cm.Parameters.AddWithValue("@diskPath", strFullLocalPath);
                cm.CommandTimeout = 900;
                cm.Connection = cn;
                cm.ExecuteNonQuery();

                // The backup folder is listed through the database, not the local file system.
                // Names that fail to parse or belong to another database (compared without case)
                // are dropped before counting.
                List<DB.DSQLBackupFile> allBackupFromDB = DB.GetBackupFiles(settingsBackup.Path);
                allBackupFromDB.ForEach(n => n.Parsed = n.Parse(SEPERATOR, DT_FORMATSTRING));
                allBackupFromDB = allBackupFromDB.Where(n => n.Parsed && n.DBName.ToLower() == dbStatus.DBName.ToLower()).ToList();
                //Generationscheck
                if (allBackupFromDB.Count > settingsBackup.Generations)
                {
                  var tmpList = allBackupFromDB.OrderBy(n => n.DateTime_DateTime).Take(allBackupFromDB.Count - settingsBackup.Generations).ToList();

                  foreach (var fi in tmpList)
                  {
                    String fileToDelete = Path.Combine(settingsBackup.Path, fi.Name);
                    try
                    {
                      if (bOpen)
                      {
                        Logging.WriteMessage("CleanBackupGenerations2", "Lösche alte Backup-Datei: " + fileToDelete);
                        File.Delete(fileToDelete);
                        Logging.WriteMessage("CleanBackupGenerations2", "Alte Backup-Datei gelöscht: " + fileToDelete);
                      }
                      else
                      {
                        Logging.WriteMessage("CleanBackupGenerations", "Lösche alte Backup-Datei: " + fileToDelete);
                        DB.DeleteFile(fileToDelete);
                        Logging.WriteMessage("CleanBackupGenerations", "Alte Backup-Datei gelöscht: " + fileToDelete);
                      }
                    }
                    catch (Exception ex)
                    {
                      // A failed delete sets the same flag as a secondary-path failure. Later
                      // databases in this run then skip their copy and are recorded with 0.
                      bErrorNetworkDrive = true;
                      Logging.WriteError("Fehler beim Löschen einer alten Backup-Datei {" + fileToDelete + "}");
                      Logging.WriteError(ex);
                    }
                  }
                }  //DB Files zählen und löschen
                if (settingsBackup.SicherungsstreckeAktiv)
                {
                  Boolean bOkey = true;

                  try
                  {
                    if (!bOpen)
                    {
                      // Without the server check, no copy is made. The history row is written with
                      // status 2 and holds the local and remote paths for a copy in a later run.
                      DB.InsSicherungsstreckeHistory(cn, dbStatus.DBName, strFullLocalPath, System.IO.Path.Combine(settingsBackup.SicherungsstreckePfad, strFileName), DateTime.Now, 2);
                    }
                    else
                    {
                      // After an earlier failure in this run, the copy is skipped and recorded as
                      // 0. A failed copy sets the flag for the databases that follow.
                      if (bErrorNetworkDrive)
                        bOkey = false;
                      else
                      {
                        bOkey = DoSicherungsstrecke(settingsBackup, nd, dbStatus, SEPERATOR, strFullLocalPath, System.IO.Path.Combine(settingsBackup.SicherungsstreckePfad, strFileName));
                      }

                      DB.InsSicherungsstreckeHistory(cn, dbStatus.DBName, strFullLocalPath, System.IO.Path.Combine(settingsBackup.SicherungsstreckePfad, strFileName), DateTime.Now, bOkey ? 1 : 0);
                      if (!bOkey)
                        bErrorNetworkDrive = true;
                    }
                  }
                  catch (Exception ex)
                  {
                    Logging.WriteError("Fehler beim Kopieren/Bereinigen der Sicherungsstrecke:\r\n" + ex.ToString());
                    DB.InsSicherungsstreckeHistory(cn, dbStatus.DBName, strFullLocalPath, System.IO.Path.Combine(settingsBackup.SicherungsstreckePfad, strFileName), DateTime.Now, 0);
                    bErrorNetworkDrive = true;
                  }
                }
              }
            }
            // Counted even when the secondary copy failed, because that failure is caught inside.
            // Only an exception from the backup block itself skips this.
            iCount++;
          }
          catch (Exception ex)
          {
            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_BACKUP, 
              "Fehler beim Sichern {" + dbStatus.DBName + "}: \r\n" + ex.ToString());
            // Any backup exception marks the run as failed, and the counter below then grows by
            // one. The loop goes on with the next database.
            bUpd = false;
          }
        }
      }

      //Network-Drive entfernen, wenn eingetichtet
      if (settingsBackup != null && settingsBackup.SicherungsstreckeAktiv && nd != null)
      {
        try
        {
          // Unmapping happens only when a drive object was created. Its failure is logged and does
          // not change the result.
          nd.UnMapDrive();
        }
        catch (Exception ex)
        {
          Logging.WriteError("Fehler beim Schließen der Netzwerkverbindung der Sicherungsstrecke:\r\n" + ex.ToString());
        }
      }

      if (!bUpd)
        ErrorCounter++;

      // Event 155 reports the successful count. Event 56 reports any secondary-path failure,
      // independent of the backup outcome.
      if (bUpd && iCount > 0)
        QUAVABEXEventlog.WriteInfo(155, iCount.ToString() + " Datenbanke(n) erfolgreich um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " gesichert!");
      if (bErrorNetworkDrive)
        QUAVABEXEventlog.WriteInfo(56, "Fehler bei der Sicherungsstrecke um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " aufgetreten!");

      // Four outcomes. All backups fine with at least one made is completed, and successful only
      // without a secondary-path error. Some failed is partial and not completed. All failed is
      // not completed. No backup due is completed, and successful unless a secondary-path error
      // occurred in the late copies.
      if (bUpd && iCount > 0)
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = bUpd,
          ActionResult = bUpd && iCount > 0 && !bErrorNetworkDrive,
          BeSilent = false,
          Status = "Sicherung erfolgreich (" + iCount.ToString() + " DBs)"
        };
      }
      else if (!bUpd && iCount > 0)
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = bUpd,
          ActionResult = bUpd && iCount > 0 && !bErrorNetworkDrive,
          BeSilent = false,
          Status = "Einige, aber nicht alle Sicherungen erfolgreich (" + iCount.ToString() + " DBs)"
        };
      }
      else if (!bUpd && iCount <= 0)
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = bUpd,
          ActionResult = false,
          BeSilent = false,
          Status = "Keine Sicherung erfolgreich!"
        };

      }
      else
      {
        return new ServiceMain.ServiceActionResult()
        {
          MarkAsCompleted = bUpd,
          ActionResult = bUpd && !bErrorNetworkDrive,
          BeSilent = false,
          Status = "Keine Sicherung erforderlich!"
        };

      }
    }
    /// <summary>
    /// Acts only for an active secondary path starting with a backslash. It creates the drive
    /// object, unmaps any earlier connection while ignoring errors, and maps with the stored
    /// credentials. A mapping failure is logged and sets bErrorNetworkDrive, but nd stays set, so
    /// DoSicherungsstrecke still takes its mapped-drive branch.
    /// </summary>
    private static void PrepareNetworkDrive(DB.BackupSettings settings, ref NetworkDrive nd, ref Boolean bErrorNetworkDrive)
    {
      if (settings.SicherungsstreckeAktiv && settings.SicherungsstreckePfad.StartsWith("\\"))
      {
        nd = new NetworkDrive();
        nd.ShareName = settings.SicherungsstreckePfad;
        nd.PromptForCredentials = false;
        //vorher immer freimachen
        try
        {
          nd.UnMapDrive();
        }
        catch
        {
        }
        try
        {
          nd.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);
        }
        catch (Exception ex)
        {
          Logging.WriteMessage("PrepareNetworkDrive", "Fehler beim Verbinden der Sicherungsstrecke: " + settings.SicherungsstreckePfad + Environment.NewLine + ex.ToString());
          bErrorNetworkDrive = true;
        }
      }
    }

    private static Boolean DoSicherungsstrecke(DB.BackupSettings settings, NetworkDrive nd, DB.DBBackupStatus db, String SEPERATOR, String strFullLocalPath, String strFullRemotePath)
    {
      Boolean bRet = false;

      String dbName = db.DBName;
      if (nd == null)
      {
        String domain = "";
        String user = "";
        if (settings.SicherungsstreckeBenutzer.Contains('\\'))
        {
          domain = settings.SicherungsstreckeBenutzer.Split(new Char[] { '\\' })[0];
          user = settings.SicherungsstreckeBenutzer.Split(new Char[] { '\\' })[1];
        }
        else
        {
          domain = ".";
          user = settings.SicherungsstreckeBenutzer;
        }

        if (!String.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
        {
          using (Impersonator _imp = new Impersonator(user, domain, settings.SicherungsstreckeKennwort))
          {
            bRet = CopyAndDeleteOldFiles(settings, dbName, SEPERATOR, strFullLocalPath, strFullRemotePath);
          }
        }
        else
        {
          bRet = CopyAndDeleteOldFiles(settings, dbName, SEPERATOR, strFullLocalPath, strFullRemotePath);
        }

      }
      else
      {
        bRet = CopyAndDeleteOldFiles(settings, dbName, SEPERATOR, strFullLocalPath, strFullRemotePath);
      }

      return bRet;
    }


    /// <summary>
    /// Copies the local backup to the remote path without overwriting, so an existing target file
    /// throws to the caller. Remote files matching "*_at_*.bak" are then parsed and those of this
    /// database pruned to Generations, oldest first. The first failed delete returns false, leaving
    /// the remaining old files in place.
    /// </summary>
    private static Boolean CopyAndDeleteOldFiles(DB.BackupSettings settings, String strDBName, String SEPERATOR, String strFullLocalPath, String strFullRemotePath)
    {
      Logging.WriteMessage("CleanBackupGenerationsRemote", "Kopiere Backup-Datei nach: " + strFullRemotePath);
      File.Copy(strFullLocalPath, strFullRemotePath, false);

      var info = new DirectoryInfo(settings.SicherungsstreckePfad);
      var files = info.GetFiles("*" + SEPERATOR + "*.bak");

      List<DB.DSQLBackupFile> allBackupFromDB = files.Select(n => new DB.DSQLBackupFile() { Name = n.Name}).ToList();
      allBackupFromDB.ForEach(n => n.Parsed = n.Parse(SEPERATOR, DT_FORMATSTRING));
      allBackupFromDB = allBackupFromDB.Where(n => n.Parsed && n.DBName.ToLower() == strDBName.ToLower()).ToList();
      if (allBackupFromDB.Count > settings.Generations)
      {
        var tmpList = allBackupFromDB.OrderBy(n => n.DateTime_DateTime).Take(allBackupFromDB.Count - settings.Generations).ToList();

        foreach (var fi in tmpList)
        {
          String fileToDelete = Path.Combine(settings.SicherungsstreckePfad, fi.Name);
          try 
          {
            Logging.WriteMessage("CleanBackupGenerationsRemote", "Lösche alte Backup-Datei: " + fileToDelete);
            File.Delete(fileToDelete);
            Logging.WriteMessage("CleanBackupGenerationsRemote", "Alte Backup-Datei gelöscht: " + fileToDelete);
          }
          catch (Exception ex)
          {
              Logging.WriteError("Fehler beim Löschen einer alten Remote-Backup-Datei {" + fileToDelete + "}");
              Logging.WriteError(ex);
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Proves the secondary path works by creating a test file in the backup folder, copying it to
    /// the secondary path, and deleting both copies. It returns (false, step) on failure. The step
    /// codes are 1 create local, 3 connect or impersonate, 2 copy, 5 delete remote, 4 delete local,
    /// set in that order. (false, 0) means no settings; (true, 0) means success or an inactive
    /// path.
    /// </summary>
    public static Tuple<Boolean, int> TestSicherungsstrecke()
    {
      int step = 0;
      try
      {
        DB.BackupSettings settings = DB.GetBackupSettings();

        if (settings == null)
          return Tuple.Create(false, 0);
        if (settings.SicherungsstreckeAktiv)
        {
          // The test file uses the "_at_" separator with a ".baktest" extension and a current
          // timestamp, so each test gets its own name.
          String strTestFile = "AIT2COUP_Upd_at_" + DateTime.Now.ToString(DT_FORMATSTRING) + ".baktest";
          if (settings.SicherungsstreckePfad.StartsWith("\\"))
          {
            NetworkDrive nd = null;

            //User, Domain, Pass, Targetname (Labelname), Target (Pfad mit \\)
            if (!String.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
            {
              nd = new NetworkDrive();
              nd.ShareName = settings.SicherungsstreckePfad;
              nd.PromptForCredentials = false;
              // Force is set only for this test mapping, not in PrepareNetworkDrive. Without a
              // user name no drive object is made and the copy runs under the service account.
              nd.Force = true;
              //vorher immer freimachen
              try
              {
                nd.UnMapDrive();
              }
              catch
              {
              }
            }
            step = 1;
            // File.Create returns an open stream that must be closed before File.Copy can read the
            // file.
            File.Create(Path.Combine(settings.Path, strTestFile)).Close();
            step = 3;
            if (nd != null)
              nd.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);
            step = 2;
            File.Copy(Path.Combine(settings.Path, strTestFile), Path.Combine(settings.SicherungsstreckePfad, strTestFile), true);
            step = 5;
            File.Delete(Path.Combine(settings.SicherungsstreckePfad, strTestFile));
            step = 4;
            File.Delete(Path.Combine(settings.Path, strTestFile));
            if (nd != null)
            {
              nd.UnMapDrive();
            }
          }
          else
          {
            String domain = "";
            String user = "";
            // For a path not starting with a backslash, the same user split as DoSicherungsstrecke
            // applies, and only the copy and remote delete run under impersonation.
            if (settings.SicherungsstreckeBenutzer.Contains('\\'))
            {
              domain = settings.SicherungsstreckeBenutzer.Split(new Char[] { '\\' })[0];
              user = settings.SicherungsstreckeBenutzer.Split(new Char[] { '\\' })[1];
            }
            else
            {
              domain = ".";
              user = settings.SicherungsstreckeBenutzer;
            }
            step = 1;
            File.Create(Path.Combine(settings.Path, strTestFile)).Close();
            step = 3;
            if (!String.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
            {
              using (Impersonator _imp = new Impersonator(user, domain, settings.SicherungsstreckeKennwort))
              {
                step = 2;
                File.Copy(Path.Combine(settings.Path, strTestFile), Path.Combine(settings.SicherungsstreckePfad, strTestFile), true);
                step = 5;
                File.Delete(Path.Combine(settings.SicherungsstreckePfad, strTestFile));
              }
            }
            else
            {
              step = 2;
              File.Copy(Path.Combine(settings.Path, strTestFile), Path.Combine(settings.SicherungsstreckePfad, strTestFile), true);
              step = 5;
              File.Delete(Path.Combine(settings.SicherungsstreckePfad, strTestFile));
            }
            step = 4;
            File.Delete(Path.Combine(settings.Path, strTestFile));
            
          }
          return Tuple.Create(true, 0);
        }
        else
          return Tuple.Create(true, 0);
      }
      catch (Exception exc)
      {
        // The output of "net use", with a 30-second limit, is appended to the log so the current
        // network connections can be seen next to the failed step.
        Logging.WriteError("Fehler {" + step.ToString() + "} beim Prüfen der Sicherungsstrecke!\r\n" + Helper.StartProcessReturnStdOut("net", "use", 30000) + "\r\n" + exc.ToString());
        return Tuple.Create(false, step);
      }
    }
    #endregion
    #region PV
    /// <summary>
    /// Finds the PV package to download next and passes it to ImplPVDownload. It runs only on the
    /// SQL host or the listed machines and only when spArtikelStammNeeded returns 1. Without a
    /// stored full package ('P') it searches back month by month for a full one. With one it looks
    /// for the next incremental ('O'). Exceptions end in a logged warning and a completed, failed
    /// result.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckNewPVVersionHTTPs()
    {
      try
      {
        if (Environment.MachineName != "DEVPC2" && Environment.MachineName != "DEVPC3" && Environment.MachineName.ToUpper() != "DevPc-Win8-1".ToUpper() && string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Client darf keinen Datendienst herunterladen"
          };
        }

        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();

          using (SqlCommand cm = new SqlCommand("exec spArtikelStammNeeded", cn))
          {
            // The cast requires an int result. A null or other type throws and is caught below.
            Int32 i = (Int32)cm.ExecuteScalar();
            if (i != 1)
              return new ServiceMain.ServiceActionResult()
              {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = true,
                Status = "Keine PV benötigt!"
              };
          }

          DateTime dtLatest = DateTime.Now;
          DUpdateInfo di1 = DUpdateInfo.GetLastUpdateInfoFromStore('P', cn, null, false);
          bool bFull = false, bIncr = false;
          if (di1 == null)
          {
            // Starts at the first day of next month, because the loop subtracts a month before
            // each probe. The first probe is the current month, and 120 attempts cover ten years
            // back. A HEAD failure means the month is missing.
            dtLatest = new DateTime(dtLatest.Year, dtLatest.Month, 1).AddMonths(1);
            for (int i = 0; i < 120; i++)
            {
              try
              {
                Logging.WriteMessage("[PV]", "Suche FULL-PV ... " + dtLatest.ToString("MM.yyyy"));
                dtLatest = dtLatest.AddMonths(-1);
                var wr = WebRequest.Create(Fixwerte.GetDownloadURLPV() + Consts.PVPraefix_Daten + dtLatest.Year.ToString() + dtLatest.Month.ToString("00") + ".zip");
                wr.Timeout = 20000;
                wr.Method = "HEAD";
                wr.GetResponse().Close();

                bFull = true;
                Logging.WriteMessage("[PV]", "FULL-PV gefunden ... " + dtLatest.ToString("MM.yyyy"));
                break;
              }
              catch (Exception ex)
              {
                Logging.WriteMessage("[PV-Try]", "FULL-PV n/a ... " + ex.Message);
              }
            }
          }

          if (di1 != null)
          {
            DateTime tmpDT1, tmpDT2;
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de-DE");
            // The stored full package's version is yyyyMM. If it does not parse, no probe runs and
            // the method reports that no PV is available.
            if (DateTime.TryParseExact(di1.FileInfoVersion, "yyyyMM", culture, System.Globalization.DateTimeStyles.None, out tmpDT1))
            {
              di1 = null;
              // From here di1 holds the last incremental record, or null, and that is what
              // ImplPVDownload compares against. The start month is the one after the last
              // incremental, or after the full package when there is none.
              di1 = DUpdateInfo.GetLastUpdateInfoFromStore('O', cn, null, false);
              if (di1 == null)
              {
                dtLatest = tmpDT1.AddMonths(1);
              }
              else if (DateTime.TryParseExact(di1.FileInfoVersion, "yyyyMM", culture, System.Globalization.DateTimeStyles.None, out tmpDT2))
              {
                dtLatest = tmpDT2.AddMonths(1);
              }
              // At most two probes. The first tries the start month. After a failure the second,
              // with mFlag true, tries the last incremental's own month again when such a record
              // parses; otherwise it tries the same month again. A second failure ends the search
              // with neither flag set.
              for (Boolean mFlag = false; true; mFlag = true)
              {
                if (mFlag && di1 != null && DateTime.TryParseExact(di1.FileInfoVersion, "yyyyMM", culture, System.Globalization.DateTimeStyles.None, out tmpDT2))
                  dtLatest = tmpDT2;
                try
                {
                  Logging.WriteMessage("[PV]", "Suche INCR-PV ... " + dtLatest.ToString("MM.yyyy"));
                  var wr = WebRequest.Create(Fixwerte.GetDownloadURLPV() + Consts.PVPraefix_PV + dtLatest.Year.ToString() + dtLatest.Month.ToString("00") + ".zip");
                  wr.Timeout = 20000;
                  wr.Method = "HEAD";
                  wr.GetResponse().Close();
                  bIncr = true;
                  Logging.WriteMessage("[PV]", "INCR-PV gefunden ... " + dtLatest.ToString("MM.yyyy"));
                  break;
                }
                catch (Exception ex)
                {
                  Logging.WriteMessage("[PV-Try]", "INCR-PV n/a ... " + ex.Message);
                  if (!mFlag)
                  {
                    mFlag = true;
                    continue;
                  }
                  else
                  {
                    mFlag = true;
                    break;
                  }
                }
              }

            }
          }
          // Cleanup runs only after probing and only on paths that got this far. It swallows its
          // own errors.
          CleanupOldUpdateVersion(); //loeschen der alten Versionen

          if (bFull)
          {
            // On the full path di1 is still null, so only the download record and the headers
            // decide whether to skip.
            return ImplPVDownload(dtLatest, di1, true);
          }
          else if (bIncr)
          {
            return ImplPVDownload(dtLatest, di1, false);
          }
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Kein PV-Datendienst verfügbar!"
          };
        }
      }
      catch (Exception excNewUpdate)
      {
        QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_DATENDIENST, "Fehler beim Herunterladen einer neuen Datendienstversion aus dem Internet.\r\n" + excNewUpdate.Message.ToString());
        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Exception (" + excNewUpdate.GetType().ToString() + ") beim Herunterladen" };
      }
    }

    /// <summary>
    /// Downloads the PV ZIP for one month, named prefix + yyyyMM + ".zip". It skips when the
    /// headers match the stored record passed in or the last 'P' or 'O' download record. As in the
    /// other download jobs, "Downloaded" and "Processed" records bracket the processing. Exceptions
    /// reach the caller's catch.
    /// </summary>
    static private ServiceMain.ServiceActionResult ImplPVDownload(DateTime dtMonat, DUpdateInfo di1, Boolean bFullOrIncremental)
    {
      String strPrefix = "";
      if (bFullOrIncremental)
        strPrefix = Consts.PVPraefix_Daten;
      else
        strPrefix = Consts.PVPraefix_PV;

      String strName = strPrefix + dtMonat.Year.ToString() + dtMonat.Month.ToString("00") + ".zip";
      String sFull = Fixwerte.GetDownloadURLPV() + strName;
      var wr = WebRequest.Create(sFull);
      wr.Timeout = 20000;
      wr.Method = "HEAD";
      var response = wr.GetResponse();
      var strContentLength = response.Headers.Get("Content-Length");
      var strLastModifiedDate = response.Headers.Get("Last-Modified");
      response.Close();

      DateTime dtLastChangedDate;
      Int64 lContentLength;

      if (!DateTime.TryParse(strLastModifiedDate, out dtLastChangedDate) ||
          !Int64.TryParse(strContentLength, out lContentLength))
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Fehler beim Parsen des HTTP-Timestamps"
        };
      }

      DB.DDownloadInfo di2 = DB.GetLastDownloadInfo((bFullOrIncremental) ? 'P' : 'O');
      // With no download record yet, a stored record of the same size counts as current, whatever
      // its date.
      if (di1 != null && di2 == null && di1.FileSize == lContentLength)
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Kein neuerer PV-Datendienst verfügbar {DU1, " + strContentLength + ", " + strLastModifiedDate + "}"
        };
      }
      if (di2 != null && 
          di2.LastModifiedDate == dtLastChangedDate &&
          di2.FileSize == lContentLength)
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Kein neuerer PV-Datendienst verfügbar {DI, " + strContentLength + ", " + strLastModifiedDate + "}"
        };
      }
      if (di1 != null && di1.FileSize == lContentLength && di1.LastModifiedDate == dtLastChangedDate)
      {
        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = false,
          ActionResult = false,
          MarkAsCompleted = true,
          Status = "Kein neuerer PV-Datendienst verfügbar {DU2, " + strContentLength + ", " + strLastModifiedDate + "}"
        };
      }

      Byte[] baNewFile = null;
      using (WebClient webClient = new WebClient())
      {
        baNewFile = webClient.DownloadData(sFull);
      }

      // The download record's type follows the full or incremental flag, so the two kinds keep
      // separate last-download records.
      DB.SetLastDownloadInfo(new DB.DDownloadInfo()
      {
        CheckedTime = DateTime.Now,
        FileSize = lContentLength,
        FileName = strName,
        LastModifiedDate = dtLastChangedDate,
        ResultText = "Downloaded",
        Typ = (bFullOrIncremental) ? 'P' : 'O'
      });

      ServiceMain.ServiceActionResult thisAction = VerarbeitePVUpdateZIP(dtLastChangedDate, lContentLength, baNewFile, dtMonat, bFullOrIncremental);

      DB.SetLastDownloadInfo(new DB.DDownloadInfo()
      {
        CheckedTime = DateTime.Now,
        FileSize = lContentLength,
        FileName = strName,
        LastModifiedDate = dtLastChangedDate,
        ResultText = "Processed",
        Typ = (bFullOrIncremental) ? 'P' : 'O'
      });
      return thisAction;
    }

    /// <summary>
    /// Stores a PV ZIP without looking inside it. The file goes into UPD and an update record into
    /// NORM, with the month as yyyyMM for FileInfoVersion. DoCheckNewPVVersionHTTPs later parses
    /// that value to find the next month. The readable name is prefixed "Daten" or "PV"; the GUID
    /// store name always starts with "Daten".
    /// </summary>
    public static ServiceMain.ServiceActionResult VerarbeitePVUpdateZIP(DateTime dtLastChanged, Int64 lContentLength, Byte[] baNewFile, DateTime dtMonat, Boolean bFullOrIncremental)
    {
      //Datum auslesen
      String datum = dtMonat.Year.ToString() + dtMonat.Month.ToString("00");

      String strFileNameInDbStore = null;

      using (SqlConnection cnDB3 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
      {
        cnDB3.Open();
        using (SqlTransaction stn1 = cnDB3.BeginTransaction())
        {
          Guid g = Guid.NewGuid();
          strFileNameInDbStore = "Daten" + g.ToString("D"); ;

          FileStoreDAL.AddFile(DALH.TopChars((bFullOrIncremental ? "Daten" : "PV") + datum, 100), "", strFileNameInDbStore, baNewFile, cnDB3, stn1);

          using (SqlConnection cnDB1 = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
          {
            cnDB1.Open();
            using (SqlTransaction stn2 = cnDB1.BeginTransaction())
            {
              // The record's file name matches the readable name, and its type is 'P' for full and
              // 'O' for incremental. NORM commits before UPD, and a false result leaves both to
              // roll back on dispose.
              if (DUpdateInfo.InsLastUpdate(strFileNameInDbStore, (bFullOrIncremental ? "Daten" : "PV") + datum, lContentLength, dtLastChanged, (bFullOrIncremental) ? 'P' : 'O', datum, cnDB1, stn2))
              {
                stn2.Commit();
                stn1.Commit();
                return new ServiceMain.ServiceActionResult()
                {
                  BeSilent = false,
                  ActionResult = true,
                  MarkAsCompleted = true,
                  Status = @"PV-ZIP-File erfolgreich in Datenspeicher eingespielt {" + datum + ", " + ((bFullOrIncremental) ? "FULL" : "INCR") + @"}"
                };
              }
            }
          }
        }
      }

      return new ServiceMain.ServiceActionResult()
      {
        BeSilent = false,
        ActionResult = false,
        MarkAsCompleted = false,
        Status = "Fehler beim Einspielen des PV-ZIP-Files in den Datenspeicher."
      };
    }

    /// <summary>
    /// Imports the first unapplied PV package of one kind when spArtikelStammNeeded returns 1. The
    /// ZIP is written as prefix + FileInfoVersion + ".zip" under the installation folder's upd
    /// directory, not Program.BaseDir. The main executable runs with /ddpvfull or /ddpvincr and is
    /// awaited. Exit codes 0, 6002 and 6003 mark the record as applied. Any other code leaves it
    /// for the next run. Exceptions return null.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckForPV_InLocalDB(Boolean bFullOrIncremental)
    {
      try
      {
        Byte[] byCont = null;
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();
          using (SqlCommand cm = new SqlCommand("exec spArtikelStammNeeded", cn))
          {
            Int32 i = (Int32)cm.ExecuteScalar();
            if (i != 1)
              return new ServiceMain.ServiceActionResult()
              {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = true,
                Status = "Keine PV benötigt!"
              };
          }

          DUpdateInfo afu = null;
          if (bFullOrIncremental == true)
            afu = DUpdateInfo.GetFirstNewUpdateInfoFromStore('P', cn, null, false);
          else
            afu = DUpdateInfo.GetFirstNewUpdateInfoFromStore('O', cn, null, false);

          if (afu == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Kein aktuelleres PV-Update in lokaler DB"
            };
          }

          String strExePath = (Microsoft.Win32.Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, "InstallationFolder", "[null]") ?? "[null]").ToString();
          String strExe = null;
          if (strExePath != "[null]")
          {
            strExe = Path.Combine(strExePath, Consts.MAIN_EXE);
          }
          if (!File.Exists(strExe))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Hauptprogramm-EXE nicht gefunden"
            };
          }

          byCont = FileStoreDAL.GetFile(afu.FileId);
          if (byCont == null)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "PV-Update in lokaler DB nicht gefunden"
            };
          }

          String strUpdPath = strExePath + "\\upd\\";
          if (!Directory.Exists(strUpdPath))
            Directory.CreateDirectory(strUpdPath);

          String strSaveFileName = "";
          if (bFullOrIncremental)
            strSaveFileName = strUpdPath + Consts.PVPraefix_Daten + afu.FileInfoVersion + ".zip";
          else
            strSaveFileName = strUpdPath + Consts.PVPraefix_PV + afu.FileInfoVersion + ".zip";

          // WriteAllBytes overwrites an earlier copy of the same month and kind.
          File.WriteAllBytes(strSaveFileName, byCont);

          Process pExe = new Process();
          pExe.StartInfo.FileName = strExe;
          if (bFullOrIncremental)
            pExe.StartInfo.Arguments = "/ddpvfull \"" + strSaveFileName + "\"";
          else
            pExe.StartInfo.Arguments = "/ddpvincr \"" + strSaveFileName + "\"";

          Logging.WriteMessage("DoCheckForPV_InLocalDB", "Starting: ");
          Logging.WriteMessage("DoCheckForPV_InLocalDB", pExe.StartInfo.FileName + " " + pExe.StartInfo.Arguments);
          Logging.WriteMessage("DoCheckForPV_InLocalDB", "");
          pExe.Start();
          pExe.WaitForExit();
          Logging.WriteMessage("DoCheckForPV_InLocalDB", "ExitCode: " + pExe.ExitCode.ToString());
          int iExitCode = pExe.ExitCode;
          if (iExitCode == 6003 || iExitCode == 6002 || iExitCode == 0)
          {
            DUpdateInfo.SetUpdateInfoEingespielt(cn, null, afu.UpdateInfoId);
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = true,
              MarkAsCompleted = true,
              Status = "PV-Datendienst erfolgreich importiert {" + iExitCode.ToString() + "}"
            };
          }
          else
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "PV-Datendienst fehlerhaft {" + iExitCode.ToString() + "}"
            };
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Runs the main executable with /ddsyncwawi. Unless forced, this happens only between 06:00
    /// and 20:59 and only when spWawiNeedSync returns a nonzero value. Exit code 7000 alone counts
    /// as success, so exit code 0 is reported as a failure. Exceptions, including a non-int scalar,
    /// return null.
    /// </summary>
    public static ServiceMain.ServiceActionResult DoCheckSyncWawi(Boolean bForce)
    {
      try
      {
        if (!bForce)
        {
          if (DateTime.Now.Hour < 6 || DateTime.Now.Hour >= 21)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = true,
              Status = "Wawi-Sync vor 5 Uhr nicht möglich!"
            };
          }
        }
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();
          using (SqlCommand cm = new SqlCommand("exec spWawiNeedSync", cn))
          {
            Int32 i = (Int32)cm.ExecuteScalar();
            // A forced run goes on even when the procedure reports that no sync is needed.
            if (i == 0 && !bForce)
            {
              return new ServiceMain.ServiceActionResult()
              {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = true,
                Status = "Wawi-Sync nicht erforderlich!"
              };
            }
          }

          String strExePath = (Microsoft.Win32.Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, "InstallationFolder", "[null]") ?? "[null]").ToString();
          String strExe = null;
          if (strExePath != "[null]")
          {
            strExe = Path.Combine(strExePath, Consts.MAIN_EXE);
          }
          if (!File.Exists(strExe))
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Hauptprogramm-EXE nicht gefunden"
            };
          }

          //AIT2Coup.exe /ddsyncwawi
          Process pExe = new Process()
          {
            StartInfo = new ProcessStartInfo()
            {
              FileName = strExe,
              Arguments = "/ddsyncwawi"
            }
          };
          pExe.Start();
          pExe.WaitForExit();

          int iExitCode = pExe.ExitCode;
          if (iExitCode == 7000)
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = true,
              MarkAsCompleted = true,
              Status = "Sync-Wawi erfolgreich! {" + iExitCode.ToString() + "}"
            };
          }
          else
          {
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Sync-Wawi fehlerhaft! {" + iExitCode.ToString() + "}"
            };
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }
    #endregion


    public static ServiceMain.ServiceActionResult DoCheckForUpdate_InLocalDB(Boolean bForce = false)
    {
      try
      {
        if (_bUpdateStarted)
        {
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = true,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Update bereits gestartet"
          };
        }
        _bUpdateStarted = true;

        if (Fixwerte.DisableDoUpdate)
        {
          _bUpdateStarted = false;
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Update ist deaktiviert"
          };
        }

        // When forced and any program runs, all of them are killed. Otherwise any running program
        // ends the attempt as not completed, so it is tried again later.
        if (bForce && CheckRunningProcs()) KillRunningProcs();
        else
        if (CheckRunningProcs())
        {
          _bUpdateStarted = false;
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Kein Update wegen Programmaktivität"
          };
        }

        // The first user check passes false and the second passes true; both are skipped in a
        // forced run.
        if (!bForce && DB.IsUserInDBActive(false))
        {
          _bUpdateStarted = false;
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Kein Update wegen DB-Aktivität"
          };
        }

        Byte[] byCont = null;
        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
        {
          cn.Open();

          DUpdateInfo afu;
          // UpdateAvailable fills afu with the last 'X' record even when it returns false. The
          // status uses that to tell "no package at all" from "nothing newer than installed".
          if (!UpdateAvailable(cn, out afu))
          {
            _bUpdateStarted = false;
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = true,
              MarkAsCompleted = true,
              Status = afu == null ? "Kein Update verfügbar" : "Kein neueres Update verfügbar"
            };

          }

          byCont = FileStoreDAL.GetFile(afu.FileId);
          if (byCont == null)
          {
            _bUpdateStarted = false;
            return new ServiceMain.ServiceActionResult()
            {
              BeSilent = false,
              ActionResult = false,
              MarkAsCompleted = false,
              Status = "Update-Datei nicht gefunden"
            };
          }
        }

        // Repeated after the package has been read from the store, so a program started in the
        // meantime still blocks an unforced update.
        if (bForce && CheckRunningProcs()) KillRunningProcs();
        else
        if (CheckRunningProcs())
        {
          _bUpdateStarted = false;
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Kein Update wegen Programmaktivität {2}"
          };
        }

        if (!bForce && DB.IsUserInDBActive(!bForce))
        {
          _bUpdateStarted = false;
          return new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = false,
            Status = "Kein Update wegen DB-Aktivität {2}"
          };
        }

        _bUpdateStarted = true;

        var zic = new ZipInManager(byCont, null);
        var allFiles = zic.GetFilesFromFolder("");
        var fileInfoSetup = allFiles.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_MSI);
        var fileInfoCab = allFiles.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_CAB);
        // Both the MSI and its CAB must be in the package, and the status shows which one is
        // missing as two booleans.
        if (fileInfoSetup == null || fileInfoCab == null)
        {
          _bUpdateStarted = false;
          var result = new ServiceMain.ServiceActionResult()
          {
            BeSilent = false,
            ActionResult = false,
            MarkAsCompleted = true,
            Status = "Update beschädigt {" + (fileInfoSetup == null) + ", " + (fileInfoCab == null) + "}"
          };
          return result;
        }

        String strUpdPath = Program.BaseDir + "\\upd\\";
        if (!Directory.Exists(strUpdPath))
          Directory.CreateDirectory(strUpdPath);

        // The CAB is written before the MSI. FileMode.Create replaces files left by an earlier
        // update, and msiexec below reads both from the same folder.
        using (FileStream outStream = new FileStream(strUpdPath + Fixwerte.SETUP_CAB, FileMode.Create))
        {
          outStream.Write(fileInfoCab.Content, 0, fileInfoCab.Content.Length);
          outStream.Flush();
        }
        using (FileStream outStream = new FileStream(strUpdPath + Fixwerte.SETUP_MSI, FileMode.Create))
        {
          outStream.Write(fileInfoSetup.Content, 0, fileInfoSetup.Content.Length);
          outStream.Flush();
        }

        Process pExe = new Process()
        {
          StartInfo = new ProcessStartInfo()
          {
            FileName = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\system32\\msiexec.exe",
            Arguments = "/i \"" + strUpdPath + Fixwerte.SETUP_MSI + "\" /qn /norestart"
          }
        };
        // msiexec runs detached. Its process id is kept in Fixwerte.MSIExecPId for code that waits
        // on it, and the result is reported silently.
        pExe.Start();
        Fixwerte.MSIExecPId = pExe.Id;

        return new ServiceMain.ServiceActionResult()
        {
          BeSilent = true,
          ActionResult = true,
          MarkAsCompleted = true,
          Status = "Update gestartet, Dienst wartet"
        };
      }
      catch (Exception excUpdateInfo)
      {
        _bUpdateStarted = false;
        QUAVABEXEventlog.WriteError(Fixwerte.EVTL_START_UPDATE, "Es ist ein Fehler beim Starten vom Update aufgetreten:\r\n" + excUpdateInfo.ToString());
        return null;
      }
    }

    /// <summary>
    /// True only when the installed main executable's FileVersion is strictly lower than the last
    /// stored 'X' record's version. For example, a record of 2.10 against an executable of 2.9
    /// gives true. A missing record, registry value or executable gives false. An unparsable
    /// version string throws to the caller.
    /// </summary>
    public static Boolean UpdateAvailable(SqlConnection cn, out SelsaVio.DAL.DUpdateInfo di)
    {
      di = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn, null, false);
      if (di == null)
      {
        return false;
      }

      String strVersion = (Microsoft.Win32.Registry.GetValue(Consts.REGPATH_BASE + Consts.REGPATH, "InstallationFolder", "[null]") ?? "[null]").ToString();
      if (strVersion != "[null]")
      {
        String strExe = Path.Combine(strVersion, Consts.MAIN_EXE);
        if (File.Exists(strExe))
        {
          Version datenbankVersion = new Version(di.FileInfoVersion);
          Version localDBVersion = new Version(FileVersionInfo.GetVersionInfo(strExe).FileVersion);
          if (localDBVersion < datenbankVersion)
          {
            return true;
          }
        }
      }
      return false;
    }
  }
}
