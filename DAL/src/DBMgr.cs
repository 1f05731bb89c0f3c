using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;

namespace DAL
{
    /// <summary>
    /// Befehle und positionale Parameter (?) für die Coup_-Tabellen der Warenwirtschaft (Oracle oder DB2).
    /// </summary>
    public static class DBMgr
    {
        public enum DBType { Oracle, DB2 }

        public static DBType DBTYP = DBType.Oracle;

        public static IDbCommand GetCommand(string sql, IDbConnection conn, IDbTransaction trans)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = trans;
            return cmd;
        }

        public static void AddParam(IDbCommand cmd, string name, OleDbType oleDbType, OdbcType odbcType, object value)
        {
            AddParam(cmd, name, oleDbType, odbcType, 0, value);
        }

        /// <summary>
        /// Hängt einen OleDbParameter an einen OleDbCommand, sonst einen OdbcParameter; bool wird "T"/"F", null wird DBNull.
        /// </summary>
        public static void AddParam(IDbCommand cmd, string name, OleDbType oleDbType, OdbcType odbcType, int size, object value)
        {
            // Runs before the null check. Bools become "T"/"F" to fit char(1) flag columns.
            if (value is bool)
                value = (bool)value ? "T" : "F";
            if (value == null)
                value = DBNull.Value;

            IDbDataParameter p;
            // OleDb and Odbc bind ? placeholders by position, not by name, so AddParam calls must
            // follow the placeholder order in the SQL.
            if (cmd is OleDbCommand)
                p = new OleDbParameter(name, oleDbType);
            else
                p = new OdbcParameter(name, odbcType);
            if (size > 0)
                p.Size = size;
            p.Value = value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Legt die Coup_-Tabellen an, wenn es &lt;Schema&gt;.Coup_DBVersion noch nicht gibt.
        /// </summary>
        public static void CreateDB_UpgradeDB(DBType typ, IDbConnection conn)
        {
            string schema = typ == DBType.Oracle ? WawiCouponExport.DALTATRO : WawiCouponExport.PROKAS;
            try
            {
                // Any exception from this probe is taken to mean the version table is missing, and
                // creation follows.
                using (IDbCommand cmd = GetCommand("SELECT Versionsnummer FROM " + schema + ".Coup_DBVersion", conn, null))
                {
                    cmd.ExecuteScalar();
                }
                // An existing version table ends the method without its number being read.
                return;
            }
            catch (Exception ex)
            {
                Logging.WriteMessage("DBMgr.CreateDB_UpgradeDB", schema + ".Coup_DBVersion: " + ex.Message);
            }

            // InitUpgrade runs before Init, so the version table entries come first in lstCreates.
            DBVersionBase version = typ == DBType.Oracle ? (DBVersionBase)new OracleVersion001() : new DB2Version001();
            ((IDBVersionInit)version).InitUpgrade();
            ((IDBVersionInit)version).Init();
            version.UpgradeDB(conn);
        }
    }
}
