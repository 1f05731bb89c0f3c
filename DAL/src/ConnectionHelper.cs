/*
 * Holds two static helpers: a coupon filter used for synchronisation and a routine that chooses
 * the folder the connect executable is started from. When the application path contains a
 * parenthesis, PrepareConnectExe copies the executable and its companion DLLs into a temp
 * subfolder named after the executable's file version. It deletes matching older folders and
 * returns the copy's folder only if every file is present; otherwise it returns the application
 * folder. AVSConnection builds every process start path from this result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;

using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DAL
{
    public static class AnyConnectionHelper
    {
        /// <summary>
        /// Type of the log callback held by AVSConnection.SchreibeLog.
        /// </summary>
        public delegate void dlgSchreibeLog(string sMessage);

        /// <summary>
        /// Keeps coupons whose BisKulanzOrBis is today or later and whose ExportStatus matches none
        /// of the four given values, sorted by Bezeichnung. Example: with iDeaktiviert 3, a coupon
        /// with status 3 is dropped even if it is still valid. A coupon ending today is kept,
        /// because the comparison is against today's date at midnight.
        /// </summary>
        public static List<Coupon> FilterCouponsForSync(List<Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren)
        {
            lst2Sync = lst2Sync.Where(n => n.BisKulanzOrBis >= DateTime.Now.Date).ToList();
            lst2Sync = lst2Sync.Where(n => 
                n.ExportStatus != iAbgelaufen && 
                n.ExportStatus != iAbgelaufenG &&
                n.ExportStatus != iDeaktiviert &&
                n.ExportStatus != iZuDeaktivieren
                ).ToList();
            lst2Sync = lst2Sync.Where(n => n.BisKulanzOrBis >= DateTime.Now.Date).ToList();

            lst2Sync = lst2Sync.OrderBy(n => n.Bezeichnung).ToList();
            return lst2Sync;
        }
    }

    /// <summary>
    /// Helferklasse zur Sicherstellung, dass das ConnectTool in einem eigenen Dateiordner läuft, welcher einmalig pro Version bereitgestellt wird.
    /// Somit werden auch mehrnutzer-installationen sichergestellt.
    /// </summary>
    public static class OracleConnectionHelper
    {
        /// <summary>
        /// Der ermittelte Dateipfad der Anwendung.
        /// </summary>
        public static string PrepareConnectExe()
        {            
            string sPath = GetAssemblyPath();

            // Only a path containing "(" or ")" triggers the copy; any other path is returned
            // unchanged.
            if (sPath.Contains("(") || sPath.Contains(")"))
            {
                string sPathTmp = System.IO.Path.GetTempPath();                
                // The version of the executable in the application folder is appended to the
                // prefix. Each executable version therefore gets one folder, which is reused while
                // the version stays the same.
                string sBuildDateTimeTmp = System.Diagnostics.FileVersionInfo.GetVersionInfo(sPath + "\\" + DALFixwerte.CONNECT_EXE).FileVersion;
                string sPathPraefixTmp = DALFixwerte.CONNECTPRAEFIX + sBuildDateTimeTmp;
                string sConnectPath = System.IO.Path.Combine(sPathTmp, sPathPraefixTmp);

                if (!System.IO.Directory.Exists(sConnectPath))
                    System.IO.Directory.CreateDirectory(sConnectPath);

                List<string> lstDlls = new List<string>();
                lstDlls.Add(DALFixwerte.CONNECT_EXE);
                lstDlls.Add(DALFixwerte.DLL_DATA);
                lstDlls.Add(DALFixwerte.DLL_BLL);
                lstDlls.Add(DALFixwerte.DLL_DAL);
                lstDlls.Add(DALFixwerte.DLL_SHARPZIP);
                lstDlls.Add(DALFixwerte.DLL_WEBDAL);

                foreach (string sFileExisting in lstDlls)
                {
                    try
                    {
                        // Deletes every subfolder of the temp folder whose name equals one of the
                        // listed file names, except the target folder. Errors while listing or
                        // deleting are logged and skipped.
                        string[] sDirExisting = Directory.GetDirectories(sPathTmp, sFileExisting).Where(n => n.ToLower() != sConnectPath.ToLower()).ToArray();
                        foreach(string sDir in sDirExisting)
                        {
                            try
                            {
                                Directory.Delete(sDir, true);
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteError("Fehler beim Bereinigen der Connect-Folder ... {" + sFileExisting + "}" + ex.ToString());
                            }
                        }
                    }
                    catch (Exception exEnum)
                    {
                        Logging.WriteError("Fehler beim Aufzählen der Connect-Folder ... {" + sFileExisting + "}" + exEnum.ToString());
                    }
                }

                foreach (string sFile in lstDlls)
                {
                    try
                    {
                        // Files already present are kept, so a copy that failed partway is
                        // completed on a later call without overwriting.
                        if (!File.Exists(sConnectPath + "\\" + sFile))
                            File.Copy(sPath + "\\" + sFile, sConnectPath + "\\" + sFile);
                    }
                    catch (Exception ex2)
                    {
                        Logging.WriteError("Fehler beim Kopieren der Dateien in den Connect-Folder ... {" + sFile + "}" + ex2.ToString());
                    }
                }

                // If any file is still missing, the application folder is used instead of a
                // partial copy.
                foreach (string sFile in lstDlls)
                {
                    if (!File.Exists(sConnectPath + "\\" + sFile))
                    {
                        return sPath;
                    }
                }

                return sConnectPath;
            }
            else
                return sPath;
        }

        /// <summary>
        /// Folder of the entry assembly, the started program's executable.
        /// </summary>
        static public string GetAssemblyPath()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
    }
}
