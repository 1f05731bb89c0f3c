/*
 * Reads and writes update records through stored procedures and maps their rows to DUpdateInfo
 * objects. Each method takes an open connection and a transaction from the caller and wraps one
 * procedure call. The reading methods share GetUpdateInfoFromDR for the column mapping. The
 * constants at the end hold the one-character type codes passed as the @Typ parameter, together
 * with file name prefixes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace SelsaVio.DAL
{
    public class DUpdateInfo
    {
        /// <summary>
        /// Record key, passed back to SetUpdateInfoEingespielt and DelUpdateInfo.
        /// </summary>
        public int UpdateInfoId { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileInfoVersion { get; set; }
        /// <summary>
        /// Holds the one-character type code as a string, although the methods take it as a char.
        /// </summary>
        public string Typ { get; set; }
        public string FileId { get; set; }
        
        /// <summary>
        /// Returns the first row that spUpdate_GetLastUpdate delivers for the given type code, or
        /// null when no row comes back; any further rows are ignored.
        /// </summary>
        public static DUpdateInfo GetLastUpdateInfoFromStore(char typ, SqlConnection cn, SqlTransaction st, bool bGetToDelete = false)
        {
            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdate_GetLastUpdate @Typ";
                sc.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = typ;

                using (SqlDataReader dr = sc.ExecuteReader())
                {
                    if (dr.Read())
                        return GetUpdateInfoFromDR(dr);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern with spUpdate_GetFirstNewUpdate: the first row or null, with further rows
        /// ignored.
        /// </summary>
        public static DUpdateInfo GetFirstNewUpdateInfoFromStore(char typ, SqlConnection cn, SqlTransaction st, bool bGetToDelete = false)
        {
            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdate_GetFirstNewUpdate @Typ";
                sc.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = typ;

                using (SqlDataReader dr = sc.ExecuteReader())
                {
                    if (dr.Read())
                        return GetUpdateInfoFromDR(dr);
                }
            }

            return null;
        }

        /// <summary>
        /// Calls spUpdate_SetEingespielt for one record key. The affected-row count is not checked,
        /// so an unknown key passes without notice.
        /// </summary>
        public static void SetUpdateInfoEingespielt(SqlConnection cn, SqlTransaction st, int UpdateInfoId)
        {
            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdate_SetEingespielt @UpdateInfoId";
                sc.Parameters.Add("@UpdateInfoId", SqlDbType.Int).Value = UpdateInfoId;

                sc.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Collects every returned row, passing the codes TYP_PV_I and TYP_STAMM to the procedure.
        /// When nothing matches, the result is an empty list rather than null.
        /// </summary>
        public static List<DUpdateInfo> GetUpdateInfoFromStoreToDelete(SqlConnection cn, SqlTransaction st)
        {
            List<DUpdateInfo> DUis = new List<DUpdateInfo>();

            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdateInfo_GetOldFilesToDelete @Typ_PV_Incr, @Typ_Stamm";
                sc.Parameters.Add("@Typ_PV_Incr", SqlDbType.Char, 1).Value = TYP_PV_I;
                sc.Parameters.Add("@Typ_Stamm", SqlDbType.Char, 1).Value = TYP_STAMM;

                using (SqlDataReader dr = sc.ExecuteReader())
                {
                    while (dr.Read())
                        DUis.Add(GetUpdateInfoFromDR(dr));
                }
            }

            return DUis;
        }

        /// <summary>
        /// Columns are read by name, so every procedure that returns update rows must deliver all
        /// seven columns under these names.
        /// </summary>
        private static DUpdateInfo GetUpdateInfoFromDR(SqlDataReader dr)
        {
            return new DUpdateInfo
            {
                UpdateInfoId = DALH.GetValue<Int32>(dr, "UpdateInfoId"),
                FileSize = DALH.GetValue<long>(dr, "FileSize"),
                FileName = DALH.GetValue<string>(dr, "FileName"),
                LastModifiedDate = DALH.GetValue<DateTime>(dr, "LastModifiedDate"),
                FileInfoVersion = DALH.GetValue<string>(dr, "FileInfoVersion"),
                FileId = DALH.GetValue<string>(dr, "FileId"),
                Typ = DALH.GetValue<string>(dr, "Typ")
            };
        }

        /// <summary>
        /// Inserts one record with fixed declared parameter lengths: 100 for file name and id, 50
        /// for the version. Returns true when at least one row is reported as affected.
        /// </summary>
        public static bool InsLastUpdate(string strFileId, string strFileName, long lContentLength, DateTime dtLastChanged, char typ, string FileInfoVersion, SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdate_InsLastUpdate @FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion";
                sc.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = lContentLength;
                sc.Parameters.Add("@FileName", SqlDbType.NVarChar, 100).Value = strFileName;
                sc.Parameters.Add("@LastModifiedDate", SqlDbType.DateTime).Value = dtLastChanged;
                sc.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = typ;
                sc.Parameters.Add("@FileId", SqlDbType.NVarChar, 100).Value = strFileId;
                sc.Parameters.Add("@FileInfoVersion", SqlDbType.NVarChar, 50).Value = FileInfoVersion;

                return (sc.ExecuteNonQuery() > 0);
            }
        }

        /// <summary>
        /// Deletes a record by key; the result is false when the procedure reports no affected row.
        /// </summary>
        public static bool DelUpdateInfo(int UpdateInfoId, SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand sc = new SqlCommand())
            {
                sc.Connection = cn;
                sc.Transaction = st;

                sc.CommandText = "spUpdate_DeleteUpdateInfo @UpdateInfoId";
                sc.Parameters.Add("@UpdateInfoId", SqlDbType.Int).Value = UpdateInfoId;

                return (sc.ExecuteNonQuery() > 0);
            }
        }

        public const char TYP_PROG = 'X';   // X - Programm   (Update des gesamten Dienstes)
        public const char TYP_STAMM = 'S';  // S - Stammdaten (artikel/depotinformation und andere, die nur während der Öffnungszeit kommen) 
        public const char TYP_PV_F = 'P';   // P - PVDaten, wird von Schnittstelle nicht verwendet
        public const char TYP_PV_I = 'O';   // O - PVDaten, Packungsverkaufsinkrement
        
        public const string PRAEFIX_PROG_  = "COUP_zip_";
        public const string PRAEFIX_STAMM_ = "COUP_xml_";

        // Präfix der PV-Volldaten; wird noch nicht von der Schnittstelle verwendet.
        public const string PRAEFIX_ARTIKELSTAMM_PV_VOLL_ = "Daten";
        public const string PRAEFIX_ARTIKELSTAMM_PV_INKR_ = "PV";

    }
}
