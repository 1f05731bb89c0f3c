using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAL;
using Xunit;

namespace Tests.DAL
{
    public class WawiCouponExportTests
    {
        /// <summary>
        /// Random GUIDs are created once per run and shared by both theory cases.
        /// </summary>
        static readonly Guid Neu = Guid.NewGuid(), Alt = Guid.NewGuid(), Weg = Guid.NewGuid();

        static Coupon NewCoupon(Guid guid, string bez)
        {
            return new Coupon
            {
                DatendienstGuid = guid, PZN = "1234567", Bezeichnung = bez, Von = new DateTime(2024, 1, 1), Bis = new DateTime(2024, 12, 31),
                IstAktivApo = true, ProduktausloesungApo = true,
                Initiator = new Unternehmen { Bezeichnung = "Initiator" }, Abwickler = new Unternehmen { Bezeichnung = "Abwickler" }
            };
        }

        [Theory]
        [InlineData(WawiCouponExport.WAWI_DALTATRO1, "daltatro", "5 € Rabatt")]
        [InlineData(WawiCouponExport.WAWI_DALTATRO2, "PROKAS", "5 EUR Rabatt")]
        public void InsertUpdateCouponsBuildsStatementsAndParameters(int wawi, string schema, string bezeichnung)
        {
            var conn = new RecConnection();
            // The database holds Alt (still posted) and Weg (no longer posted); Neu is new.
            conn.Keys = new[] { Alt.ToString("D"), Weg.ToString("D") };
            // The third coupon has no DatendienstGuid. The single INSERT asserted below shows that
            // it produces no row.
            var lst = new List<Coupon> { NewCoupon(Neu, "5 € Rabatt"), NewCoupon(Alt, "Alt"), new Coupon { Bezeichnung = "nicht gepostet" } };

            string fehler = null;
            // The log callback captures the error text so a failed call reports why.
            WawiCouponExport.SetSchreibeLog(m => fehler = m);
            Assert.True(WawiCouponExport.InsertUpdateCoupons(lst, conn, wawi, true, false), fehler);

            // Coup_DBVersion is missing (the fake throws), so the tables are created first.
            Assert.Contains(conn.Log, c => c.Sql.StartsWith("CREATE TABLE " + schema + ".Coup_DBVersion"));
            Assert.True(conn.Committed);
            var aktiv = conn.Log.Single(c => c.Sql.StartsWith("INSERT INTO " + schema + ".Coup_CouponingAktiv"));
            Assert.Equal(new object[] { "T" }, aktiv.Values);
            // Weg is in the database but not in the list, so only it is deleted.
            var del = conn.Log.Single(c => c.Sql.StartsWith("DELETE FROM " + schema + ".Coup_Coupon WHERE"));
            Assert.Equal(new object[] { Weg.ToString("D") }, del.Values);

            var ins = conn.Log.Single(c => c.Sql.StartsWith("INSERT INTO " + schema + ".Coup_Coupon("));
            // The 34 placeholders must match the 34 positional parameters. The UPDATE below has
            // 35: the same 34 columns plus the key for WHERE at index 34.
            Assert.Equal(34, ins.Sql.Count(ch => ch == '?'));
            Assert.Equal(34, ins.Values.Length);
            Assert.Equal(Neu.ToString("D"), ins.Values[0]);
            Assert.Equal(bezeichnung, ins.Values[2]);
            Assert.Equal(DBNull.Value, ins.Values[3]);      // Bemerkung null
            Assert.Equal("Initiator", ins.Values[22]);
            Assert.Equal("F", ins.Values[29]);              // ProduktausloesungApo && Parameter (false)
            Assert.Equal("T", ins.Values[30]);              // IstAktivApo
            // CreateParameter on the fake throws, so the export must build its ODBC parameters
            // itself.
            Assert.All(ins.Params, p => Assert.IsType<System.Data.Odbc.OdbcParameter>(p));

            var upd = conn.Log.Single(c => c.Sql.StartsWith("UPDATE " + schema + ".Coup_Coupon SET DatendienstGuid=?"));
            Assert.Equal(35, upd.Values.Length);
            Assert.Equal(Alt.ToString("D"), upd.Values[0]);
            Assert.Equal(Alt.ToString("D"), upd.Values[34]);
            // CouponPZN rows are filled by INSERT ... SELECT from Coup_Coupon, not row by row.
            Assert.Contains(conn.Log, c => c.Sql.Contains("INSERT INTO " + schema + ".Coup_CouponPZN") && c.Sql.Contains("FROM " + schema + ".Coup_Coupon"));
        }

