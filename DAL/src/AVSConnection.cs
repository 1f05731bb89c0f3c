/*
 * Runs an external connect executable as a helper process and exchanges a search request and its
 * results with it through shared memory. Init starts the helper when none is running and stores
 * its id in the static CommProc_PId. GetPositionData builds its shared memory names from that id.
 * It clears stale entries, writes the request and an optional PZN list, then polls result packets
 * until an end packet arrives or the polling limit runs out. obj_lck serialises these exchanges
 * across all instances, which share the same names. TestAVS is a separate static check that reads
 * only the tool's exit codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Data.OleDb;
using System.Data;

namespace DAL
{
    public class AVSConnection : IAnyConnection, IDisposable
    {
        /// <summary>
        /// LOGACTION plus this suffix form the log action name of every log message in this class.
        /// </summary>
        private const string LOGACTIONSUFFIX = ".Scan1";
        private const string LOGACTION = "AIT2COUPConnect";
        /// <summary>
        /// First argument of both shared memory objects; the PZN channel appends "PZN" to it.
        /// </summary>
        private const string SHAREDMEMORYNAME = "AIT2COUPConnect";
        /// <summary>
        /// Set when this instance's Init starts a helper. While true, each still-running reply is
        /// followed by a 500 ms pause instead of 100 ms. It is cleared when an end packet arrives
        /// or when GetPositionData reaches its final return.
        /// </summary>
        private bool bCommProcStartedRecently = false;

        public static Object AVS_lck = new object();
        /// <summary>
        /// Process id of the helper last started by Init, shared by all instances; -1 means no
        /// helper is known. IsCommProcRunning resets it to -1 when the process can no longer be
        /// found.
        /// </summary>
        public static int CommProc_PId = -1;
        /// <summary>
        /// Held for the whole of GetPositionData, so only one request at a time uses the shared
        /// memory.
        /// </summary>
        public static Object obj_lck = new object();

        private OleDbConnection _conn = new OleDbConnection();

        /// <summary>
        /// Runs the connect tool with /testavs and waits for it to exit. On exit code 50 the stored
        /// MandantId is returned; if it is "-1", a second run returns the mandant as its exit code.
        /// Every other case returns -1.
        /// </summary>
        public static int TestAVS(string MandantId, string AVSTNS)
        {
            // Both runs start the executable from the folder PrepareConnectExe returns, which can
            // be a temp copy rather than the application folder.
            Process testProcess = new Process
            {
                StartInfo =
                    {
                        FileName = OracleConnectionHelper.PrepareConnectExe() + "\\" + DALFixwerte.CONNECT_EXE,
                        Arguments = @"/testavs " + MandantId + " " + AVSTNS,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    }
            };


            // Blocks with no timeout until the tool exits; the exit code is the only result read.
            testProcess.Start();
            testProcess.WaitForExit();

            // Example: MandantId "-1" with exit code 50 starts the second run and returns its exit
            // code. MandantId "7" with exit code 50 returns 7. Any other exit code returns -1.
            if (testProcess.ExitCode == 50 && MandantId == "-1")
            {
                Process mandantProcess = new Process
                {
                    StartInfo =
                        {
                            FileName = OracleConnectionHelper.PrepareConnectExe() + "\\" + DALFixwerte.CONNECT_EXE,
                            Arguments = @"/getavsmandantasreturncode " + AVSTNS,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        }
                };
                mandantProcess.Start();
                mandantProcess.WaitForExit();

                return mandantProcess.ExitCode;
            }

            // int.Parse is reached only on exit code 50 and throws if MandantId is not an integer.
            if (testProcess.ExitCode == 50)
                return int.Parse(MandantId);

            return -1;
        }

        public AVSConnection()
        {
        }

        /// <summary>
        /// Passes true, so after starting a helper Init calls Init(false) once. That inner call
        /// starts another helper only if the first is not seen as running, and it never recurses
        /// further.
        /// </summary>
        public void Init()
        {
            Init(true);
        }
        public void Init(bool bDoRecurse)
        {
            if (!IsCommProcRunning())
            {
                Process helperProcess = new Process();
                helperProcess.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + "\\" + DALFixwerte.CONNECT_EXE;
                // The helper receives this process's id and the number 20 as arguments.
                helperProcess.StartInfo.Arguments = @"/starthelper " + Process.GetCurrentProcess().Id.ToString() + @" 20";
                helperProcess.StartInfo.CreateNoWindow = true;
                helperProcess.StartInfo.UseShellExecute = false;

                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Starte \"Connect-Prozess\" von File: " + helperProcess.StartInfo.FileName + @" " + helperProcess.StartInfo.Arguments);
                helperProcess.Start();

                // Stored before the nested Init(false) call, so IsCommProcRunning checks the
                // process just started.
                CommProc_PId = helperProcess.Id;

                if (bDoRecurse)
                    Init(false);

                // Set after the nested call, so it is true whenever this call started a helper.
                bCommProcStartedRecently = true;
            }
        }

        /// <summary>
        /// True only if CommProc_PId names a process that has not exited. GetProcessById throws
        /// when no process has that id. The catch then forgets the id, so the next Init starts a
        /// new helper.
        /// </summary>
        private static bool IsCommProcRunning()
        {
            bool bIsRunning = false;
            try
            {
                if (CommProc_PId != -1)
                {
                    Process Proc = Process.GetProcessById(CommProc_PId);

                    if (Proc != null)
                    {
                        if (!Proc.HasExited)
                            bIsRunning = true;

                        // Disposing releases only the local Process handle; the helper keeps
                        // running.
                        Proc.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                CommProc_PId = -1;
                bIsRunning = false;
            }

            return bIsRunning;
        }


        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a fresh, empty AnyStammData; this connection supplies no master data.
        /// </summary>
        public WaWi.AnyStammData GetStammdaten()
        {
            return new WaWi.AnyStammData();
        }

        /// <summary>
        /// Returns true only when an end packet arrives and the consistency check passes. Result
        /// lines are appended to data.OUT_Data, which is created if null. The shared memory name
        /// uses CommProc_PId, the helper id stored by Init.
        /// </summary>
        public Boolean GetPositionData(WaWi.AnyParamData data)
        {
            lock (obj_lck)
            {
                VelroLin.SharedMemInterop.CInterOpDataRezept request;
                VelroLin.SharedMemInterop.CInterOpDataRezept response;
                // Appending the helper's process id gives each helper its own shared memory name.
                string sSharedName = "FD08F828-59E6-43BF-B3A8-3FB02DD918C3_" + CommProc_PId.ToString();

                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"Öffne SharedMemory: " + SHAREDMEMORYNAME + ", " + sSharedName);
                using (VelroLin.CSharedMem<VelroLin.SharedMemInterop.CInterOpDataRezept> mem = new VelroLin.CSharedMem<VelroLin.SharedMemInterop.CInterOpDataRezept>(SHAREDMEMORYNAME, sSharedName, true))
                {
                    // Pre-clean step. It waits up to 50 × 150 ms, about 7.5 s, for the slot to be
                    // free, and clears an entry whose timestamp is more than 15 seconds old. If
                    // the slot is still occupied after 50 reads, the request is written anyway.
                    for (int i = 0; i < 50; i++)
                    {
                        bool bSharedMemoryNotEmpty = mem.Read(out response);
                        // A failed read or an entry flagged as empty means the slot is free.
                        if (!bSharedMemoryNotEmpty || response.m_nIsNotEmpty == 0)
                            break;

                        if (response.m_nIsNotEmpty == 1)
                        {
                            DateTime dtOldestStartTime = response.m_dt_Timestamp;

                            if (dtOldestStartTime < DateTime.Now.AddSeconds(-15))
                            {
                                response = VelroLin.SharedMemInterop.CreateCInterOpData();

                                response = VelroLinInterop.SharedMemConnectHelper.Cleanup(response, mem);
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"SharedMemory Cleaned!");
                            }
                        }

                        System.Threading.Thread.Sleep(150);
                    }

                    request = VelroLin.SharedMemInterop.CreateCInterOpData();
                    request.m_nType = (int)VelroLin.SharedMemInterop.CInterOpDataRezept.EnumInterOp.RechnungSuchen;
                    request.m_dtDatumVon = data.IN_Date_Von;
                    request.m_dtDatumBis = data.IN_Date_Bis;
                    request.IN_PZN_Beigabe = data.IN_PZN_Beigabe;
                    request.IN_PZN_Bonus = data.IN_PZN_Bonus;
                    request.IN_PZN_Coupon = data.IN_PZN_Coupon;
                    request.m_nMandantId = data.IN_MandantID;
                    request.m_TNS = data.IN_TNS;
                    // m_nProdukte tells the reader how many PZNs follow on the second shared
                    // memory object.
                    request.m_nProdukte = data.IN_PZN_Inhalte.Count;
                    // If the write fails, the method logs, sleeps 500 ms and returns false.
                    if (mem.Write(request))
                    {
                        if (data.IN_PZN_Inhalte.Count > 0)
                        {
                            // PZNs use a separate object whose name has the "PZN" suffix. Each is
                            // written and then waited on until it is read before the next one is
                            // sent.
                            using (VelroLin.CSharedMem<VelroLin.SharedMemInterop.CInterOpDataPZN> mem2 = new VelroLin.CSharedMem<VelroLin.SharedMemInterop.CInterOpDataPZN>(SHAREDMEMORYNAME + "PZN", sSharedName, true))
                            {
                                int iCnt = 0;
                                //SCHREIBEN VON PZNs im Loop
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "PZNs: " + data.IN_PZN_Inhalte.Count);
                                iCnt = 0;
                                foreach (String sPZN in data.IN_PZN_Inhalte)
                                {
                                    VelroLin.SharedMemInterop.CInterOpDataPZN oPZN;
                                    oPZN = VelroLin.SharedMemInterop.CreateCInterOpDataPZN();
                                    // Type 9 is also accepted in the result poll below as a
                                    // still-running reply.
                                    oPZN.m_nType = 9;
                                    oPZN.PZN = sPZN;
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, $"WriteAndWaitOnRead PZN {++iCnt} {sPZN}");
                                    // A PZN that is not read is retried. The check runs before the
                                    // increment, so the twelfth failed attempt (iCountTryLoop 11)
                                    // makes the whole call return false.
                                    int iCountTryLoop = 0;
                                    while (!mem2.WriteAndWaitOnRead(oPZN))
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"PZN NOT Read - after TRY " + iCountTryLoop);
                                        if (iCountTryLoop > 10)
                                            return false;
                                        iCountTryLoop++;
                                    }
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"PZN Read");
                                }
                            }
                        }

                        // State for the result poll. sLastLoopGUID detects a packet that is read
                        // twice, iLastLfdNr holds the previous sequence number, and iLoopCount
                        // counts how often the 3000-round limit was extended.
                        string sLastLoopGUID = "";
                        int iLastLfdNr = 0;
                        int iLoopCount = 0;
                        // i is reset on every new data packet, so the 3000 counts polls since the
                        // last packet, not polls in total.
                        for (int i = 0; i < 3000; i++)
                        {
                            bool bSharedMemoryNotEmpty = mem.Read(out response);
                            if (bSharedMemoryNotEmpty && response.m_nIsNotEmpty != 0)
                            {
                                if (response.m_nType == (int)VelroLin.SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFound || response.m_nType == (int)VelroLin.SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFoundReadEnd)
                                {
                                    // A jump of exactly 2 in LfdNr is logged as a warning and the
                                    // packet is still used. Example: previous 3, current 5.
                                    // Because iLastLfdNr starts at 0, a first packet with LfdNr 2
                                    // also warns.
                                    if (iLastLfdNr == (response.LfdNr - 2))
                                    {                                        
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"Success warn! {Type: " + response.m_nType + ", " + response.m_str_GUID + ", " + response.LfdNr + "} \r\n" + response.m_strMessage);
                                    }
                                    else
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"Success! {Type: " + response.m_nType + ", " + response.m_str_GUID + ", " + response.LfdNr + "} \r\n" + response.m_strMessage);
                                    }
                                    iLastLfdNr = response.LfdNr;

                                    if (data.OUT_Data == null)
                                        data.OUT_Data = new List<WaWi.AnyLineData>();

                                    // A GUID equal to the last packet's means no new packet has
                                    // been written yet. The loop waits 20 ms and reads again
                                    // without resetting i.
                                    if (sLastLoopGUID == response.m_str_GUID)
                                    {
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Keine neuen Daten...");
                                        System.Threading.Thread.Sleep(20);
                                        continue;
                                    }
                                    sLastLoopGUID = response.m_str_GUID;
                                    i = 0;

                                    // A packet whose message is exactly this text adds no line to
                                    // OUT_Data.
                                    if (response.m_strMessage != "Keine Daten gefunden!")
                                        data.OUT_Data.Add(new WaWi.AVSLineData()
                                                        {
                                                            Datum = response.m_dtDatum,
                                                            Menge = response.Menge,
                                                            PZN = Coupon.PadPZN(response.PZN),
                                                            LfdNr = response.LfdNr,
                                                            Count = response.Count,
                                                            VorgangNrPrintable = response.VorgangNrPrintable,
                                                            VorgangNr = response.VorgangNr,
                                                            VorgangPosNr = response.VorgangPosNr
                                                        });
                                    //Shared löschen, wenns letzter ist                                    
                                    if (response.m_nType == (int)VelroLin.SharedMemInterop.CInterOpDataRezept.EnumInterOp.DataFoundReadEnd)
                                    {
                                        // The slot is cleared before the checks, so the next call
                                        // does not find this end packet.
                                        request = VelroLinInterop.SharedMemConnectHelper.Cleanup(request, mem);
                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "SharedMemory cleaned after end!");

                                        bCommProcStartedRecently = false;
                                        // Consistency check: the count of non-empty lines must
                                        // equal the highest LfdNr plus 1, and the first line's
                                        // Count must equal that same number. Example: lines with
                                        // LfdNr 0, 1, 2 give 3 received and 3 expected. With no
                                        // lines both values are 0 and the call returns true.
                                        int iCountReceived = data.OUT_Data.Where(n => !n.IsEmpty).Count();
                                        int iCountExpected = 0;

                                        if (data.OUT_Data.Count > 0)
                                            iCountExpected = data.OUT_Data.Max(n => n.LfdNr) + 1;

                                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Konsistenzprüfung: Count: " + iCountReceived + " Max: " + iCountExpected);
                                        if (iCountReceived == iCountExpected)
                                        {
                                            //und außerdem muss der erste noch mit der Gesamtsumme zusammenpassen, durch Verluste von Threads oder so kommt es sonst vor dass in der Summe die falsche Anzahl steht, die einzelnen Pakete aber passen
                                            if (data.OUT_Data.Count == 0 || data.OUT_Data.First().Count == iCountReceived)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    }
                                    // Any other data packet leads straight to the next read, with
                                    // no pause.
                                    continue;
                                }
                            }

                            if (bSharedMemoryNotEmpty && response.m_nIsNotEmpty != 0)
                            {
                                // A reply that still has the request type or type 9 is logged as a
                                // query still running.
                                if (response.m_nType == (int)VelroLin.SharedMemInterop.CInterOpDataRezept.EnumInterOp.RechnungSuchen || response.m_nType == 9)
                                {
                                    Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Abfrage läuft noch ... {" + response.m_nType + "," + response.m_nIsNotEmpty + ", " + bSharedMemoryNotEmpty + ", " + bCommProcStartedRecently + ", " + i + ", " + iLoopCount + "}");

                                    if (bCommProcStartedRecently)
                                        System.Threading.Thread.Sleep(500);
                                    else
                                        System.Threading.Thread.Sleep(100);

                                    //nicht endlos loopen, also hier per This-Variable tricksen
                                    if (i + 1 == 3000 && iLoopCount < 3 && IsCommProcRunning())
                                    {
                                        i = 0;
                                        iLoopCount++;
                                    }
                                    continue;
                                }
                            }

                            // Reached for an empty or failed read and for unexpected types. With
                            // 250 ms per round, 3000 such rounds take about 750 s before the loop
                            // gives up.
                            Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Error  - unerwarteter Response-Typ: {" + response.m_nType + "," + response.m_nIsNotEmpty + ", " + bSharedMemoryNotEmpty + "}");
                            System.Threading.Thread.Sleep(250);
                        }
                    }
                    else
                    {
                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, @"No Data Available!");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }            
            // Reached when the write failed or the poll ran out without an end packet.
            bCommProcStartedRecently = false;
            return false;
        }

        /// <summary>
        /// Setting _conn to null makes a repeated DeInit or Dispose do nothing.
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

        /// <summary>
        /// Fixed label for this connection type; GetShortNameDoublePoint returns the same label
        /// followed by a colon and a space.
        /// </summary>
        public string GetShortName()
        {
            return "Scan";
        }

        public string GetShortNameDoublePoint()
        {
            return "Scan: ";
        }

        /// <summary>
        /// Returns false without reading the list or the flags.
        /// </summary>
        public Boolean SyncWawi(List<Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren, Boolean bParameterCouponingAktiv, Boolean bParameterProduktausloesungAktiv)
        {
            return false;
        }
    }
}
