/*
 * Stores document bytes through DocumentStore and creates the matching Dokument and
 * DokumentZuordnung entities in a caller's context; none of these methods saves that context. It
 * passes queue queries through to ViewAccess. It also keeps this process registered as a client on
 * SQL Server through stored procedures, with the cached id, name and node held in static fields. A
 * background thread started by ClientAliveSystem_StartThread checks the registration every
 * WAITSECONDS and registers again when the check fails; ClientAliveSystem_Shutdown stops the
 * thread and deregisters. Marking, giving back and deleting temporary scans all send the cached
 * ClientAliveSystemId, so a registration must exist first; marking ensures this through
 * CheckAlive.
 */
using DAL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BLL
{
    public static class DocumentManager
    {
        public const string DOKUMENTTYP_TIFF = "TIFF";
        public const string DOKUMENTTYP_GIF = "GIF";
        public const string DOKUMENTTYP_XPS = "XPS";
        /// <summary>
        /// Seconds the alive thread waits between checks, slept in one-second steps so that
        /// shutdown can interrupt it.
        /// </summary>
        private const int WAITSECONDS = 20;

        public const int WHAT_GUTSCHRIFTSANFORDERUNG = 1;
        public const int WHAT_EINZELNACHWEIS = 2;
        public const int WHAT_AUSWERTUNGSPROTOKOLL = 3;

        /// <summary>
        /// The comparison is case-sensitive: "GIF" and "TIFF" return true, but "tiff" returns
        /// false.
        /// </summary>
        public static bool IsResizeType(string Type)
        {
            if (Type == DOKUMENTTYP_GIF || Type == DOKUMENTTYP_TIFF)
                return true;
            return false;
        }

        /// <summary>
        /// Dokumenttypen (Dokument.Typ).
        /// </summary>
        public static class DocTypes
        {
            public const string XPS = DOKUMENTTYP_XPS;
        }

        /// <summary>
        /// Stores the bytes first so that the new Dokument can point at the store's id and database
        /// info. It then wraps the document in a new queued DokumentZuordnung and adds both to the
        /// context.
        /// </summary>
        public static DokumentZuordnung AddDocumentWithNewZuordnung(AIT2COUPEntities en, byte[] data, string type, int Pages, int Rotation = 0)
        {
            DocumentStore.DBDokumentStoreResult storeResult = DocumentStore.AddToStore(en, data);

            var nnDoc = new DAL.Dokument()
            {
                DokumentdatenId = storeResult.DokumentId,
                DokumentDBInfo = storeResult.DokumentDB,
                Typ = type,
                Zeitpunkt = DateTime.Now,
                Seiten = Pages,
                Rotation = Rotation
            };
            // Only XPS documents get IstDemo, set from the registration state; other types keep
            // the entity's default.
            if (nnDoc.Typ == DOKUMENTTYP_XPS) nnDoc.IstDemo = !AIT2CouponingData.Fixwerte.IsRegistered();

            var nn = new DAL.DokumentZuordnung()
                {
                    IstQueue = true
                };
            nn.Dokument.Add(nnDoc);

            en.AddToDokument(nnDoc);
            en.AddToDokumentZuordnung(nn);
            return nn;
        }

        /// <summary>
        /// Works like AddDocumentWithNewZuordnung but attaches the document to an existing
        /// assignment and requires an explicit rotation.
        /// </summary>
        public static DAL.Dokument AddDocument(AIT2COUPEntities en, DAL.DokumentZuordnung dz, byte[] data, string type, int Pages, int Rotation)
        {
            DocumentStore.DBDokumentStoreResult storeResult = DocumentStore.AddToStore(en, data);

            var nn = new DAL.Dokument()
            {
                DokumentdatenId = storeResult.DokumentId,
                DokumentDBInfo = storeResult.DokumentDB,
                Typ = type,
                Zeitpunkt = DateTime.Now,
                Seiten = Pages,
                Rotation = Rotation
            };
            if (nn.Typ == DOKUMENTTYP_XPS) nn.IstDemo = !AIT2CouponingData.Fixwerte.IsRegistered();
            dz.Dokument.Add(nn);
            en.AddToDokument(nn);
            return nn;
        }

        /// <summary>
        /// Stores the new bytes as a new store entry and points dk at it. Rotation and IstDemo are
        /// left as they were, and the previous store entry is not touched here.
        /// </summary>
        public static Dokument UpdateDocument(AIT2COUPEntities en, DokumentZuordnung dz, Dokument dk, byte[] data, string type, int Pages)
        {
            DocumentStore.DBDokumentStoreResult storeResult = DocumentStore.AddToStore(en, data);

            dk.DokumentdatenId = storeResult.DokumentId;
            dk.DokumentDBInfo = storeResult.DokumentDB;
            dk.Typ = type;
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            return dk;
        }

        public static byte[] GetDocument(DokumentDBInfo dokumentDBInfo, int DokumentId)
        {
            return DocumentStore.GetFromStore(dokumentDBInfo, DokumentId);
        }

        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static Process GetFromFile(string file, int id, int iQueue, long AliveId)
        {
            return new Process();
        }


        public static Process DoBelegScan(int iQueue, long lAliveId, string scannerGuid, int iDark, int iRotate, int iHelligkeitsOffset)
        {
            if (String.IsNullOrWhiteSpace(scannerGuid)) scannerGuid = "1";

            return new Process();
        }

        public static string GetDokumentQueueChangeset()
        {
            return ViewAccess.GetDocumentQueueCS();
        }

        public static List<DTemporaryScan> GetDokumentQueue(int iQueue)
        {
            return ViewAccess.GetDocumentQueue(iQueue);
        }

        #region AliveSystem

        /// <summary>
        /// Stop flag for the alive thread, checked by ClientAliveSystem_Tick and
        /// ClientAliveSystem_WaitForSeconds. It is set by ClientAliveSystem_Shutdown and cleared by
        /// ClientAliveSystem_StartThread.
        /// </summary>
        private static bool ClientAliveSystem_bShutdown = false;
        /// <summary>
        /// Stays null until a registration returns a row; the tick loop uses null to mean "never
        /// registered".
        /// </summary>
        private static string ClientAliveSystem_ClientName = null;

        /// <summary>
        /// Registers with a fresh random ThreadId and a node of machine name plus process id, for
        /// example "PC01_4711", with KillOther and Scan both false. When a row comes back, its
        /// name, node and id replace the cached ones; when no row comes back, the old values stay.
        /// Exceptions propagate to the caller.
        /// </summary>
        public static void ClientAliveSystem_GetId()
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = sqlConn;

                    cmd.Parameters.Add("@ThreadId", System.Data.SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Node", System.Data.SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    cmd.Parameters.Add("@KillOther", System.Data.SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", System.Data.SqlDbType.Bit).Value = false;

                    using (var r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            ClientAliveSystem_ClientName = r["ClientName"].ToString();
                            ClientAliveSystem_Node = r["Node"].ToString();
                            ClientAliveSystem_ClientAliveSystemId = DALH.GetValue<long>(r, "ClientAliveSystemId");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uses the same procedure with "_Scan" added to the node and Scan set to true. It returns
        /// the new id without caching it, or null when no row comes back. The caller keeps the id
        /// and later releases it through ClientAliveSystem_DieForScan.
        /// </summary>
        public static long? ClientAliveSystem_GetId_ForScan()
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = sqlConn;

                    cmd.Parameters.Add("@ThreadId", System.Data.SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Node", System.Data.SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + "_Scan";
                    cmd.Parameters.Add("@KillOther", System.Data.SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", System.Data.SqlDbType.Bit).Value = true;

                    using (var r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            return DALH.GetValue<long>(r, "ClientAliveSystemId");
                        }
                    }
                }
            }
            return null;
        }

        public static void ClientAliveSystem_CleanupThreads()
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_CleanupThreads @Force"))
                {
                    cmd.Connection = sqlConn;

                    // Passes Force as false, leaving the choice of which threads to clean up to
                    // the procedure.
                    cmd.Parameters.Add("@Force", System.Data.SqlDbType.Bit).Value = false;

                    cmd.ExecuteNonQuery();
                }
            }

        }

        public static void ClientAliveSystem_Shutdown()
        {
            // Sets the flag first so that the tick loop and its wait exit within about a second.
            // Errors from deregistering are swallowed so that shutdown always completes.
            ClientAliveSystem_bShutdown = true;
            try
            {
                ClientAliveSystem_Die();
            }
            catch
            {

            }
        }
        public static void ClientAliveSystem_StartThread()
        {
            ClientAliveSystem_bShutdown = false;
            // Clears the stop flag before starting, so a loop that was shut down earlier can run
            // again.
            new System.Threading.Thread(new System.Threading.ThreadStart(ClientAliveSystem_Tick)).Start2BLL("ClientAliveSystem_StartThread");
        }

        /// <summary>
        /// Each round registers if this client was never registered, waits WAITSECONDS, then
        /// registers again if the alive check fails. Registration errors are ignored and retried in
        /// the next round. Because a database error also makes the alive check false, an outage
        /// leads to one registration attempt per round.
        /// </summary>
        private static void ClientAliveSystem_Tick()
        {
            while (!ClientAliveSystem_bShutdown)
            {
                try
                {
                    if (ClientAliveSystem_ClientName == null)
                        ClientAliveSystem_GetId();
                }
                catch
                {

                }

                ClientAliveSystem_WaitForSeconds(WAITSECONDS);
                if (!ClientAliveSystem_Alive())
                {
                    try
                    {
                        ClientAliveSystem_GetId();
                    }
                    catch
                    {

                    }
                }
            }
        }

        private static void ClientAliveSystem_WaitForSeconds(int seconds)
        {
            // Exits at once if shutdown was already requested, so no sleep happens at all.
            if (ClientAliveSystem_bShutdown) return;

            // Sleeps one second at a time and checks the flag after each sleep, so a wait of 20
            // seconds ends at most about one second after shutdown.
            for (int i = 0; i < seconds; i++)
            {

                System.Threading.Thread.Sleep(1000);
                if (ClientAliveSystem_bShutdown) return;
            }
        }

        /// <summary>
        /// Node returned by the last successful registration.
        /// </summary>
        private static string ClientAliveSystem_Node = null;
        /// <summary>
        /// -1 means no registration, both at startup and after ClientAliveSystem_Die.
        /// </summary>
        private static long ClientAliveSystem_ClientAliveSystemId = -1;

        /// <summary>
        /// Asks the procedure about the cached id. Only a DBNull result or any exception, including
        /// a connection failure, gives false.
        /// </summary>
        public static bool ClientAliveSystem_Alive()
        {
            try
            {
                using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
                {
                    sqlConn.Open();
                    using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = sqlConn;
                        cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;

                        return cmd.ExecuteScalar() != DBNull.Value;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the same procedure with the same id and returns the same result as
        /// ClientAliveSystem_Alive.
        /// </summary>
        public static bool ClientAliveSystem_Count()
        {
            try
            {
                using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
                {
                    sqlConn.Open();
                    using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = sqlConn;
                        cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;

                        return cmd.ExecuteScalar() != DBNull.Value;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static void ClientAliveSystem_Die()
        {
            _DieWithId(ClientAliveSystem_ClientAliveSystemId);
            // The reset happens only after the procedure succeeds; if it throws, the old id stays
            // cached.
            ClientAliveSystem_ClientAliveSystemId = -1;
        }
        /// <summary>
        /// Releases an id obtained from ClientAliveSystem_GetId_ForScan; the cached id of this
        /// client is not affected.
        /// </summary>
        public static void ClientAliveSystem_DieForScan(long ClientAliveSystemId)
        {
            _DieWithId(ClientAliveSystemId);
        }

        /// <summary>
        /// Passes the given id to the procedure and reads no result; errors propagate.
        /// </summary>
        public static void ClearDokumentsWithClientAliveSystemId(long ClientAliveSystemId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClearDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Passes the given id to the procedure and reads no result; errors propagate.
        /// </summary>
        public static void ActivateDokumentsWithClientAliveSystemId(long ClientAliveSystemId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spActivateDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The scalar is unboxed straight to bool, so a null result throws NullReferenceException
        /// and a DBNull result throws InvalidCastException.
        /// </summary>
        public static bool CheckKBBarcodeFound(long ClientAliveSystemId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spCheckKBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Sends the id and the target queue to the procedure; nothing is read back.
        /// </summary>
        public static void MoveTemporaryScansToOtherQueue(long ClientAliveSystemId, int targetQueueId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spMoveTemporaryScansToOtherQueue @ClientAliveSystemId, @QueueId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = targetQueueId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same pattern as CheckKBBarcodeFound, using the LB procedure, with the same exceptions on
        /// a null or DBNull result.
        /// </summary>
        public static bool CheckLBBarcodeFound(long ClientAliveSystemId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spCheckLBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Shared by ClientAliveSystem_Die and ClientAliveSystem_DieForScan; exceptions are not
        /// caught here.
        /// </summary>
        private static void _DieWithId(long ClientAliveSystemId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_Die @ClientAliveSystemId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystemId;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion


        /// <summary>
        /// History of scan events, each holding a scan id, true for a mark or false for a
        /// give-back, and a timestamp. It is only read back through its last entry, and nothing in
        /// this class removes entries.
        /// </summary>
        public static List<Tuple<int, bool, DateTime>> lstMarkList = new List<Tuple<int, bool, DateTime>>();

        public static void ClientAliveSystem_MarkTemporaryScanWithThread(int TemporaryScanId)
        {
            // Skips the mark when the last recorded event is a give-back of the same scan less
            // than 500 ms ago. For example, giving back scan 7 and marking it 300 ms later does
            // nothing, while marking it 600 ms later goes ahead.
            var r = lstMarkList.LastOrDefault();
            if (r != null)
            {
                if (r.Item1 == TemporaryScanId && r.Item2 == false)
                {
                    if ((DateTime.Now - r.Item3).TotalMilliseconds < 500)
                    {
                        return;
                    }
                }
            }

            // Makes sure a live registration id exists before it is sent to the procedure;
            // registration errors propagate from here.
            CheckAlive();

            // The mark is recorded before the database call, so it stays in the history even if
            // the call fails.
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, true, DateTime.Now));

            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_MarkTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;

                    // The result is thrown away, but ToString still throws if the procedure
                    // returns no result.
                    cmd.ExecuteScalar().ToString();

                }
            }
        }

        /// <summary>
        /// Registers again whenever ClientAliveSystem_Alive is false; unlike the tick loop, this
        /// lets registration errors reach the caller.
        /// </summary>
        private static void CheckAlive()
        {
            if (!ClientAliveSystem_Alive())
            {
                ClientAliveSystem_GetId();
            }
        }

        public static void ClientAliveSystem_GiveBackTemporaryScanWithThread(int TemporaryScanId, int SortOrderId)
        {
            // Records the give-back first, which the 500 ms check in
            // ClientAliveSystem_MarkTemporaryScanWithThread relies on. Unlike marking, this method
            // sends the cached id without calling CheckAlive.
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, false, DateTime.Now));
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_GiveBackTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId, @SortOrderId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;
                    cmd.Parameters.Add("@SortOrderId", System.Data.SqlDbType.Int).Value = SortOrderId;

                    cmd.ExecuteScalar().ToString();
                }
            }
        }

        /// <summary>
        /// Sends the cached id without checking it is alive and without recording anything in
        /// lstMarkList.
        /// </summary>
        public static void ClientAliveSystem_DeleteTemporaryScanWithThread(int TemporaryScanId)
        {
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand("exec spClientAliveSystem_DeleteTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = sqlConn;
                    cmd.Parameters.Add("@ClientAliveSystemId", System.Data.SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = TemporaryScanId;

                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
