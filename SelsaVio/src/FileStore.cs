/*
 * Stores and reads binary files by ID in the update database through stored procedures. GetFile
 * opens and closes its own connection from Fixwerte.GetConnString(Fixwerte.UPD, true). AddFile and
 * DeleteFile run on the caller's connection and transaction, so the caller decides when their
 * changes are committed.
 */
using System.Data;
using System.Data.SqlClient;

namespace SelsaVio
{
    public class FileStore
    {
    }

    public static class FileStoreDAL
    {
        public const int FileIdLength = 100;

        /// <summary>
        /// Liest File aus DB (oder gibt null wenn es nicht existiert)
        /// </summary>
        public static byte[] GetFile(string FileId)
        {
            using (SqlConnection cnn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.UPD, true)))
            {
                cnn.Open();

                using (SqlCommand cmdS = new SqlCommand())
                {
                    cmdS.Connection = cnn;

                    // The text starts with the procedure name, so SQL Server runs it as a
                    // procedure call with @FileId as argument.
                    cmdS.CommandText = "spFileStore_GetFile @FileId";

                    cmdS.Parameters.Add("@FileId", SqlDbType.NVarChar, FileIdLength).Value = FileId;

                    using (var dr = cmdS.ExecuteReader())
                    {
                        // Only the first row is used. A NULL Data column also yields null, the
                        // same as a missing file.
                        if (dr.Read())
                            return DALH.GetValue<byte[]>(dr, "Data");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the reported row count is above zero. Beschreibung is sized 50 and
        /// Node 25.
        /// </summary>
        public static bool AddFile(string Beschreibung, string Node, string FileId, byte[] Data, SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmdS = new SqlCommand())
            {
                cmdS.Connection = cn;
                cmdS.Transaction = st;

                cmdS.CommandText = "spFileStore_AddFile @Beschreibung, @Node, @FileId, @Data";

                cmdS.Parameters.Add("@Beschreibung", SqlDbType.NVarChar, 50).Value = Beschreibung;
                cmdS.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Node;
                cmdS.Parameters.Add("@FileId", SqlDbType.NVarChar, FileIdLength).Value = FileId;
                // VarBinary has no size here, so the size follows the length of the byte array.
                cmdS.Parameters.Add("@Data", SqlDbType.VarBinary).Value = Data;

                return cmdS.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Uses the caller's transaction. Returns whether at least one affected row is reported.
        /// </summary>
        public static bool DeleteFile(string FileId, SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmdS = new SqlCommand())
            {
                cmdS.Transaction = st;
                cmdS.Connection = cn;

                cmdS.CommandText = "spFileStore_DeleteFile @FileId";

                cmdS.Parameters.Add("@FileId", SqlDbType.NVarChar, FileIdLength).Value = FileId;

                return cmdS.ExecuteNonQuery() >= 1;
            }
        }
    }
}
