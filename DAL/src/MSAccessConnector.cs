/*
 * Runs raw SQL text against an Access database file through the Jet OLE DB provider. The
 * constructor builds the connection string once from the file name and a password that
 * MiniCrypt.DecodeString unpacks. Every query method opens its own connection, runs the statement
 * and closes the connection again, so the methods share only that string. GetData, GetSingleRecord
 * and Exists get their reader from GetDataReader, while GetScalar builds its command inline.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.Common;

namespace DAL
{
    public class MSAccessConnector
    {
        private string _ConnectionString;        

        public MSAccessConnector(string filename)
        {
            string strPwd = "X^X-X^XPX^X]X/X_";
            _ConnectionString = String.Format(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}; User Id=admin; Jet OLEDB:Database Password=" + MiniCrypt.DecodeString(strPwd), filename);
        }

        public System.Collections.Generic.IEnumerable<DbDataRecord> GetData(string SQLStatement)
        {          
            // As an iterator this defers everything: the connection opens only when enumeration
            // starts and closes when enumeration ends or the enumerator is disposed.
            using (OleDbConnection cn = new OleDbConnection(_ConnectionString))
            using (OleDbDataReader dr = GetDataReader(SQLStatement, cn))                
            {
                foreach(DbDataRecord record in dr)
                    yield return record;
            }
        }
        
        public DbDataRecord GetSingleRecord(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(_ConnectionString))
            using (OleDbDataReader dr = GetDataReader(SQLStatement, cn))                
            {
                System.Data.Common.DbEnumerator e = (System.Data.Common.DbEnumerator)dr.GetEnumerator();
                e.MoveNext();
                return (System.Data.Common.DbDataRecord)e.Current;
            }
        }

        public T GetScalar<T>(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(_ConnectionString))
            {
                OleDbCommand cmd = cn.CreateCommand();
                cmd.CommandText = SQLStatement;
                cmd.CommandType = System.Data.CommandType.Text;
                cn.Open();
                // The boxed result is unboxed straight to T, so T must match its exact runtime
                // type; an Int32 result cannot be read as Int64.
                return (T)cmd.ExecuteScalar();
            }
        }

        public bool Exists(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(_ConnectionString))
            using (OleDbDataReader dr = GetDataReader(SQLStatement, cn))
            {
                return dr.HasRows;                
            }
        }

        private OleDbDataReader GetDataReader(string SQLStatement, OleDbConnection cn)
        {
            OleDbCommand cmd = cn.CreateCommand();
            cmd.CommandText = SQLStatement;
            cmd.CommandType = System.Data.CommandType.Text;
            cn.Open();
            return cmd.ExecuteReader();
        }
    }
}
