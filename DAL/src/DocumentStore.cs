/*
 * Stores and reads document bytes in a separate SQL Server database, whose name comes from the
 * DokumentDBInfo row of the main entity context. Both paths first upgrade that database's schema
 * step by step to version 102. Each then opens a SqlConnection using the main connection string
 * with the catalog switched to that name. AddToStore also creates the document database when no
 * info row exists.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    public static class DocumentStore
    {
        /// <summary>
        /// Schema versions in upgrade order; UpdateDokDB moves a database from 100 to 101 and from
        /// 101 to 102.
        /// </summary>
        public const Int32 DBVERSION100 = 100;
        public const Int32 DBVERSION101 = 101;
        public const Int32 DBVERSION102 = 102;

        public const Int32 LATESTDOCDBVERSION = DBVERSION102;

        public class DBDokumentStoreResult
        {
            public Int32 DokumentId { get; set; }
            public DokumentDBInfo DokumentDB { get; set; }
        }

        public static DBDokumentStoreResult AddToStore(AIT2COUPEntities en, byte[] data)
        {
            // A StoreWins refresh discards cached values, so the check below sees the row as it is
            // in the database.
            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.DokumentDBInfo);
            DokumentDBInfo ddi = en.DokumentDBInfo.FirstOrDefault();
            
            if (ddi != null)
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, ddi);

            // Creates the document database through SPAccess.CreateDokumentDB and reads the info
            // row again. If it is still missing, the exception below is thrown.
            if (ddi == null)
            {
                SPAccess.CreateDokumentDB();
                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, en.DokumentDBInfo);
                ddi = en.DokumentDBInfo.FirstOrDefault();
            }
            if (ddi != null)
            {
                UpdateDokDB(ddi);
            }

            ddi = en.DokumentDBInfo.FirstOrDefault();

            if (ddi == null)
                throw new Exception("Dokumentarchiv nach Anlage nicht gefunden! Kontaktieren Sie bitte Ihren Kundenbetreuer!");

            SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(ViewAccess.GetConn());
            scsb.InitialCatalog = ddi.Name;
            using (SqlConnection sqlconn = new SqlConnection(scsb.ToString()))
            {
                sqlconn.Open();

                // Inserts the bytes with UebungsModus false and returns the new identity value,
                // cast to int, as DokumentId.
                using (SqlCommand cmd = new SqlCommand("INSERT INTO DokumentDaten(Daten, UebungsModus) VALUES(@Daten, @UebungsModus); SELECT cast(SCOPE_IDENTITY() AS int)"))
                {
                    cmd.Connection = sqlconn;
                    cmd.Parameters.Add("@Daten", SqlDbType.VarBinary).Value = data;
                    cmd.Parameters.Add("@UebungsModus", SqlDbType.Bit).Value = false;
                    return new DBDokumentStoreResult()
                    {
                        DokumentId = (Int32)cmd.ExecuteScalar(),
                        DokumentDB = ddi
                    };
                }
            }
        }


        private static void UpdateDokDB(DokumentDBInfo ddi)
        {
            // The two checks run in sequence, and ddi is refreshed after the first step. A
            // version-100 database therefore also passes the second check and ends at 102; any
            // other version is left unchanged.
            if (ddi.DBVersion == DBVERSION100)
            {
                SPAccess.UpdateDokumentDB(DBVERSION101);
                ddi.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, ddi);
            }
            if (ddi.DBVersion == DBVERSION101)
            {
                SPAccess.UpdateDokumentDB(DBVERSION102);
                ddi.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, ddi);
            }
        }

        /// <summary>
        /// Returns only the Daten column, or null when no row has that id.
        /// </summary>
        public static byte[] GetFromStore(DokumentDBInfo dokumentDBInfo, Int32 DokumentId)
        {
            UpdateDokDB(dokumentDBInfo);

            SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(ViewAccess.GetConn());
            scsb.InitialCatalog = dokumentDBInfo.Name;
            using (SqlConnection sqlconn = new SqlConnection(scsb.ToString()))
            {
                sqlconn.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT Daten, UebungsModus FROM DokumentDaten WHERE DokumentDatenNr = @DokumentDatenNr"))
                {
                    cmd.Connection = sqlconn;

                    cmd.Parameters.Add("@DokumentDatenNr", SqlDbType.Int).Value = DokumentId;

                    using (SqlDataReader sqldr = cmd.ExecuteReader())
                    {
                        if (sqldr.Read())
                        {
                            byte[] data = sqldr.GetValue<byte[]>("Daten");
                            Boolean UebungsModus = sqldr.GetValue<Boolean>("UebungsModus");

                            return data;
                        }
                    }
                }
            }
            return null;
        }
    }
}