        class Rec { public string Sql; public IDataParameter[] Params; public object[] Values; }

        /// <summary>
        /// This fake connection records every non-query. Rollback does nothing, so Committed stays
        /// false unless Commit was called.
        /// </summary>
        class RecConnection : IDbConnection
        {
            public List<Rec> Log = new List<Rec>();
            public string[] Keys = new string[0];
            public bool Committed;
            public string ConnectionString { get; set; }
            public int ConnectionTimeout => 0;
            public string Database => "";
            public ConnectionState State => ConnectionState.Open;
            public IDbTransaction BeginTransaction() => new RecTransaction { Conn = this };
            public IDbTransaction BeginTransaction(IsolationLevel il) => BeginTransaction();
            public void ChangeDatabase(string databaseName) { }
            public void Close() { }
            public IDbCommand CreateCommand() => new RecCommand { Conn = this };
            public void Open() { }
            public void Dispose() { }
        }

        class RecTransaction : IDbTransaction
        {
            public RecConnection Conn;
            public IDbConnection Connection => Conn;
            public IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
            public void Commit() { Conn.Committed = true; }
            public void Rollback() { }
            public void Dispose() { }
        }

        /// <summary>
        /// ArrayList supplies the positional collection. Lookup by name always fails, so the
        /// parameters must be added in order.
        /// </summary>
        class RecParams : ArrayList, IDataParameterCollection
        {
            public object this[string name] { get => null; set { } }
            public bool Contains(string name) => false;
            public int IndexOf(string name) => -1;
            public void RemoveAt(string name) { }
        }

        class RecCommand : IDbCommand
        {
            public RecConnection Conn;
            public string CommandText { get; set; }
            public int CommandTimeout { get; set; }
            public CommandType CommandType { get; set; }
            public IDbConnection Connection { get; set; }
            public IDataParameterCollection Parameters { get; } = new RecParams();
            public IDbTransaction Transaction { get; set; }
            public UpdateRowSource UpdatedRowSource { get; set; }
            public void Cancel() { }
            public IDbDataParameter CreateParameter() => throw new NotSupportedException();
            public void Prepare() { }
            public void Dispose() { }

            public int ExecuteNonQuery()
            {
                // Values are captured at execution time, so a command run again with new values
                // leaves earlier log entries unchanged.
                var ps = ((RecParams)Parameters).Cast<IDataParameter>().ToArray();
                Conn.Log.Add(new Rec { Sql = CommandText.Trim(), Params = ps, Values = ps.Select(p => p.Value).ToArray() });
                return 1;
            }

            public object ExecuteScalar()
            {
                // Any scalar query on Coup_DBVersion fails as a missing table would, which drives
                // the export into creating its tables.
                if (CommandText.Contains("Coup_DBVersion")) throw new InvalidOperationException("table does not exist");
                return null;
            }

            public IDataReader ExecuteReader()
            {
                var t = new DataTable();
                t.Columns.Add("DatendienstGuid");
                t.Columns.Add("CouponDatendienstGuid");
                // Only the key query on Coup_Coupon returns the stored GUIDs. Queries naming
                // CouponDatendienstGuid get an empty table. Both columns exist so either kind of
                // reader finds its column.
                if (CommandText.Contains(".Coup_Coupon") && !CommandText.Contains("CouponDatendienstGuid"))
                    foreach (string k in Conn.Keys) t.Rows.Add(k, null);
                return t.CreateDataReader();
            }

            public IDataReader ExecuteReader(CommandBehavior behavior) => ExecuteReader();
        }
    }
}
