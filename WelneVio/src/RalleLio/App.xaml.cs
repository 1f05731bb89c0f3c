/*
 * Starts the WPF application and, depending on the command-line switch, runs one of several modes:
 * a standalone document viewer, unattended data imports or merchandise-system syncs that report
 * through exit codes, small parameter getters and setters that answer with a message box, a
 * native-image pass over the program's libraries, or the normal windowed start. Most database
 * modes first call InitConnectionStrings and then a database version check, both of which can end
 * the process. The UI modes also check for a running database upgrade, merge the theme dictionary
 * and show the main window. Global exception handlers decide whether an unhandled error ends the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using SelviLia;
using WelneVio;
using BLL;
using DAL;
using System.Data.SqlClient;
using System.Windows.Controls;
using AIT2CouponingData;

namespace RalleLio
{
    public partial class App : Application
    {
        /// <summary>
        /// Splash screen shown only by the default start path. It is created and cleared only while
        /// holding lckScreen, so DismissSplashScreen and the startup code never race on it.
        /// </summary>
        SplashScreen _screen;
        /// <summary>
        /// Lock object guarding every access to _screen.
        /// </summary>
        private object lckScreen = new object();
        /// <summary>
        /// Set by docViewerWindow_Closed. The /doc mode polls it to know when to leave its
        /// message-pumping loop and exit.
        /// </summary>
        private bool _bDocViewerClosed = false;
        /// <summary>
        /// Process-wide guard so that the database error dialog in ShowException is shown at most
        /// once, even if several SqlExceptions arrive while it is open. It is never reset, because
        /// that path ends the process.
        /// </summary>
        private static bool bInShowDBException;

        public App()
        {
        }

        /// <remarks>
        /// Um einige Fehler zu vermeiden muss man eine Referenz auf PresentationFramework haben (Fehler: Die Release-Imagingkomponente konnte nicht gestoppt werden (Ausnahme)
        /// http://social.msdn.microsoft.com/Forums/de-DE/wpf/thread/ddea770f-6ee2-41f7-af70-c373cc3c9c1e )
        /// </remarks>
        protected override void OnStartup(StartupEventArgs e)
        {
            // FirstOrDefault yields null when the entry assembly does not reference
            // PresentationFramework, and Assembly.Load would then throw before any switch is
            // looked at.
            Assembly.Load(Assembly.GetEntryAssembly().GetReferencedAssemblies().FirstOrDefault(n => n.Name == "PresentationFramework"));

            // Each switch is found with an exact, case-sensitive Contains over the whole argument
            // array, so its position does not matter. The first matching branch in this chain
            // wins. For example, arguments containing both "/doc" and "/norm" always run the /doc
            // branch.
            if (e.Args.Contains("/buildtype"))
            {
                // Prints a fixed marker to the console and ends with exit code 0 without touching
                // the database or the UI.
                Console.WriteLine("BRIDALIN");
                Environment.Exit(0);
            }
            else if (e.Args.Contains("/doc"))
            {
                // Expects exactly the switch plus one file path. Because e.Args[1] is then read as
                // the path, the switch must come first. Any other argument count ends the process
                // with code 2.
                if (e.Args.Length != 2)
                    Environment.Exit(2);

                var strFilename = e.Args[1];
                // The share file is read completely before it is deleted. Errors from the delete
                // are ignored, so a locked or already removed file does not stop the viewer.
                DocumentShare share = DocumentShareMgr.Load(strFilename);

                try
                {
                    File.Delete(strFilename);
                }
                catch (Exception)
                {
                }

                // Sets the application title used by the shared controls before the viewer window
                // is built.
                ControlHelper.AppTitle = "Gutschein Clearing";

                TDocumentViewerWindow win = new TDocumentViewerWindow();
                // The viewer asks this callback for the default printer name instead of looking it
                // up itself.
                win.docViewer.GetDefaultPrinterName = WelneVio.MainCodeBehind.GetDefaultPrinterName;
                win.docViewer.JobName = share.JobName;
                win.docViewer.RotateOverride = share.Rotation;

                // Without this handler the wait loop below would never end, and the process would
                // keep running after the window closes.
                win.Closed += new EventHandler(docViewerWindow_Closed);

                // Mode 1 hands Data1 and Data2 straight to the viewer. Every other mode treats
                // Data1 as the bytes of a serialized XPS package containing a
                // FixedDocumentSequence.
                if (share.Mode == 1)
                {
                    win.SetDocument(share.Data1, share.Data2, true, share.Zoom);
                    win.Show();
                }
                else
                {
                    //document source is IDocPaginatorSource
                    //serialized FixedDocumentSequence
                    Uri uri = new Uri("pack://" + Uri.EscapeUriString(share.JobName) + "_Window" + System.Guid.NewGuid().ToString("N") + ".xps");

                    MemoryStream ms = new MemoryStream(share.Data1);
                    // FileMode.Open reads the existing package held in the memory stream rather
                    // than creating a new one.
                    Package package = Package.Open(ms, FileMode.Open);
                    // The package must be registered under the URI before the XpsDocument is built
                    // with that URI, because the document's parts are resolved through the package
                    // store.
                    PackageStore.AddPackage(uri, package);
                    XpsDocument doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.NotCompressed, uri.AbsoluteUri);

                    win.SetDocument(doc.GetFixedDocumentSequence(), share.Zoom);
                    win.Show();

                    // The window keeps the stream and the store URI. The stream therefore stays
                    // referenced, and the registration stays known, for as long as the document is
                    // displayed.
                    win.MemoryStream = ms;
                    win.DocumentUri = uri;

                    // Restores the scroll offsets, zoom and layout sizes that were saved in the
                    // share, so the new window opens at the same view as the window it came from.
                    win.JumpToPosition(share.HorizontalOffset, share.VerticalOffset, share.ScrollableHeight, share.ScrollableWidth, share.Zoom, share.ActualHeight, share.ActualWidth, share.MaxPagesAcross);
                }

                // OnStartup does not return in this mode. It pumps Windows Forms messages every 10
                // ms to keep the viewer responsive until the Closed handler sets the flag, and
                // then exits with code 0.
                while (!_bDocViewerClosed)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }

                Environment.Exit(0);
            }
            else if (e.Args.Contains("/ddxml"))
            {
                // Imports a data file given as the second argument. The result is reported only
                // through the process exit code, and no dialogs are shown.
                try
                {
                    // A wrong argument count ends the process with code 6001 before logging or the
                    // database are touched.
                    if (e.Args.Length != 2)
                        Environment.Exit(6001);

                    Logging.Start();

                    // Passing false keeps this unattended mode silent: a connection failure is
                    // only logged, and the process exits with code 2.
                    if (!InitConnectionStrings(false))
                    {
                        Environment.Exit(2);
                    }

                    // CheckDBVersion_Failed ends the process itself with exit code 8001 when the
                    // database version string differs from the expected one.
                    if (CheckDBVersion_Failed(8001))
                    {
                        return;
                    }

                    var strFilename = e.Args[1];

                    var bSuccessDatendienstStart = true;
                    // Parses the file. The result carries an exception flag, the exception, the
                    // file version and the file date that are used below.
                    var result = DatendienstManager.Import(strFilename);

                    DatendienstInfo info = null;
                    // An import error is logged through a fresh context and ends the process with
                    // code 6005, before any database transaction is opened.
                    if (result.ExceptionOccured == true)
                    {
                        Utils.LogWithNewEntities(result.Exception, (int)LogPrio.ERROR, -1, -1);
                        Environment.Exit(6005);
                        return;
                    }

                    // One context and one transaction cover the lock, the freshness check and all
                    // three compare steps. Nothing written below becomes permanent until the
                    // Commit at the end.
                    using (var en = DT.GetNewEntities())
                    {
                        using (var transaction = DT.BeginTransaction(en))
                        {
                            // exklusiven Lock auf DBVersion setzen um zu verhindern, dass währenddessen ein Datendienst-Extrakt erzeugt wird; Sicherstellen, dass der DatendienstInfo-Cache im Entity-Framework aktualisiert wird!
                            en.ExecuteStoreCommand("SELECT * FROM DBVersion with(HOLDLOCK, TABLOCKX)");
                            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.DatendienstInfo);

                            // überprüfen ob bereits neuere Daten eingespielt wurden
                            if (en.DatendienstInfo.Any(n => n.Datum > result.DateiDatum_Date && n.Success && (n.Typ == (int)DDInfoTyp.Pharma || n.Typ == (int)DDInfoTyp.Aktionen || n.Typ == (int)DDInfoTyp.Coupon)))
                            {
                                Environment.Exit(6003);
                            }

                            // The flag passed on is the outcome of the last step that found
                            // differences. A step with nothing to change returns the incoming
                            // value untouched. So if the first step fails, the second has no
                            // differences and the third succeeds, the final value is true.
                            bSuccessDatendienstStart = DoUnternehmenCompare(bSuccessDatendienstStart, result, en);
                            // One DatendienstInfo row per data type is saved right after its step,
                            // stamped with the file's version and date and the current flag. These
                            // rows are what the freshness check above reads on later runs.
                            info = new DatendienstInfo();
                            info.Dateiversion = result.DateiVersion;
                            info.Datum = result.DateiDatum_Date;
                            info.Einspieldatum = DateTime.Now;
                            info.Quelle = (int)DDInfoQuelle.XML;
                            info.Typ = (int)DDInfoTyp.Pharma;
                            info.Success = bSuccessDatendienstStart;
                            // Status is filled only on failure. On success it keeps whatever
                            // default the new entity has.
                            if (!bSuccessDatendienstStart)
                                info.Status = "Fehler aufgetreten.";
                            en.AddToDatendienstInfo(info);
                            en.SaveChanges();

                            // Second step; the row written after it is typed Aktionen and records
                            // the flag as it stands after this step.
                            bSuccessDatendienstStart = DoAktionenCompare(bSuccessDatendienstStart, result, en);
                            info = new DatendienstInfo();
                            info.Dateiversion = result.DateiVersion;
                            info.Datum = result.DateiDatum_Date;
                            info.Einspieldatum = DateTime.Now;
                            info.Quelle = (int)DDInfoQuelle.XML;
                            info.Typ = (int)DDInfoTyp.Aktionen;
                            info.Success = bSuccessDatendienstStart;
                            if (!bSuccessDatendienstStart)
                                info.Status = "Fehler aufgetreten.";
                            en.AddToDatendienstInfo(info);
                            en.SaveChanges();

                            // Third step; its row is typed Coupon. Because the same flag is handed
                            // on, this row can show success while an earlier row shows failure.
                            bSuccessDatendienstStart = DoSMCompare(bSuccessDatendienstStart, result, en);
                            info = new DatendienstInfo();
                            info.Dateiversion = result.DateiVersion;
                            info.Datum = result.DateiDatum_Date;
                            info.Einspieldatum = DateTime.Now;
                            info.Quelle = (int)DDInfoQuelle.XML;
                            info.Typ = (int)DDInfoTyp.Coupon;
                            info.Success = bSuccessDatendienstStart;
                            if (!bSuccessDatendienstStart)
                                info.Status = "Fehler aufgetreten.";
                            en.AddToDatendienstInfo(info);
                            en.SaveChanges();

                            // Commits the lock, all compare changes and the three info rows
                            // together.
                            transaction.Commit();
                        }
                    }

                    // Exit code 0 means all recorded steps ended successfully. Code 6003 is also
                    // used above when newer data already exists, so callers cannot tell those two
                    // cases apart from the code.
                    if (bSuccessDatendienstStart)
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(6003);
                    }
                }
                catch (Exception ex)
                {
                    // Logging failures are swallowed so that exit code 6004 is still reached for
                    // any exception in this mode.
                    try
                    {
                        Utils.LogWithNewEntities("Fehler beim Einspielen des Datendienstes!\r\n" + ex.ToString() + "\r\n" + ex.StackTrace, (int)LogPrio.ERROR, -1, -1);
                    }
                    catch
                    {
                    }
                    Environment.Exit(6004);
                }
            }
            else if (e.Args.Contains("/ddsyncwawi"))
            {
                // Synchronizes coupons with the configured merchandise-system connection. Unlike
                // the import modes, this branch does not check the argument count.
                try
                {
                    Logging.Start();

                    if (!InitConnectionStrings(false))
                    {
                        Environment.Exit(2);
                    }

                    if (CheckDBVersion_Failed(8001))
                    {
                        return;
                    }

                    using (var en = DT.GetNewEntities())
                    {
                        // The parameters are loaded into the global Fixwerte.Parameter before the
                        // business objects are used. Its CouponingAktiv and ProduktausloesungAktiv
                        // flags are passed to the sync below.
                        Fixwerte.Parameter = BusinessObjectFactory.CreateParameterBO().GetParameter((z) => ExceptionLog.SchreibeMessage("LoadParameter", z));

                        var boCoupon = new CouponBO(en);

                        var con = WaWiConnectionManager.GetCurrentWaWiConnection(true);
                        // No current connection ends the process with code 7001, the same code as
                        // a failed sync.
                        if (con == null)
                            Environment.Exit(7001);

                        bool bOK = false;

                        // Only the AIT2Connection path runs inside a database transaction and
                        // marks the sync with spWawiSynced. The AIT1Connection path calls the same
                        // sync without either step.
                        if (con is DAL.AIT2Connection)
                        {
                            using (var transaction = DT.BeginTransaction(en))
                            {
                                var lstCoupons = boCoupon.GetCoupon();
                                // Init and DeInit bracket the sync. If SyncWawi throws, DeInit is
                                // skipped and the outer catch exits with code 6004.
                                con.Init();
                                bOK = con.SyncWawi(lstCoupons, (int)ExportStatus.Abgelaufen, (int)ExportStatus.AbgelaufenG, (int)ExportStatus.Deaktiviert, (int)ExportStatus.ZuDeaktivieren, Fixwerte.Parameter.CouponingAktiv, Fixwerte.Parameter.ProduktausloesungAktiv);
                                con.DeInit();

                                if (bOK)
                                {
                                    // The stored procedure runs only after a successful sync, but
                                    // the transaction is committed either way.
                                    en.ExecuteStoreCommand("exec spWawiSynced");
                                }

                                transaction.Commit();
                            }
                        }
                        else if (con is DAL.AIT1Connection)
                        {
                            var lstCoupons = boCoupon.GetCoupon();
                            con.Init();
                            bOK = con.SyncWawi(lstCoupons, (int)ExportStatus.Abgelaufen, (int)ExportStatus.AbgelaufenG, (int)ExportStatus.Deaktiviert, (int)ExportStatus.ZuDeaktivieren, Fixwerte.Parameter.CouponingAktiv, Fixwerte.Parameter.ProduktausloesungAktiv);
                            con.DeInit();
                        }
                        else
                        {
                            Environment.Exit(7001);
                        }

                        // In this mode success is exit code 7000 rather than 0, and failure is
                        // 7001.
                        if (bOK)
                        {
                            Environment.Exit(7000);
                        }
                        else
                        {
                            Environment.Exit(7001);
                        }
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        Utils.LogWithNewEntities("Fehler beim Syncen der Coupons mit der Warenwirtschaft!\r\n" + ex.ToString() + "\r\n" + ex.StackTrace, (int)LogPrio.ERROR, -1, -1);
                    }
                    catch
                    {
                    }
                    Environment.Exit(6004);
                }
            }
            else if (e.Args.Contains("/ddpvfull") || e.Args.Contains("/ddpvincr"))
            {
                // Loads a monthly data package given as the second argument. If both switches are
                // present, the full import is chosen, because isFullImport tests /ddpvfull.
                try
                {
                    if (e.Args.Length != 2)
                        Environment.Exit(6001);

                    Logging.Start();

                    // The month in the file name is parsed with a fixed German culture, so the
                    // result does not depend on the machine's regional settings.
                    CultureInfo ci = new CultureInfo("de-DE");
                    bool isFullImport = e.Args.Contains("/ddpvfull");
                    var strFilename = e.Args[1];

                    // The exception log is started here as well, because the parameter and package
                    // loaders below write through ExceptionLog.SchreibeMessage.
                    ExceptionLog.Start();

                    if (!InitConnectionStrings(false))
                        Environment.Exit(2);

                    if (CheckDBVersion_Failed(8001))
                    {
                        return;
                    }

                    Fixwerte.Parameter = BusinessObjectFactory.CreateParameterBO().GetParameter((z) => ExceptionLog.SchreibeMessage("LoadParameter", z));

                    if (isFullImport)
                    {
                        DateTime dt;
                        // Takes the bare file name without its directory, removes every ".zip" and
                        // every full-import prefix, and requires exactly six digits, a year
                        // followed by a month. The result is the first day of that month. Any
                        // other leftover text fails the parse.
                        if (DateTime.TryParseExact(new FileInfo(strFilename).Name.Replace(".zip", "").Replace(Consts.PVPraefix_Daten, ""), "yyyyMM", ci, DateTimeStyles.None, out dt))
                        {
                            using (var context = DT.GetNewEntities())
                            {
                                // A successful full import for a strictly later month blocks this
                                // file. The same month may be imported again.
                                if (context.DatendienstInfo.Any(n => n.Datum > dt && n.Success && n.Typ == (int)DDInfoTyp.PV_Full))
                                {
                                    Environment.Exit(6003);
                                    return;
                                }
                            }

                            // The parsed month is passed on together with the full-import type.
                            DatendienstManager.PVMgmt.InsertPV(strFilename, (s) => ExceptionLog.SchreibeMessage("LoadPV", s), null, (int)DDInfoTyp.PV_Full, dt);
                        }
                        else
                        {
                            // A file name that is not in the expected format ends a full import
                            // with code 6003. The incremental branch uses 6004 for the same case.
                            Environment.Exit(6003);
                            return;
                        }
                    }
                    else
                    {
                        DateTime dt;
                        if (DateTime.TryParseExact(new FileInfo(strFilename).Name.Replace(".zip", "").Replace(Consts.PVPraefix_PV, ""), "yyyyMM", ci, DateTimeStyles.None, out dt))
                        {
                            using (var context = DT.GetNewEntities())
                            {
                                // A successful incremental import for a later month blocks this
                                // file with code 6003.
                                if (context.DatendienstInfo.Any(n => n.Datum > dt && n.Success && n.Typ == (int)DDInfoTyp.PV_Incr))
                                {
                                    Environment.Exit(6003);
                                    return;
                                }

                                // An incremental package needs an exact predecessor. For a file of
                                // March, a successful full or incremental entry dated the first of
                                // February must exist, otherwise the process exits with code 6006.
                                var dtMinus1M = dt.AddMonths(-1);
                                if (!context.DatendienstInfo.Any(n => n.Datum == dtMinus1M && n.Success && (n.Typ == (int)DDInfoTyp.PV_Incr || n.Typ == (int)DDInfoTyp.PV_Full)))
                                {
                                    Environment.Exit(6006);
                                    return;
                                }
                            }

                            // Runs outside the using block, so the checking context is already
                            // disposed when the import starts.
                            DatendienstManager.PVMgmt.InsertPV(strFilename, (s) => ExceptionLog.SchreibeMessage("LoadPV", s), null, (int)DDInfoTyp.PV_Incr, dt);
                        }
                        else
                        {
                            Environment.Exit(6004);
                            return;
                        }
                    }

                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Utils.LogWithNewEntities("Fehler beim Einspielen des Datendienstes!\r\n" + ex.ToString() + "\r\n" + ex.StackTrace, (int)LogPrio.ERROR, -1, -1);
                    }
                    catch
                    {
                    }
                    Environment.Exit(6004);
                }
            }
            else if (e.Args.Contains("/getavsmandantid") || e.Args.Contains("/getavstns"))
            {
                // Read-only switches. They use the interactive connection setup, so a failure
                // shows a message box before exit code 2.
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                MessageBox.Show("AVS-Mandanten-Information: derzeit MandantId " + ViewAccess.GetAVSMandantId_TNS());
                Environment.Exit(0);
            }
            else if (e.Args.Contains("/setavsmandantid") && e.Args.Length == 2)
            {
                // The initial 1 is overwritten by TryParse, which sets 0 when parsing fails. Only
                // the parsed value is ever written.
                int nMID = 1;
                if (int.TryParse(e.Args[1], out nMID))
                {
                    if (!InitConnectionStrings(true))
                        Environment.Exit(2);
                    // A false result from the setter is reported as an empty parameter table and
                    // ends with the dedicated exit code.
                    if (ViewAccess.SetAVSMandantId(nMID))
                    {
                        MessageBox.Show("OK!\r\naktueller Wert: " + ViewAccess.GetAVSMandantId_TNS());
                        Environment.Exit(0);
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                        Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Parameter 2 muss eine Zahl sein!");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_INVALID_ARGS);
                    return;
                }
            }
            else if (e.Args.Contains("/getwawi"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Shows the display text for the merchandise-system type id stored in the
                // database.
                MessageBox.Show("aktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
            }
            else if (e.Args.Contains("/setzentral"))
            {
                // Any argument equal to "0" anywhere in the list switches the setting off.
                // Otherwise it is switched on. For example, "/setzentral 0" stores false, and
                // "/setzentral" alone stores true.
                bool bZentral = !e.Args.Contains("0");
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                if (ViewAccess.SetZentral(bZentral))
                {
                    MessageBox.Show("OK!");
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setwawiait1"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // This switch and the next one pass true as the second argument of SetWaWiTyp,
                // while the three after them pass false. After a successful write, the stored type
                // is read back and displayed.
                if (ViewAccess.SetWaWiTyp((int)Fixwerte.WAWI.LANBETO, true))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setwawiait2"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Same pattern as above with the JALVORA type.
                if (ViewAccess.SetWaWiTyp((int)Fixwerte.WAWI.JALVORA, true))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setwawiavs"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Same pattern with the avs type, this time passing false.
                if (ViewAccess.SetWaWiTyp((int)Fixwerte.WAWI.avs, false))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setwawiapo"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Same pattern with the apo type.
                if (ViewAccess.SetWaWiTyp((int)Fixwerte.WAWI.apo, false))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setwawiunknown"))
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Stores the UNKNOWN type.
                if (ViewAccess.SetWaWiTyp((int)Fixwerte.WAWI.UNKNOWN, false))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/setavstns") && e.Args.Length == 2)
            {
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                if (ViewAccess.SetAVSTNS(e.Args[1]))
                {
                    MessageBox.Show("OK!\r\naktueller Wert: " + ViewAccess.GetAVSMandantId_TNS());
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                    Environment.Exit(Consts.EXITCODE_PARAMETER_TABLE_EMPTY);
                    return;
                }
            }
            else if (e.Args.Contains("/ngenui") || e.Args.Contains("/ngennoui"))
            {
                // Passes the main executable and the listed libraries to the helper. The last
                // argument is true only for /ngenui.
                NGenHelper.DoNGen(new List<string>() { DALFixwerte.MAIN_EXE, 
                    "SelviLia.dll",
                    "AIT2CouponingData.dll",
                    "BLL.dll",
                    "DAL.dll",
                    "ICSharpCode.SharpZipLib.dll",
                    "Ribbon.dll",
                    "TaskDialog.dll",
                    "Vintasoft.Barcode.dll",
                    "WebDAL.dll",
                    "WPFToolkit.dll"
                }, true, true, e.Args.Contains("/ngenui"));
                // Kill ends the process at once, without the normal WPF shutdown.
                Process.GetCurrentProcess().Kill();
            }
            else if (e.Args.Contains("/norm") || e.Args.Contains("/nosplash"))
            {
                // The log and the global handlers are set up before the database is touched, so
                // failures in the steps below are logged.
                ExceptionLog.Start();
                RegisterGlobalExceptionHandler();

                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // CheckDatenbankversion already calls Environment.Exit on each path where it
                // returns false.
                if (!CheckDatenbankversion(8001))
                {
                    Process.GetCurrentProcess().Kill();
                }

                // Programm beenden, falls die Datenbank gerade aktualisiert wird
                CheckIfDBUpgradeActive();

                // alle Themes einfügen
                AddTheme();

                // Main window of this start mode. The splash screen is not created on this path.
                Main win = new Main();

                win.NoSplash = e.Args.Contains("/nosplash");

                int nPermissionProfileId = 0;
                // Starts a background thread that, after two seconds, treats the last argument as
                // a process id and kills that process. With only the switch given, the parse fails
                // and the error is swallowed.
                TryKillOldProc(e);

                // The window must be set before the login is shown and the permissions are
                // applied, since both act on it.
                PermissionManagerUI.MainWindow = win;
                if (nPermissionProfileId != 0)
                    PermissionManagerUI.HideLogin();
                else
                    PermissionManagerUI.ShowLogin();
                PermissionManagerUI.UpdateAllPermissions();

                // ShowDialog blocks until the main window closes. The log is then closed normally,
                // and the process is killed.
                win.ShowDialog();
                ExceptionLog.SchliesseLogNoError();
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                ExceptionLog.Start();
                RegisterGlobalExceptionHandler();

                // Started through the 32-bit executable name: the user is told to use the main
                // executable, and the process ends before any database work.
                if (Process.GetCurrentProcess().ProcessName + ".exe" == DALFixwerte.MAIN_EXE_32)
                {
                    MessageBox.Show(@"Bitte starten Sie die normale Programmversion mittels """ + DALFixwerte.MAIN_EXE + @"""", "Gutschein Clearing");
                    ExceptionLog.SchliesseLogNoError();
                    Process.GetCurrentProcess().Kill();
                }
                bool bCouldStartService = false;

                // The configuration file is looked for next to the entry assembly, named after the
                // running process. For a process named X, that is "X.exe.config".
                string strExeConfig = Process.GetCurrentProcess().ProcessName + ".exe.config";
                if (!File.Exists(GetAssemblyPath() + "\\" + strExeConfig))
                {
                    // When the configuration is missing, SelsaVio.exe in the same directory is
                    // started hidden with /restarts. Exit code 16 reports that it could be
                    // started, and 17 that it could not.
                    if (File.Exists(GetAssemblyPath() + "\\SelsaVio.exe"))
                    {
                        try
                        {
                            Process proc = new Process();
                            proc.StartInfo.FileName = GetAssemblyPath() + "\\SelsaVio.exe";
                            proc.StartInfo.Arguments = "/restarts";
                            proc.StartInfo.CreateNoWindow = true;
                            proc.StartInfo.UseShellExecute = false;
                            proc.Start();
                            bCouldStartService = true;
                        }
                        catch { }
                    }

                    if (bCouldStartService)
                    {
                        MessageBox.Show("Es wurde keine Konfigurationsdatei gefunden. Dies deutet darauf hin, dass das Programm zum ersten Mal gestartet wurde. Es wird im Hintergrund versucht die Serververbindung automatisch zu erkennen, welches in der Regel 15-30 Sekunden dauert.\r\n Bitte starten Sie das Programm danach erneut, oder wenden Sie sich an den Kundendienst!", "Gutschein Clearing");
                        Environment.Exit(16);
                        return;
                    }

                    MessageBox.Show("Es wurde keine Konfigurationsdatei gefunden und die automatische Erkennung des Serverdienstes konnte nicht gestartet werden. Bitte wenden Sie sich an den Kundendienst!", "Gutschein Clearing");
                    Environment.Exit(17);
                    return;
                }

                // Programm beenden, falls die Datenbank gerade aktualisiert wird
                CheckIfDBUpgradeActive();

                // Connection strings are set only after the upgrade check. That check builds its
                // own connection from DT.EntityBuilder and does not need them.
                if (!InitConnectionStrings(true))
                {
                    Environment.Exit(2);
                    return;
                }

                // Unlike the /norm path, a failed version check here ends with exit code 18, if
                // CheckDatenbankversion has not already exited.
                if (!CheckDatenbankversion(8001))
                {
                    Environment.Exit(18);
                    return;
                }

                // With autoClose true, WPF closes the splash screen by itself once the application
                // has loaded. DismissSplashScreen can close it earlier and clears the field under
                // the same lock.
                lock (lckScreen)
                {
                    if (_screen == null)
                    {
                        _screen = new SplashScreen("/Images/AIT2COUPSplash.png");
                        _screen.Show(true);
                    }
                }

                // alle Themes einfügen
                AddTheme();

                //starte das Hauptfenster
                try
                {
                    // After the main window closes, the process waits, pumping messages every 10
                    // ms, until no document-viewer sub-window of this process is open, and then
                    // exits with code 0.
                    Main win = new Main();
                    win.ShowDialog();
                    while (TDocumentViewer.IsSubWindowOpenSameProcess())
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    // Any exception from creating or running the main window is shown in full and
                    // ends the process with code 1.
                    MessageBox.Show(ex.ToString());
                    Environment.Exit(1);
                }
            }
        }

        private void docViewerWindow_Closed(object sender, EventArgs e)
        {
            // Read by the /doc wait loop.
            _bDocViewerClosed = true;
        }

        /// <summary>
        /// Points the AppDomain's configuration file setting at the main executable's name plus
        /// ".config". The value read first is not used afterwards.
        /// </summary>
        private static void SetConfigFileToExe()
        {
            var strConfigFile = System.AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE").ToString();
            System.AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", DALFixwerte.MAIN_EXE + ".config");
        }

        /// <summary>
        /// Fills both ViewAccess connection strings from the entity connection. Any exception is
        /// logged and turns into false. The bool parameter only decides whether the user also sees
        /// a dialog.
        /// </summary>
        private static bool InitConnectionStrings(bool bIsUserInteractive)
        {
            try
            {
                ViewAccess.ConnectionString = DT.EntityBuilder.ProviderConnectionString;

                ViewAccess.ConnectionStringProgAdmin = DT.GetSqlConnectionProgAdmin(ViewAccess.ConnectionString);

                return true;
            }
            catch (Exception ex)
            {
                ExceptionLog.SchreibeFehler(ex);

                if (bIsUserInteractive)
                {
                    MessageBox.Show("Fehler beim Initialisieren der Datenbankverbindung! Bitte wenden Sie sich an den Kundendienst.", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }
        }

        /// <summary>
        /// Compares the database version with the expected version as exact strings, so "08" and
        /// "8" count as different. On a mismatch it ends the process with the given code, so true
        /// is never seen by a caller.
        /// </summary>
        private static bool CheckDBVersion_Failed(int INVALID_DBVERSION)
        {
            if (ViewAccess.GetDBVersion() != DALFixwerte.DBVERSION)
            {
                Environment.Exit(INVALID_DBVERSION);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the company entries where either sync status differs from Identical. With
        /// none left, the incoming flag is returned unchanged. Otherwise the create step runs with
        /// a fresh flag, its collected log text is written with Normal or ERROR priority through
        /// the caller's context, and that fresh flag becomes the result.
        /// </summary>
        private static bool DoUnternehmenCompare(bool bSuccessDatendienstStart, DatendienstManager.DatendienstImportResult result, AIT2COUPEntities en)
        {
            var lstUnternehmen = DatendienstManager.GetComparedUnternehmenList(result);
            lstUnternehmen = lstUnternehmen.Where(n => n.SyncStatus != SyncState.Identical || n.SyncStatusUnternehmenAP != SyncState.Identical).ToList();

            if (lstUnternehmen.Count > 0)
            {
                var bSuccessDatendienstStartBefore = true;
                var logger = new LogWrapper();
                // The LogWrapper supplies the status, progress and log callbacks and gathers their
                // text into ResultString. The text is read after ClearStatus.
                DatendienstManager.CreateUnternehmenImpl(false, ref bSuccessDatendienstStartBefore, logger.GetDlg_ReportStatus(), logger.GetDlg_ReportProgress(), logger.GetDlg_ReportProgressMax(), logger.GetDlg_LogStatus(), logger.GetDlg_LogStatusWithNewContext(), logger.GetDlg_ClearStatus(), lstUnternehmen);
                logger.ClearStatus();

                if (bSuccessDatendienstStartBefore)
                {
                    // A null result text is logged as an empty string, and trailing line breaks
                    // are trimmed so the entry does not end in blank lines.
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.Normal, -1, -1, en, false);
                }
                else
                {
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.ERROR, -1, -1, en, false);
                }

                bSuccessDatendienstStart = bSuccessDatendienstStartBefore;
            }

            return bSuccessDatendienstStart;
        }

        /// <summary>
        /// Same procedure as DoUnternehmenCompare for campaigns, filtered on a single sync status.
        /// </summary>
        private static bool DoAktionenCompare(bool bSuccessDatendienstStart, DatendienstManager.DatendienstImportResult result, AIT2COUPEntities en)
        {
            var lstAktionen = DatendienstManager.GetComparedAktionenList(result);
            lstAktionen = lstAktionen.Where(n => n.SyncStatus != SyncState.Identical).ToList();

            if (lstAktionen.Count > 0)
            {
                var bSuccessDatendienstStartBefore = true;
                var logger = new LogWrapper();
                DatendienstManager.CreateAktionenImpl(false, ref bSuccessDatendienstStartBefore, logger.GetDlg_ReportStatus(), logger.GetDlg_ReportProgress(), logger.GetDlg_ReportProgressMax(), logger.GetDlg_LogStatus(), logger.GetDlg_LogStatusWithNewContext(), logger.GetDlg_ClearStatus(), lstAktionen);
                logger.ClearStatus();

                if (bSuccessDatendienstStartBefore)
                {
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.Normal, -1, -1, en, false);
                }
                else
                {
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.ERROR, -1, -1, en, false);
                }

                bSuccessDatendienstStart = bSuccessDatendienstStartBefore;
            }

            return bSuccessDatendienstStart;
        }

        /// <summary>
        /// Same procedure for coupons. An entry counts as changed when any of its three statuses
        /// (coupon, content or code) differs from Identical.
        /// </summary>
        private static bool DoSMCompare(bool bSuccessDatendienstStart, DatendienstManager.DatendienstImportResult result, AIT2COUPEntities en)
        {
            var lstCoupon = DatendienstManager.GetComparedCouponList(result);
            lstCoupon = lstCoupon.Where(n => n.SyncStatus != SyncState.Identical || n.SyncStatusCouponInhalt != SyncState.Identical || n.SyncStatusCouponCode != SyncState.Identical).ToList();

            if (lstCoupon.Count > 0)
            {
                var bSuccessDatendienstStartBefore = true;
                var logger = new LogWrapper();
                DatendienstManager.CreateCouponImpl(false, ref bSuccessDatendienstStartBefore, logger.GetDlg_ReportStatus(), logger.GetDlg_ReportProgress(), logger.GetDlg_ReportProgressMax(), logger.GetDlg_LogStatus(), logger.GetDlg_LogStatusWithNewContext(), logger.GetDlg_ClearStatus(), lstCoupon);
                logger.ClearStatus();

                if (bSuccessDatendienstStartBefore)
                {
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.Normal, -1, -1, en, false);
                }
                else
                {
                    Utils.LogWithEntities((logger.ResultString ?? "").TrimEnd('\n', '\r'), (int)LogPrio.ERROR, -1, -1, en, false);
                }

                bSuccessDatendienstStart = bSuccessDatendienstStartBefore;
            }

            return bSuccessDatendienstStart;
        }

        /// <summary>
        /// DebuggerNonUserCode makes the debugger step over this method. It compares database
        /// versions first and program versions second, then shows at most one message. It returns
        /// true only when startup may go on.
        /// </summary>
        [DebuggerNonUserCode]
        private static bool CheckDatenbankversion(int INVALID_DBVERSION)
        {
            // When the main executable is missing, "???" stays, new Version throws, and both
            // program versions fall back to 1.0.0.0. They then compare equal and no program-update
            // message appears. A null server value takes the same fallback.
            string strVersion = "???";
            string strUpdatedVersion = "???";

            string strInstallFile = GetAssemblyPath() + "\\" + DALFixwerte.MAIN_EXE;
            if (File.Exists(strInstallFile))
                strVersion = FileVersionInfo.GetVersionInfo(strInstallFile).FileVersion;

            strUpdatedVersion = SPAccess.GetLastProgUpdateInfoFromStore();

            string strDBVersion = ViewAccess.GetDBVersion();

            string strActiveDBNodes = SPAccess.GetActiveDBNodes();

            bool bExitCouponClear = false;

            Version lclVersion;
            Version srvVersion;
            try
            {
                lclVersion = new Version(strVersion);
                srvVersion = new Version(strUpdatedVersion);
            }
            catch
            {
                lclVersion = new Version(1, 0, 0, 0);
                srvVersion = new Version(1, 0, 0, 0);
            }

            // A non-numeric database version makes both numbers 1, so neither database branch
            // below is taken.
            int nLclDBVersion = 0;
            int nSrvDBVersion = 0;
            try
            {
                nLclDBVersion = int.Parse(strDBVersion);
                nSrvDBVersion = int.Parse(DALFixwerte.DBVERSION);
            }
            catch
            {
                nLclDBVersion = 1;
                nSrvDBVersion = 1;
            }

            var strWarningDepotOlder = "";
            var strWarningUpdate = "";
            var strInfoUpdate = "";

            // A database newer than this client expects offers an update and otherwise exits. A
            // database older than the client exits with a warning. Equal database versions with an
            // older local program either recommend an update without forcing it, or, when other
            // nodes are active, only inform the user.
            if (nLclDBVersion > nSrvDBVersion)
            {
                strWarningDepotOlder = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (Client: 5, Server: " + strDBVersion + ").";
                bExitCouponClear = true;
            }
            else if (nLclDBVersion < nSrvDBVersion)
            {
                strWarningUpdate = "Am Server wurde noch nicht die aktuelle Version des Programms eingespielt und Ihr Rechner wurde bereits aktualisiert (Client: 5, Server: " + strDBVersion + "). " +
                    "\r\n\r\nBitte warten Sie, bis der Server aktualisiert wurde, oder wenden Sie sich an den Kundendienst.";
            }
            else if (strUpdatedVersion != null && lclVersion < srvVersion)
            {
                if (String.IsNullOrEmpty(strActiveDBNodes))
                {
                    strWarningDepotOlder = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (von " + strVersion + " auf " + strUpdatedVersion + "). Die Einspielung dieses Updates wird empfohlen!";
                    bExitCouponClear = false;
                }
                else
                {
                    int nIndex;
                    string Singular_oder_Plural = "";
                    // Joins the last pair of node names with " und " and chooses the plural form.
                    // For example, "A, B, C" becomes "A, B und C". A single name, or a list whose
                    // only separator is at position 0, keeps the singular wording.
                    if ((nIndex = strActiveDBNodes.LastIndexOf(", ")) > 0)
                    {
                        strActiveDBNodes = strActiveDBNodes.Substring(0, nIndex) + " und " + strActiveDBNodes.Substring(nIndex + 2);

                        //Ermittle, ob der Text im Singular oder im Plural erscheinen soll.
                        Singular_oder_Plural = "den Rechnern ";

                    }
                    else
                    {
                        Singular_oder_Plural = "dem Rechner ";
                    }
                    strInfoUpdate = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (von " + strVersion + " auf " + strUpdatedVersion + "). Da das Programm derzeit auf " + Singular_oder_Plural + strActiveDBNodes + " läuft, kann jetzt kein Update eingespielt werden.\r\n\r\nSie können jedoch normal mit dem Programm arbeiten und das Update wird später automatisch eingespielt.";
                }
            }

            // Yes runs SelsaVio.exe from the install directory with /start, waits for it, then
            // launches it with /forceupdate without waiting, and exits. No exits only when
            // bExitCouponClear is set. In the recommend-only case, startup continues.
            if (!String.IsNullOrEmpty(strWarningDepotOlder))
            {
                if (MessageBoxResult.Yes == MessageBox.Show(strWarningDepotOlder + "\r\n\r\nMöchten Sie jetzt ein Update der lokalen Programmversion starten" + (bExitCouponClear ? " (andernfalls wird das Programm beendet)" : "") + "?", "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    string strPath = Fixwerte.GetInstallDirectory() + "\\SelsaVio.exe";
                    if (!File.Exists(strPath))
                    {
                        MessageBox.Show("Fehler beim Durchführen des Updates: Dienst nicht gefunden!\r\n\r\n(erwarteter Pfad: \"" + strPath + "\"", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                        Environment.Exit(INVALID_DBVERSION);
                        return false;
                    }
                    else
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = strPath;
                        proc.StartInfo.Arguments = "/start";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();
                        proc.WaitForExit();

                        proc = new Process();
                        proc.StartInfo.FileName = strPath;
                        proc.StartInfo.Arguments = "/forceupdate";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();
                        Environment.Exit(INVALID_DBVERSION);
                        return false;
                    }
                }
                else if (bExitCouponClear)
                {
                    Environment.Exit(INVALID_DBVERSION);
                    return false;
                }
            }
            else
            {
                // A database older than the client always ends the process after the warning. The
                // informational message lets startup continue.
                if (!String.IsNullOrEmpty(strWarningUpdate))
                {
                    MessageBox.Show(strWarningUpdate, "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(INVALID_DBVERSION);
                    return false;
                }
                else if (!String.IsNullOrEmpty(strInfoUpdate))
                {
                    MessageBox.Show(strInfoUpdate, "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            // Reached only when no path above has ended the process.
            return true;
        }

        /// <summary>
        /// Opens a direct SQL connection, runs the cleanup procedure for stale client entries, then
        /// counts ClientAliveSystem nodes matching '%_UPD_%'. In LIKE, "_" matches any single
        /// character, so any Node with at least one character before and after "UPD" counts. Such a
        /// row, or any error, ends the process after a message.
        /// </summary>
        private static void CheckIfDBUpgradeActive()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(DT.EntityBuilder.ProviderConnectionString);

                using (SqlConnection conn = new SqlConnection(builder.ToString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node LIKE '%_UPD_%'";
                        // COUNT(*) comes back as an int, so the direct cast holds.
                        if ((int)cmd.ExecuteScalar() > 0)
                        {
                            ExceptionLog.SchreibeFehler("Die Datenbank wird gerade aktualisiert. Bitte warten Sie einige Minuten, bevor Sie das Programm erneut starten! Sollte dieser Zustand länger andauern, wenden Sie sich bitte an den Kundendienst!");
                            MessageBox.Show("Die Datenbank wird gerade aktualisiert. Bitte warten Sie einige Minuten, bevor Sie das Programm erneut starten! Sollte dieser Zustand länger andauern, wenden Sie sich bitte an den Kundendienst!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                            ExceptionLog.SchliesseLogNoError();
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection errors are treated like an active upgrade: logged, shown and followed
                // by killing the process.
                ExceptionLog.SchreibeFehler("CheckIfDBUpgradeActive", "Fehler beim Verbinden mit der Datenbank! Stellen Sie sicher, dass die Verbindung zum Datenbankserver möglich ist, oder wenden Sie sich an den Kundendienst!", ex);
                MessageBox.Show("Fehler beim Verbinden mit der Datenbank! Stellen Sie sicher, dass die Verbindung zum Datenbankserver möglich ist, oder wenden Sie sich an den Kundendienst!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                ExceptionLog.SchliesseLogNoError();
                Process.GetCurrentProcess().Kill();
            }
        }

        public static string GetAssemblyPath()
        {
            // Directory of the entry executable. The configuration, helper and version checks
            // above build their file paths on it.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        #region UnhandledException
        /// <summary>
        /// Called only by the /norm, /nosplash and default start paths. The other switch modes rely
        /// on their own try/catch blocks instead.
        /// </summary>
        private void RegisterGlobalExceptionHandler()
        {
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Merges the generic theme from the SelviLia assembly into the application resources. Both
        /// UI paths do this before creating Main, so its styles resolve.
        /// </summary>
        private void AddTheme()
        {
            var rsrc = new ResourceDictionary();
            rsrc.Source = new Uri("pack://application:,,,/SelviLia;component/Themes/Generic.xaml");
            Resources.MergedDictionaries.Add(rsrc);
        }

        private static void TryKillOldProc(StartupEventArgs e)
        {
            // Runs on its own thread so the two-second wait does not hold up the login and main
            // window. A missing or non-numeric last argument, or a process that is already gone,
            // is swallowed.
            var bwKill = new System.Threading.Thread(() =>
            {
                try
                {
                    Thread.Sleep(2000);
                    Process killMe = Process.GetProcessById(int.Parse(e.Args.Last()));
                    killMe.Kill();
                    killMe.Close();
                }
                catch { }
            });

            bwKill.Start2("TryKillOldProc");
        }

        /// <summary>Schließt den Splashscreen, so dass das Hauptfenster wieder im Vordergrund hingeholt werden kann.</summary>
        /// <param name="nInSeconds">gibt die Wartezeit an, bevor der Splashscreen geschlossen wird</param>
        public void DismissSplashScreen(int nInSeconds)
        {
            // Close fades the splash screen over the given number of seconds, and its exceptions
            // are ignored. Clearing the field makes later calls do nothing.
            lock (lckScreen)
            {
                if (_screen != null)
                {
                    try
                    {
                        _screen.Close(TimeSpan.FromSeconds(nInSeconds));
                    }
                    catch { }
                    _screen = null;
                }
            }
        }

        /// <summary>
        /// Behandelt unbehandelte Ausnahmen, die von der Anwendung geworfen werden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only real Exception objects get the dialog. Anything else is logged with the sender
            // and object types, and the process is killed.
            if (e != null && e.ExceptionObject is Exception)
            {
                ShowException(e.ExceptionObject as Exception, "CurrentDomain");
            }
            else
            {
                ExceptionLog.SchreibeFehler("Unbekannter CurrentDomain-Fehler von Objekt [" + (sender == null ? "null" : sender.GetType().ToString()) + "] aufgetreten (Fehlerobjekt [" + (e == null || e.ExceptionObject == null ? "null" : e.ExceptionObject.GetType().ToString()) + "])!");
                ExceptionLog.SchliesseLogNoError();
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Behandelt unbehandelte Ausnahmen, die von der Oberfläche geworfen werden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //prüfe auf die .net bekannten Ausnahmen aus der Image-Komponente
            if (e != null && e.Exception != null && e.Exception.Message != null)
            {
                // Matching is by substring, in both the German and English message texts. A
                // matching exception is marked handled and ignored without logging or a dialog.
                if (e.Exception.Message.Contains("Der angebene Teil ist nicht im Paket vorhanden.")
                    || e.Exception.Message.Contains("Specified part does not exist in the package.")
                    || e.Exception.Message.Contains("Es wurde keine passende Imagingkomponente") // das hier ist von der .net-Exception mit falschem Encoding!
                    || e.Exception.Message.Contains("No imaging component suitable")
                    || e.Exception.Message.Contains("The Application object is being shut down")
                    || e.Exception.Message.Contains("Das Anwendungsobjekt wird beendet")
                    )
                {
                    //das sind diese komischen Exceptions, die immer auftreten (auch bei MS)
                    e.Handled = true;
                    return;
                }
            }

            if (e != null && e.Exception != null)
            {
                // ShowException may end the process. If the user chooses to continue, it returns
                // here.
                ShowException(e.Exception, "Dispatcher");
            }
            else
            {
                ExceptionLog.SchreibeFehler("Unbekannter Dispatcher-Fehler von Objekt [" + (sender == null ? "null" : sender.GetType().ToString()) + "] aufgetreten!");
                ExceptionLog.SchliesseLogNoError();
                Process.GetCurrentProcess().Kill();
            }

            // Marking the exception handled keeps the dispatcher running after the user chose to
            // continue.
            e.Handled = true;
        }

        /// <summary>Zeigt den MessageBox-Dialog bevor das Programm terminiert wird.</summary>
        /// <param name="e">Exception</param>
        /// <param name="quelle">Ereignisquelle: z.B. 'CurrentDomain' oder 'Dispatcher'</param>
        private static void ShowException(Exception e, string quelle)
        {
            // The full exception is logged before anything is shown, so it is recorded even if no
            // dialog can be displayed.
            ExceptionLog.SchreibeFehler(e);

            var strMessage = "Eine unbehandelte Ausnahme ist aufgetreten (Quelle: " + quelle + "), wollen Sie das Programm beenden?" +
               "\r\n\r\nAusnahme-Text: " + e.Message;
            // Appends each inner exception's message in order. An exception with two nested inner
            // exceptions gives one text line and two detail sections.
            for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                strMessage += "\r\n\r\nAusnahme-Details: " + innerException.Message;
            }

            try
            {
                // Invoke on the current thread's dispatcher runs the dialog synchronously. A
                // SqlException always ends the process with code 15000, shown once thanks to
                // bInShowDBException. Other exceptions end it only if the user answers Yes.
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        if (e is System.Data.SqlClient.SqlException)
                        {
                            if (bInShowDBException)
                                return;
                            bInShowDBException = true;

                            TMessageBox.Show("Es ist ein Datenbankproblem aufgetreten. Das Programm muss beendet werden!", MessageBoxImage.Hand, true);
                            ExceptionLog.SchliesseLogNoError();
                            Environment.Exit(15000);
                            return;
                        }

                        if (TMessageBox.Show(strMessage, "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Hand, true) == MessageBoxResult.Yes)
                        {
                            ExceptionLog.SchliesseLogNoError();
                            Process.GetCurrentProcess().Kill();
                        }
                    }));
            }
            catch (Exception)
            {
                // If the custom message box throws, the standard MessageBox is used, with Yes as
                // the default answer. Database errors here exit with code 15001 and skip the
                // once-only guard.
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        if (e is System.Data.SqlClient.SqlException)
                        {
                            System.Windows.MessageBox.Show("Es ist ein Datenbankproblem aufgetreten. Das Programm muss beendet werden!", "Gutschein Clearing", MessageBoxButton.OK, MessageBoxImage.Hand);
                            ExceptionLog.SchliesseLogNoError();
                            Environment.Exit(15001);
                            return;
                        }

                        if (MessageBox.Show(strMessage, "Gutschein Clearing", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            ExceptionLog.SchliesseLogNoError();
                            Process.GetCurrentProcess().Kill();
                        }
                    }));
            }
        }

        private void TGridViewRowPresenter_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        #endregion
    }
}
