/*
 * Runs each query against the stock and sales system in a separate helper executable and collects
 * its answer from named shared memory, polling until data arrives, the helper exits or a retry
 * budget runs out. Init starts one long-lived helper and stores its process id in a static field
 * that every instance shares. GetPositionData talks to that helper through a memory block named
 * after that id: it writes one request, feeds product numbers one at a time through a second
 * block, then collects a stream of result records until an end record arrives. The master-data,
 * IO-driver, test and export calls each start a short-lived helper of their own and only wait for
 * its result or exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Windows;
using DAL.WaWi;
using VelroLin;
using static VelroLin.SharedMemInterop;
using SharedMemory = VelroLin.SharedMemInterop;
using VelroLinInterop;
using System.Diagnostics;
using System.Threading;


namespace DAL
{
    /// <summary>
    /// Bridge to the stock and sales system: every query runs in a separate
    /// VelroLin.exe and results come back through named shared memory, so this class
    /// only starts processes, polls and copies results.
    /// </summary>
    public class AIT1Connection : IAnyConnection, IDisposable
    {
        /// <summary>
        /// Appended to LOGACTION, so every log line from this class uses the category
        /// "AIT2COUPConnect.AIT1".
        /// </summary>
        private const string LOGACTIONSUFFIX = ".AIT1";
        private const string LOGACTION = "AIT2COUPConnect";

        public static object AIT1_lck = new object();

#region Constants
        /// <summary>
        /// Base name of every shared memory block used here; the other calls append "Stammdaten",
        /// "IODrivers" or "PZN" to it so their blocks stay apart.
        /// </summary>
        private const string SHAREDMEMORYNAME = "AIT2COUPConnect";
        /// <summary>
        /// Process id of the long-running helper started by Init, or -1 when none is known. It is
        /// static, so all instances share one helper, and GetPositionData builds its memory name
        /// from it.
        /// </summary>
        public static int CommProc_PId = -1;
        
#endregion
        /// <summary>
        /// Gibt true zurück, wenn der angegebene AIT1TNS TNS:Parameter gefunden werden konnte.
        /// </summary>
        /// <param name="AIT1TNS">"ait" - das ist der Wert des ait tnsnames Parameterwert.</param>
        /// <returns></returns>
        public static bool TestAIT1(string AIT1TNS)
        {
            // Waits for the helper with no timeout, so the caller blocks for as long as the test
            // run takes.
            Process oProc = new Process();
            oProc.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\VelroLin.exe";
            oProc.StartInfo.Arguments = "/testAIT.1 " + AIT1TNS;
            oProc.StartInfo.CreateNoWindow = true;
            oProc.StartInfo.UseShellExecute = false;
            oProc.Start();
            oProc.WaitForExit();

            // The only success signal is exit code 60; any other code, including a crash, gives
            // false.
            return oProc.ExitCode == 60;
        }

        /// <summary>
        /// Plain value holder filled field by field from CInterOpDataIODrivers. GetIODrivers
        /// returns an instance with every property at its default when no data arrived.
        /// </summary>
        public class AIT1IODrivers
        {
            public string Driver { get; set; }
            public decimal CLID { get; set; }
            public string ConnectedTo_Node { get; set; }
            public string ConnectedTo_Driver { get; set; }
            public string ConnectedTo_CLID { get; set; }
            public decimal Speed { get; set; }
            public decimal Databits { get; set; }
            public decimal Parity { get; set; }
            public decimal Stopbits { get; set; }
            public decimal Handshake { get; set; }

            public override string ToString()
            {
                return "AIT1IODrivers: Driver: " + Driver + ", CLID: " + CLID.ToString() + ", ConnTo_Node: " + ConnectedTo_Node + ", ConnTo_Driver: " + ConnectedTo_Driver + ", ConnTo_CLID: " + ConnectedTo_CLID + ", Speed: " + Speed.ToString() + ", Databits: " + Databits.ToString() + ", Parity: " + Parity.ToString() + ", Stopbits: " + Stopbits.ToString() + ", Handshake: " + Handshake.ToString();
            }
        };


        public const string AIT1TNS = "ait";
        /// <summary>
        /// Prefix for the per-call memory names in GetStammdaten and GetIODrivers, which add a tag
        /// and the current process id.
        /// </summary>
        public const string SHAREDMEMORY_GUID = "83A466E5-E720-4291-BD0F-C95AF8A2245C";
        /// <summary>
        /// Prefix for the request block in GetPositionData, which adds the helper's process id.
        /// </summary>
        public const string SHAREDMEMORY_GUID_POSITION = "FD08F828-59E6-43BF-B3A8-3FB02DD918C3";

        OleDbConnection _conn = new OleDbConnection();

        public AIT1Connection() { }

        public void Init()
        {
            Init(true);
        }

        /// <summary>
        /// Set when Init starts a helper and cleared when a request finishes or fails; while set,
        /// GetPositionData polls a busy helper every 500 ms instead of every 100 ms.
        /// </summary>
        bool bCommProcStartedRecently = false;
        public void Init(bool bDoRecurse)
        {
            // Der CommProc bekommt als 1. Parameter die PID des Hautpprozesses!
            if (!IsCommProcRunning())
            {
                Process oProc = new Process();
                oProc.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\VelroLin.exe";
                // The helper gets this process's id as its first argument, followed by the fixed
                // value 30.
                oProc.StartInfo.Arguments = "/starthelper " + Process.GetCurrentProcess().Id.ToString() + " 30";
                oProc.StartInfo.CreateNoWindow = true;
                oProc.StartInfo.UseShellExecute = false;
                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Starte \"Connect-Prozess\" von File: " + oProc.StartInfo.FileName + " " + oProc.StartInfo.Arguments);
                oProc.Start();
                // Stored before the recursive call so IsCommProcRunning can see the helper that
                // was just started.
                CommProc_PId = oProc.Id;
                // The second pass starts another helper only if the one just started is already
                // gone; passing false limits this to one extra attempt.
                if (bDoRecurse) Init(false);
                bCommProcStartedRecently = true;
            }
        }

        /// <summary>
        /// Returns true only when a helper id is stored and that process has not exited. If the
        /// lookup throws, for example because the process no longer exists, the stored id is reset
        /// to -1 so the next Init starts a new helper.
        /// </summary>
        private static bool IsCommProcRunning()
        {
            bool bValue = false;

            try
            {
                if (CommProc_PId != -1)
                {
                    Process other = Process.GetProcessById(CommProc_PId);
                    if (other != null)
                    {
                        if (!other.HasExited) bValue = true;
                        other.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                CommProc_PId = -1;
                bValue = false;
            }

            return bValue;
        }


        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }



        public static object obj_lck_Stammdaten = new object();
        /// <summary>
        /// Shares obj_lck_Stammdaten with GetIODrivers, so the two calls never run at the same time
        /// in this process.
        /// </summary>
        public AnyStammData GetStammdaten()
        {
            var ret = new AnyStammData();

            lock (obj_lck_Stammdaten)
            {
                // Adding the process id keeps two host processes from sharing one block.
                var strTMP_SharedMem_GUID_Position = SHAREDMEMORY_GUID + "_" + "AIT1Stammdaten" + "_" + Process.GetCurrentProcess().Id.ToString();

                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Öffne SharedMemory: " + SHAREDMEMORYNAME + "Stammdaten, " + strTMP_SharedMem_GUID_Position);
                // The block is created here before the helper starts, so it already exists when
                // the helper writes its answer.
                using (var sharedMem = new CSharedMem<CInterOpDataStammdaten>(SHAREDMEMORYNAME + "Stammdaten", strTMP_SharedMem_GUID_Position, true))
                {
                    CInterOpDataStammdaten oData;

                    Process oProc = new Process();
                    oProc.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\VelroLin.exe";
                    oProc.StartInfo.Arguments = "/getait1stammdaten " + strTMP_SharedMem_GUID_Position + " " + AIT1TNS;
                    oProc.StartInfo.CreateNoWindow = true;
                    oProc.StartInfo.UseShellExecute = false;
                    oProc.Start();

                    // Polls up to 30 times, 500 ms apart, so about 15 seconds at most. HasExited
                    // is read before Read, so one last read still happens after the helper has
                    // quit and an answer written just before exit is not lost.
                    for (int nLoopNum = 0; nLoopNum < 30; nLoopNum++)
                    {
                        bool bExited = oProc.HasExited;
                        if (sharedMem.Read(out oData))
                        {
                            // A flag value of 1 means the helper has filled the record; anything
                            // else counts as not ready yet.
                            if (oData.m_nIsNotEmpty == 1)
                            {
                                return new AnyStammData() {
                                    IDF = oData.m_strIDF,
                                    User = oData.m_strUsername,
                                    Password = oData.m_strKennwort
                                };
                            }
                        }
                        if (bExited) break;
                        Thread.Sleep(500);
                    }
                }
            }

            // Reached on timeout or when the helper exits without writing; the caller gets an
            // AnyStammData with all defaults.
            return ret;
        }
       
        /// <summary>
        /// Same create-block, start-helper, poll pattern as GetStammdaten, with its own block name
        /// and command.
        /// </summary>
        public AIT1IODrivers GetIODrivers()
        {
            var ret = new AIT1IODrivers();

            lock (obj_lck_Stammdaten)
            {
                var strTMP_SharedMem_GUID_Position = SHAREDMEMORY_GUID + "_" + "IODrivers" + "_" + Process.GetCurrentProcess().Id.ToString();

                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Öffne SharedMemory: " + SHAREDMEMORYNAME + "IODrivers, " + strTMP_SharedMem_GUID_Position);
                using (var sharedMem = new CSharedMem<CInterOpDataIODrivers>(SHAREDMEMORYNAME + "IODrivers", strTMP_SharedMem_GUID_Position, true))
                {
                    CInterOpDataIODrivers oData;

                    Process oProc = new Process();
                    oProc.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\VelroLin.exe";
                    oProc.StartInfo.Arguments = "/getait1iodrivers " + strTMP_SharedMem_GUID_Position + " " + AIT1TNS;
                    oProc.StartInfo.CreateNoWindow = true;
                    oProc.StartInfo.UseShellExecute = false;
                    oProc.Start();

                    for (int nLoopNum = 0; nLoopNum < 30; nLoopNum++)
                    {
                        bool bExited = oProc.HasExited;
                        if (sharedMem.Read(out oData))
                        {
                            if (oData.m_nIsNotEmpty == 1)
                            {
                                return new AIT1IODrivers()
                                {
                                    Driver = oData.m_strDriver,
                                    CLID = oData.m_CLID,
                                    ConnectedTo_Node = oData.m_ConnectedTo_Node,
                                    ConnectedTo_Driver = oData.m_ConnectedTo_Driver,
                                    ConnectedTo_CLID = oData.m_ConnectedTo_CLID,
                                    Speed = oData.m_Speed,
                                    Databits = oData.m_Databits,
                                    Parity = oData.m_Parity,
                                    Stopbits = oData.m_Stopbits,
                                    Handshake = oData.m_Handshake
                                };
                            }
                        }
                        if (bExited) break;
                        Thread.Sleep(500);
                    }
                }
            }

            return ret;
        }

        public static object obj_lck = new object();
        public bool GetPositionData(AnyParamData data)
        {
            lock (obj_lck)
            {
                // The name depends on CommProc_PId, so Init must have started the helper first;
                // otherwise the name ends in "_-1".
                var strTMP_SharedMem_GUID_Position = SHAREDMEMORY_GUID_POSITION + "_" + CommProc_PId.ToString();

                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Öffne SharedMemory: " + SHAREDMEMORYNAME + ", " + strTMP_SharedMem_GUID_Position);
                using (var sharedMem = new CSharedMem<CInterOpDataRezept>(SHAREDMEMORYNAME, strTMP_SharedMem_GUID_Position, true))
                {
                    CInterOpDataRezept input = SharedMemory.CreateCInterOpData();

                    CInterOpDataRezept tmpData;
                    // Prüfen ob SharedMemory unbenutzt ist:
                    for(int nCntWhile = 0; nCntWhile < 50; nCntWhile++)
                    {
                        if (!sharedMem.Read(out tmpData) || tmpData.m_nIsNotEmpty == 0) break;

                        if(tmpData.m_nIsNotEmpty != 0)
                        {
                            if (tmpData.m_nIsNotEmpty == 1)
                            {
                                DateTime dtTimestamp = tmpData.m_dt_Timestamp;
                                if (dtTimestamp < DateTime.Now.AddSeconds(-15))
                                {
                                    input = SharedMemory.CreateCInterOpData();
                                    input = SharedMemConnectHelper.Cleanup(input, sharedMem);
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "SharedMemory Cleaned!");
                                }
                            }

                            Thread.Sleep(150);
                        }
                    }

                    // Starts from a fresh record so nothing from the wait loop above is carried
                    // into the request.
                    input = SharedMemory.CreateCInterOpData();
                    input.m_nType = (int)CInterOpDataRezept.EnumInterOp.RechnungSuchen;
                    input.m_dtDatumVon = data.IN_Date_Von;
                    input.m_dtDatumBis = data.IN_Date_Bis;
                    input.IN_PZN_Beigabe = data.IN_PZN_Beigabe;
                    input.IN_PZN_Bonus = data.IN_PZN_Bonus;
                    input.IN_PZN_Coupon = data.IN_PZN_Coupon;
                    input.m_nMandantId = data.IN_MandantID;
                    input.m_TNS = data.IN_TNS;
                    // Tells the helper how many product numbers will follow through the "PZN"
                    // block.
                    input.m_nProdukte = data.IN_PZN_Inhalte.Count;

                    if (sharedMem.Write(input))
                    {
                        if (data.IN_PZN_Inhalte.Count > 0)
                        {

                            using (var sharedMemPZN = new CSharedMem<CInterOpDataPZN>(SHAREDMEMORYNAME + "PZN", strTMP_SharedMem_GUID_Position, true))
                            {
                                                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "PZNs: " + data.IN_PZN_Inhalte.Count.ToString());
                                int n = 0;
                                foreach (string item in data.IN_PZN_Inhalte)
                                {
                                    CInterOpDataPZN input2 = SharedMemory.CreateCInterOpDataPZN();
                                    // Type 9 marks a product-number record; the main loop below
                                    // also treats type 9 in the request block as work still
                                    // running.
                                    input2.m_nType = 9;
                                    input2.PZN = item;
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "WriteAndWaitOnRead PZN " + (++n).ToString() + " " + item);
                                    // Each number is handed over with a write that waits for the
                                    // helper to read it. The loop allows 1000 tries, but once a
                                    // failed try has nLoop2 above 10 the whole call returns false,
                                    // so each number gets 12 tries at most (0 to 11).
                                    for (int nLoop2 = 0; nLoop2 < 1000; nLoop2++)
                                    {
                                        if (sharedMemPZN.WriteAndWaitOnRead(input2))
                                        {
                                            Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "PZN Read");
                                            break;
                                        }
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "PZN NOT Read - after TRY " + nLoop2.ToString());
                                        if (nLoop2 > 10) return false;
                                    }
                                }
                            }
                        }
                        // Counts how many times the main budget has been extended, at most 3,
                        // while the helper is still alive.
                        int nLoopSubWhile = 0;
                        // GUID of the last result record taken; the helper can leave the same
                        // record in place across several polls.
                        string sLastGUID = "";
                        // LfdNr of the last success record, used only to log a warning when
                        // exactly one number was skipped.
                        int m_LfdNr_Success = 0;
                        // Main poll loop: each new success record (type 11 or 12) resets nLoopMain to
                        // 0, so the 3000-iteration budget counts idle polls since the last record,
                        // not total time.
                        for (int nLoopMain = 0; nLoopMain < 3000; nLoopMain++)
                        {
                            bool canReadData = sharedMem.Read(out tmpData);
                            if (canReadData && tmpData.m_nIsNotEmpty != 0)
                            {
                                if (tmpData.m_nType == (int)CInterOpDataRezept.EnumInterOp.DataFound || tmpData.m_nType == (int)CInterOpDataRezept.EnumInterOp.DataFoundReadEnd)                                // Lesbar und hat Success-Daten
                                {
                                    // The warning fires when the new LfdNr is exactly 2 above the
                                    // last, e.g. last 3 and now 5. Because the start value is 0, a
                                    // first record with LfdNr 2 also fires it. Either way the
                                    // record is still taken.
                                    if (m_LfdNr_Success == tmpData.LfdNr - 2)
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Success warn! {Type: " + tmpData.m_nType.ToString() + ", " + tmpData.m_str_GUID + ", " + tmpData.LfdNr.ToString() + "} \r\n" + tmpData.m_strMessage);
                                    }
                                    else
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Success! {Type: " + tmpData.m_nType.ToString() + ", " + tmpData.m_str_GUID + ", " + tmpData.LfdNr.ToString() + "} \r\n" + tmpData.m_strMessage);
                                    }

                                    m_LfdNr_Success = tmpData.LfdNr;

                                    if (data.OUT_Data == null) data.OUT_Data = new List<AnyLineData>();

                                    // A record whose GUID was already taken is skipped after a 20
                                    // ms pause; it uses up the budget because nLoopMain is not
                                    // reset here.
                                    if (sLastGUID == tmpData.m_str_GUID)
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Keine neuen Daten...");
                                        Thread.Sleep(20);
                                        continue;
                                    }
                                    sLastGUID = tmpData.m_str_GUID;
                                    nLoopMain = 0;

                                    // A record with this message moves the GUID on and may end the
                                    // stream, but adds no line to the result.
                                    if(tmpData.m_strMessage != "Keine Daten gefunden!")
                                    {
                                        data.OUT_Data.Add(new AIT1LineData() 
                                        { 
                                            Datum = tmpData.m_dtDatum,
                                            Menge = tmpData.Menge,
                                            PZN = Coupon.PadPZN(tmpData.PZN),
                                            LfdNr = tmpData.LfdNr,
                                            Count = tmpData.Count,
                                            VorgangNrPrintable = tmpData.VorgangNrPrintable,
                                            VorgangNr = tmpData.VorgangNr,
                                            VorgangPosNr = tmpData.VorgangPosNr
                                        });
                                    }

                                    if (tmpData.m_nType == (int)CInterOpDataRezept.EnumInterOp.DataFoundReadEnd)
                                    {
                                        input = SharedMemConnectHelper.Cleanup(input, sharedMem);
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "SharedMemory cleaned after end!");
                                        bCommProcStartedRecently = false;

                                        // Consistency check: LfdNr is treated as zero-based, so
                                        // records 0 to 4 give a maximum of 4 and an expected count
                                        // of 5. All five non-empty lines give 5 == 5, and the
                                        // first line's Count must also equal 5. With no lines at
                                        // all both numbers are 0 and the call returns true.
                                        int nCountFine = data.OUT_Data.Count(n => !n.IsEmpty);
                                        int nExpectedCount = 0;
                                        if (data.OUT_Data.Count > 0) nExpectedCount = data.OUT_Data.Max(n => n.LfdNr) + 1;

                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Konsistenzprüfung: Count: " + nCountFine.ToString() + " Max: " + nExpectedCount.ToString());

                                        if (nCountFine == nExpectedCount)
                                        {
                                            if(data.OUT_Data.Count == 0 || data.OUT_Data.First().Count == nCountFine)
                                                return true;
                                        }

                                        // Any mismatch in count or numbering returns false, even
                                        // though the lines already added stay in data.OUT_Data.
                                        return false;
                                    }
                                    continue;
                                }
                            }
                            if (canReadData && tmpData.m_nIsNotEmpty != 0)
                            {
                                // The block still holds the request, or a type 9 record, so the
                                // helper has not answered yet.
                                if (tmpData.m_nType == (int)CInterOpDataRezept.EnumInterOp.RechnungSuchen || tmpData.m_nType == 9)              // Lesbar, nicht leer und kein Success, dann ist es noch am verarbeiten.
                                {
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Abfrage läuft noch ... {" + tmpData.m_nType.ToString() + "," + tmpData.m_nIsNotEmpty.ToString() + ", " + canReadData.ToString() + ", " + (bCommProcStartedRecently).ToString() + ", " + nLoopMain.ToString() + ", " + nLoopSubWhile.ToString() + "}");
                                    // Bei AIT 1 dauert es eine ganze Weile, die Daten IODRIVERS aus der DB zu holen,
                                    // daher wird nach einem frischen Start länger gewartet.
                                    if (bCommProcStartedRecently)
                                    {
                                        Thread.Sleep(500);
                                    }
                                    else
                                    {
                                        Thread.Sleep(100);
                                    }

                                    // On the last poll of a round the budget is renewed while the
                                    // helper is still running, up to 3 times, giving at most four
                                    // rounds. At 100 ms per poll a round lasts about five minutes,
                                    // and five times that while bCommProcStartedRecently is set.
                                    if (nLoopMain + 1 == 3000)
                                    {
                                        if(nLoopSubWhile < 3 && IsCommProcRunning())
                                        {
                                            nLoopMain = 0;
                                            nLoopSubWhile++;
                                            continue;
                                        }
                                    }
                                    continue;
                                }
                            }
                            // Unreadable, empty or unknown record types are logged and polled
                            // again after 250 ms; these polls also use up the budget.
                            Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Error  - unerwarteter Response-Typ: {" + tmpData.m_nType.ToString() + "," + tmpData.m_nIsNotEmpty.ToString() + ", " + canReadData.ToString() + "}");
                            Thread.Sleep(250);
                        }
                    }
                    else
                    {
                        // The request could not be written; after a short pause the method falls
                        // through and returns false.
                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "No Data Available!");
                        Thread.Sleep(500);
                    }
                }
            }

            // Reached on write failure or when the polling budget runs out.
            bCommProcStartedRecently = false;
            return false;
        }

        /// <summary>
        /// Safe to call more than once: after the first call _conn is null and later calls do
        /// nothing.
        /// </summary>
        public void DeInit()
        {
            if (_conn != null)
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
            return "AIT";
        }
        public string GetShortNameDoublePoint()
        {
            return "AIT: ";
        }

        /// <summary>
        /// Starts the export helper and waits up to 30 × 500 ms, about 15 seconds. Exit code 70 is
        /// the only success value; if the helper is still running after that, the method returns
        /// false without waiting any longer.
        /// </summary>
        public bool SyncWawi(List<Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren, bool bParameterCouponingAktiv, bool bParameterProduktausloesungAktiv)
        {
            Process oProc = new Process();
            oProc.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\VelroLin.exe";
            oProc.StartInfo.Arguments = "/exportait.1 " + AIT1TNS;
            oProc.StartInfo.CreateNoWindow = true;
            oProc.StartInfo.UseShellExecute = false;
            oProc.Start();

            for (int nLoopNum = 0; nLoopNum < 30; nLoopNum++)
            {
                // Checking the exit code only after HasExited is true avoids reading ExitCode from
                // a process that is still running, which would throw.
                if (oProc.HasExited) return oProc.ExitCode == 70;
                System.Threading.Thread.Sleep(500);
            }
            return false;
        }
    }
}
