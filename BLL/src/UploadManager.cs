/*
 * Runs one background worker that takes confirmation records (BelegConf) from a database queue and
 * confirms them through SAPBO.BestaetigeLieferung, coordinating with other processes through
 * stored procedures. A session id is obtained with _TryGetId, renewed with _Alive and released
 * with _Die. While no id is held, the loop takes and writes no records. Records are claimed with
 * __TakeBeleg and returned with their resulting status by _PutBeleg. UploadSingle and
 * SetSingleState run the same claim-and-return sequence for one record outside the loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.Data.Objects;
using System.Diagnostics;
using DAL;
using BLL.BOs;

namespace BLL
{
    public class UploadManager
    {

        /// <summary>
        /// Set by Shutdown from another thread and polled by DoWork and WaitForSeconds.
        /// </summary>
        bool _bShutdown = false;
        private const int SECONDS_CHECK_THREAD = 30;
        private const int SECONDS_SLEEP = 5;
        private const int SECONDS_SLEEP_AFTERUPLOAD = 5;
        private const int SECONDS_SLEEP_AFTERUPLOAD_FAST = 2;
        private const int SECONDS_SLEEP_AFTERUPLOAD_SERIES = 30;
        private const int SECONDS_SLEEP_AFTERUPLOAD_SERIES_FAST = 5;
        private const int SECONDS_SLEEP_AFTER_NO_ID = 60;
        private const int SECONDS_SLEEP_IDLE = 60;
        private const int UPLOADITEMS = 5;
        /// <summary>
        /// Counts main-loop passes since the last id check.
        /// </summary>
        private int iCheckThread = 0;
        /// <summary>
        /// Session id returned by spUploadSystemTryGetId. Null means this instance holds no
        /// session, and the loop then claims and returns nothing.
        /// </summary>
        private string _CurrentId = null;


        #region singleton
        static object o_lck = new object();
        private static UploadManager _CurrentManager = null;
        private static Thread _Current = null;
        public static UploadManager CurrentManager { get { return _CurrentManager; } }
        #endregion

        #region public
        /// <summary>
        /// The lock stops concurrent callers from starting a second worker. A new manager and
        /// thread are created only when none exists or the previous thread has ended.
        /// </summary>
        public static void StartThread()
        {
            lock (o_lck)
            {
                if (_Current == null ||!_Current.IsAlive)
                {
                    _CurrentManager = new UploadManager();
                    _Current = new Thread(_CurrentManager.DoWork);
                    _Current.Start2BLL("UploadManager.StartThread");
                }
            }
        }

        public void Shutdown()
        {
            _bShutdown = true;
        }

        /// <summary>
        /// Selects the shorter pauses; DoWork clears it once the queue yields no record.
        /// </summary>
        public bool FastMode { get; set; }

       

        private int GetWaitAfterSeries()
        {
            if (FastMode) return SECONDS_SLEEP_AFTERUPLOAD_SERIES_FAST;
            return SECONDS_SLEEP_AFTERUPLOAD_SERIES;
        }

        private int GetWaitAfterUpload()
        {
            if (FastMode) return SECONDS_SLEEP_AFTERUPLOAD_FAST;
            return SECONDS_SLEEP_AFTERUPLOAD;
        }

        /// <summary>
        /// Each pass may fetch an id, uploads up to UPLOADITEMS records, then pauses and sends a
        /// heartbeat. This repeats until Shutdown is called, after which _Die releases the session.
        /// Any exception in a pass is logged and the next pass starts.
        /// </summary>
        private void DoWork()
        {
            // The last processed record number, passed as MinId to the next take. It is updated
            // only after a record has been handled without an exception.
            int BelegConfNr = 0;
            while (!_bShutdown)
            {
                try
                {
                // The id check runs when iCheckThread reaches 6, since 6 × 5 ≥ 30. Because the
                // counter starts at 0, the first attempt comes on the seventh pass, after at least
                // six 5-second pauses. A failed attempt adds a 60-second wait.
                if (iCheckThread * SECONDS_SLEEP >= SECONDS_CHECK_THREAD) //30 seconds
                {
                    iCheckThread = 0;
                    if (_CurrentId == null)
                    {
                        if (!_TryGetId())
                        {
                            WaitForSeconds(SECONDS_SLEEP_AFTER_NO_ID);
                        }
                    }
                }
                iCheckThread++;
                if (_CurrentId != null)
                {
                    // Example: with five records queued and FastMode off, a series takes five
                    // records, waits 5 seconds after each, and then pauses 30 seconds.
                    for (int i = 0; i < UPLOADITEMS; i++)
                    {
                        try{
                            int? id = _TakeBeleg(BelegConfNr);
                            if (id == null)
                            {
                                // An empty queue ends the series and turns FastMode off.
                                FastMode = false;
                                break;
                            }
                            using (AIT2COUPEntities en = DT.GetNewEntities())
                            {
                                BelegConf b = en.BelegConf.FirstOrDefault(n => n.BelegConfNr == id.Value);
                                if (b != null)
                                {
                                    SAPBO.BestaetigeLieferung(b);
                                    _PutBeleg(id.Value, b.ConfStatus);
                                }
                                else
                                {
                                    // The record no longer exists locally, so it is put back with
                                    // status ERROR_UPLOAD and i-- keeps this slot from counting
                                    // against UPLOADITEMS.
                                    _PutBeleg(id.Value, BelegConf.ERROR_UPLOAD);
                                    i--;
                                }
                            }
                            BelegConfNr = id.Value;
                            WaitForSeconds(GetWaitAfterUpload());
                            // If the heartbeat finds the session gone, _CurrentId is now null and
                            // the series stops before another record is claimed.
                            if(!_Alive())
                            {
                                Logging.WriteError("CurrentId Null ... Abbruch der Hochlade-Schleife!");           
                                break;//no deadlock...
                            }
                        }                        
                        catch(Exception ex)
                        {
                            // A failure on one record is logged and the loop moves to the next
                            // slot; BelegConfNr keeps its previous value.
                            Logging.WriteError("Interner Fehler innerhalb der UploadManager-Schleife: \r\n" + ex.ToString());
                        }
                                   
                       
                    }
                    // Pauses after the series, then sends a heartbeat. Its result is ignored here
                    // because the next pass checks _CurrentId again.
                    WaitForSeconds(GetWaitAfterSeries());
                    _Alive();
                }
                WaitForSeconds(SECONDS_SLEEP);
                _Alive();
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Interner Fehler in der UploadManager-Hauptschleife: \r\n" + ex.ToString());
                }
            }
            _Die();
        }

        /// <summary>
        /// Handles one given record outside the loop. It forces a session id, claims that exact
        /// record, reloads it from the store, and confirms it. It then returns the record with its
        /// new status, reloads it again, and releases the session. ConfStatusChanged is called
        /// after each reload.
        /// </summary>
        public void UploadSingle(BelegConf beleg)
        {
                _TryGetId(true);

                _TakeSpecificBeleg(beleg.BelegConfNr);
                beleg.GetContext().Refresh(RefreshMode.StoreWins, beleg);
                beleg.ConfStatusChanged();
                SAPBO.BestaetigeLieferung(beleg);
                _PutBeleg(beleg.BelegConfNr, beleg.ConfStatus);
                beleg.GetContext().Refresh(RefreshMode.StoreWins, beleg);
                beleg.ConfStatusChanged();
                _Die();
        }

        /// <summary>
        /// Runs the same claim-and-return sequence as UploadSingle, but writes the given status
        /// without confirming the record.
        /// </summary>
        public void SetSingleState(BelegConf beleg, int confStatus)
        {
                _TryGetId(true);
                _TakeSpecificBeleg(beleg.BelegConfNr);
                _PutBeleg(beleg.BelegConfNr, confStatus);
                _Die();
        }
        #endregion

        /// <summary>
        /// Blockiert für die angegebenen Sekunden
        /// </summary>
        private void WaitForSeconds(int seconds)
        {
            // Sleeps in one-second steps, so a Shutdown call cuts a wait short within about a
            // second.
            if (_bShutdown) return;
            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                if (_bShutdown) return;
            }
        }

        /// <summary>
        /// Hole uns die Nummer/ ID dieser Session
        /// </summary>
        private bool _TryGetId(bool bForce = false)
        {
            // Proposes a fresh random ThreadId along with a node label built from the machine name
            // and process id. The procedure returns a row only when it grants a session, and
            // _CurrentId takes the ThreadId from that row. bForce is passed through as @Force.
            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cmd = new SqlCommand("exec spUploadSystemTryGetId @ThreadId, @Node, @Force"))
                {
                    cmd.Connection = c;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + Process.GetCurrentProcess().Id.ToString();
                    cmd.Parameters.Add("@Force", SqlDbType.Bit).Value = bForce;
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            _CurrentId = r["ThreadId"].ToString();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }            
            
        }

        /// <summary>
        /// Lebenszeichen , damit der Butler weiß, dass ich lebe
        /// </summary>
        /// <returns>Ob der Thread noch aktiv ist ... wird ein alter Thread durch einen Butler gekillt, so darf er das nicht bemerken,
        ///          da er nicht in der Datenbank rumschreiben darf...</returns>
        private bool _Alive()
        {
            // Without an id there is nothing to renew. When the procedure returns no row, the
            // session is treated as revoked and _CurrentId is cleared, which keeps the loop from
            // claiming further records.
            if (_CurrentId == null) return false;
            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cmd = new SqlCommand("exec spUploadSystemAlive @ThreadId"))
                {
                    cmd.Connection = c;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = _CurrentId ?? (object)DBNull.Value;
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {

                        if (r.Read())
                        {
                            return true;
                        }
                        else
                        {
                            _CurrentId = null;
                            return false;
                        }
                    }
                }
            }

            
        }

        /// <summary>
        /// Thread stoppen
        /// </summary>
        private void _Die()
        {
            // Releases the session under the id and the bare machine name, then clears _CurrentId.
            // With no id it does nothing.
            if (_CurrentId == null) return;
            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cmd = new SqlCommand("exec spUploadSystemDie @ThreadId, @Node"))
                {
                    cmd.Connection = c;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value =_CurrentId;
                    cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName;
                    cmd.ExecuteNonQuery();
                    _CurrentId = null;
                    return;
                }
            }
        }

        private int? __TakeBeleg(int MinId, bool bSpecific)
        {
            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cmd = new SqlCommand("exec spUploadSystemTakeBeleg @ThreadId, @MinId, @Specific"))
                {
                    cmd.Connection = c;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = _CurrentId;
                    cmd.Parameters.Add("@MinId", SqlDbType.Int).Value = MinId;
                    cmd.Parameters.Add("@Specific", SqlDbType.Bit).Value = bSpecific;

                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            // The cast expects the column to hold a non-null int.
                            return (int)r["BelegConfNr"];
                        }
                    }
                }
            }
            return null;
        }

        private int? _TakeBeleg(int BelegConfNr)
        {
            return __TakeBeleg(BelegConfNr, false);
            
        }

        private int? _TakeSpecificBeleg(int BelegConfNr)
        {
            return __TakeBeleg(BelegConfNr, true);
        }

        private void _PutBeleg(int BelegConfNr, int Status, string ThreadId = null)
        {
            // Falls back to the current session id when no ThreadId is given.
            if (ThreadId == null) ThreadId = _CurrentId;
            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cmd = new SqlCommand("exec spUploadSystemPutBeleg @ThreadId, @BelegConfNr, @Status"))
                {
                    cmd.Connection = c;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = ThreadId;
                    cmd.Parameters.Add("@BelegConfNr", SqlDbType.Int).Value = BelegConfNr;
                    cmd.Parameters.Add("@Status", SqlDbType.Int).Value = Status;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }//EOC
}//EON
