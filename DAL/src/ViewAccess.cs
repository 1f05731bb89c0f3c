/*
 * Static SQL Server access. Each public method opens its own SqlConnection from GetConn, runs one
 * view query, stored procedure or update, disposes the connection through using, and maps rows
 * into small carrier objects such as DVIdChangeset, DPZNLine and DTemporaryScan. The static
 * ConnectionString is the shared state every call depends on, so it has to be assigned first. The
 * Parameter setters first call GetParameterExists, which opens a connection of its own, and update
 * only when the table has rows. The TemporaryScan readers skip locked rows and return fallback
 * values instead of throwing, while the writers let exceptions propagate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Diagnostics;

namespace DAL
{
	public static class ViewAccess
	{
		/// <summary>
		/// Every query method reads this through GetConn, and a null value makes the first query
		/// throw NullReferenceException because GetConn calls Replace on it.
		/// </summary>
		public static string ConnectionString
		{
			get;
			set;
		}

		public static string ConnectionStringProgAdmin
		{
			get;
			set;
		}

		/// <summary>
		/// Removes only the exact, case-sensitive text ";MultipleActiveResultSets=True", so
		/// "Server=a;MultipleActiveResultSets=True;Database=b" becomes "Server=a;Database=b". A
		/// differently cased form of the setting, or one at the start of the string, stays in
		/// place.
		/// </summary>
		public static string GetConn()
		{
			return ConnectionString.Replace(";MultipleActiveResultSets=True", "");
		}

		/// <summary>
		/// Applies the same removal to ConnectionStringProgAdmin, with the same null rule.
		/// </summary>
		public static string GetConnProgAdmin()
		{
			return ConnectionStringProgAdmin.Replace(";MultipleActiveResultSets=True", "");
		}

		/// <summary>
		/// Turns a status code into a display label: 0 and -1 give an empty string, each listed
		/// BelegConf constant gives its own text, and any other value gives the default label.
		/// These case labels require BelegConf's values to be constants distinct from each other
		/// and from 0 and -1, or the switch does not compile.
		/// </summary>
		public static string GetHCStatus(int HCStatus)
		{
			switch (HCStatus)
			{
				default:
					return "Unbekannt";
				case BelegConf.MANUAL:
					return "Manuell gemeldet";
				case BelegConf.UPLOADING:
					return "Hochladen...";
				case BelegConf.ONLYADDED:
					return "Sendebereit";
				case BelegConf.ERROR_UPLOAD:
					return "Fehler b. Sendung";
				case BelegConf.UPLOAD_OK:
					return "Bestätigung OK";
				case BelegConf.UPLOAD_DIFFERENT:
					return "Bestätigung abweichend";
				case BelegConf.NACHTR_KORRIGIERT:
					return "nachtr. korrigiert";
				case 0:
				case -1:
					return "";
			}
		}

        /// <summary>
        /// Returns the same fixed query text whatever arguments are passed, because command is
        /// overwritten before it is used.
        /// </summary>
        private static string GetQueryTextJournalView(int Jahr, int KundeNr, int UnternehmenNr, int Monat, string command, int? iSpecific)
		{
			command = "SELECT * FROM vwJournal";
			command += " ORDER BY JournalNummer DESC";
			return command;
		}

		/// <summary>
		/// Joins two results that are read one after the other on separate connections. For
		/// example, a checksum "__x" and a version "42" give "__x42".
		/// </summary>
		public static string GetJournalSMStammCS()
		{
			return ViewAccess.GetJournalCS() + ViewAccess.GetCoupVersion();
		}
		
		public static string GetJournalCS()
		{
			string retVal = "";
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				// Everything after the two dashes is a SQL comment, so the procedure runs with no
				// arguments.
				using (SqlCommand sqlCommand = new SqlCommand("exec spGetJournalCS --@Jahr", sqlConn))
				{
                    Stopwatch s = new Stopwatch();
                    s.Start();
					object res = sqlCommand.ExecuteScalar();
                    s.Stop();

					// ExecuteScalar yields null when no row comes back and DBNull when the first
					// column is NULL, and both cases leave retVal empty.
					if (res != DBNull.Value && res != null)
						retVal = res.ToString();
				}
			}
			// The prefix is added in every case, so an empty result still returns "__".
			return "__" + retVal;
		}

		/// <summary>
		/// Same single-value read as GetJournalCS but without the prefix; it returns an empty
		/// string when there is no value.
		/// </summary>
		public static string GetProtokollCS()
		{
			string retVal = "";
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("exec spGetProtokollCS", sqlConn))
				{
                    
					object res = sqlCommand.ExecuteScalar();
					if (res != DBNull.Value && res != null)
						retVal = res.ToString();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Opens and disposes its own connection and delegates to the overload below.
		/// </summary>
		public static string GetCoupVersion()
		{
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				return ViewAccess.GetCoupVersion(sqlConn);
			}
		}



		/// <summary>
		/// Runs on a connection the caller has already opened. The command takes the transaction
		/// that DALFixwerte.FetchTransaction returns for that connection, because SqlClient refuses
		/// to run a command on a connection with a pending local transaction unless the command is
		/// enrolled in it.
		/// </summary>
		public static string GetCoupVersion(SqlConnection sqlConn)
		{
			using (SqlCommand sqlCommand = new SqlCommand("SELECT MX From vwCouponVersion", sqlConn))
			{
				sqlCommand.Transaction = DALFixwerte.FetchTransaction(sqlConn);

				using (SqlDataReader reader = sqlCommand.ExecuteReader())
				{
					// Only the first row is used. With no row the method returns an empty string;
					// otherwise it returns MX as text, so 1234 gives "1234".
					if (reader.Read())
					{
						long lversion = DALH.GetValue<long>(reader, "MX");
						return lversion.ToString();
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Builds one DVIdChangeset per row of vwAktionMitVersion, copying Id, RefNr, Typ and the
		/// raw LastChanged bytes.
		/// </summary>
		public static List<DVIdChangeset> GetAktionWithVersion()
		{
			List<DVIdChangeset> retVal = new List<DVIdChangeset>();
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM vwAktionMitVersion", sqlConn))
				{
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							DVIdChangeset row = new DVIdChangeset();

							row.Id = DALH.GetValue<int>(reader, "Id");
							row.RefId = DALH.GetValue<int>(reader, "RefNr");
							row.Changeset = DALH.GetValue<byte[]>(reader, "LastChanged");
							row.Typ = DALH.GetValue<int>(reader, "Typ");
							// BitConverter reads the first eight bytes in the machine's byte order
							// without reordering them. A null or shorter LastChanged makes it
							// throw, which ends the whole read.
							row.LChangeset = BitConverter.ToInt64(row.Changeset, 0);
							retVal.Add(row);
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Same mapping as GetAktionWithVersion, applied to vwCouponMitVersion.
		/// </summary>
		public static List<DVIdChangeset> GetCoupWithVersion()
		{
			List<DVIdChangeset> retVal = new List<DVIdChangeset>();
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM vwCouponMitVersion", sqlConn))
				{
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							DVIdChangeset row = new DVIdChangeset();

							row.Id = DALH.GetValue<int>(reader, "Id");
							row.RefId = DALH.GetValue<int>(reader, "RefNr");
							row.Changeset = DALH.GetValue<byte[]>(reader, "LastChanged");
							row.Typ = DALH.GetValue<int>(reader, "Typ");
							row.LChangeset = BitConverter.ToInt64(row.Changeset, 0);
							retVal.Add(row);
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Like GetCoupVersion, but on its own connection and without a transaction: it returns the
		/// first row's MX as text, or an empty string when the view returns no row.
		/// </summary>
		public static string GetUnternehmenVersion()
		{
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT MX From vwUnternehmenVersion", sqlConn))
				{
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						if (reader.Read())
						{
							long lversion = DALH.GetValue<long>(reader, "MX");
							return lversion.ToString();
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Same mapping as GetAktionWithVersion, applied to vwUnternehmenMitVersion, including the
		/// eight-byte LChangeset rule.
		/// </summary>
		public static List<DVIdChangeset> GetUnternehmenWithVersion()
		{
			List<DVIdChangeset> retVal = new List<DVIdChangeset>();
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM vwUnternehmenMitVersion", sqlConn))
				{
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							DVIdChangeset row = new DVIdChangeset();
							row.Id = DALH.GetValue<int>(reader, "Id");
							row.RefId = DALH.GetValue<int>(reader, "RefNr");
							row.Changeset = DALH.GetValue<byte[]>(reader, "LastChanged");
							row.Typ = DALH.GetValue<int>(reader, "Typ");
							row.LChangeset = BitConverter.ToInt64(row.Changeset, 0);
							retVal.Add(row);
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns a marker for the scan queue built as "Changeset__Zeilen" from the first row, so
		/// 17 and 3 give "17__3". Both an empty table and any exception give the text "NULL".
		/// </summary>
		public static string GetDocumentQueueCS()
		{
			try
			{
				using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
				{
					sqlConn.Open();
                    // READPAST skips rows that other sessions hold locked instead of waiting for
                    // them. If either column is NULL, the concatenation is NULL under SQL Server's
                    // default setting, and DBNull.ToString then gives an empty string rather than
                    // "NULL".
                    using (SqlCommand sqlCommand = new SqlCommand("SELECT cast(Changeset as varchar(50)) + '__' + cast(Zeilen as varchar(50)) FROM TemporaryScanChangeset WITH(READPAST)", sqlConn))
					{
						object retVal = sqlCommand.ExecuteScalar();
						if (retVal == null)
							return "NULL";
						return retVal.ToString();
					}
				}
			}
			catch (Exception ec)
			{
				return "NULL";
			}
		}

		/// <summary>
		/// Reads every unclaimed scan of one queue, meaning rows with no ClientAliveSystemId, in
		/// SortOrderId order with TemporaryScanId breaking ties. READPAST leaves out rows that
		/// other sessions hold locked, so a row can be missing now and appear on a later call. Any
		/// exception returns null, which callers can tell apart from an empty list meaning there
		/// are no rows.
		/// </summary>
		public static List<DTemporaryScan> GetDocumentQueue(int iQueue)
		{
			try
			{
				List<DTemporaryScan> retVal = new List<DTemporaryScan>();
				using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
				{
					sqlConn.Open();
					using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM TemporaryScan with(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", sqlConn))
					{
						sqlCommand.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;
						using (SqlDataReader reader = sqlCommand.ExecuteReader())
						{
							while (reader.Read())
							{
								DTemporaryScan temScan = new DTemporaryScan();
								temScan.TemporaryScanId = DALH.GetValue<int>(reader, "TemporaryScanId");
								temScan.SortOrderId = DALH.GetValue<int>(reader, "SortOrderId");
                                temScan.Typ = DALH.GetValue<string>(reader, "Typ");
								temScan.SVNummer = DALH.GetValue<string>(reader, "SVNr");
								temScan.RezeptNummer = DALH.GetValue<string>(reader, "RezeptNr");
								temScan.VignetteNummer = DALH.GetValue<string>(reader, "SGVignetteNr");
								temScan.NAR = DALH.GetValue<string>(reader, "NAR");
								temScan.HERNAR = DALH.GetValue<string>(reader, "HERNAR");
                                temScan.Rotation = DALH.GetValue<int>(reader, "Rotation");
								// Image columns that are DBNull are read as null.
								temScan.Data = DALH.GetValue<byte[]>(reader, "ImageBytes");
                                temScan.DataLowRes = DALH.GetValue<byte[]>(reader, "ImageBytesLowRes");
                                temScan.DataHighRes = DALH.GetValue<byte[]>(reader, "ImageBytesHighRes");
								retVal.Add(temScan);
							}
						}
					}
				}
				return retVal;
			}
			catch (Exception ec)
			{
				return null;
			}
		}

		/// <summary>
		/// Uses the same filter, order and null-on-failure as GetDocumentQueue but reads only the
		/// two ids and leaves the image columns unread. The other fields of each DTemporaryScan
		/// keep their defaults.
		/// </summary>
		public static List<DTemporaryScan> GetDocumentQueueOrderOnly(int iQueue)
		{
			try
			{
				List<DTemporaryScan> retVal = new List<DTemporaryScan>();
				using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
				{
					sqlConn.Open();
                    using (SqlCommand sqlCommand = new SqlCommand("SELECT SortOrderId, TemporaryScanId FROM TemporaryScan WITH(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", sqlConn))
					{
						sqlCommand.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;
						using (SqlDataReader reader = sqlCommand.ExecuteReader())
						{
							while (reader.Read())
							{
								DTemporaryScan temScan = new DTemporaryScan();
								temScan.TemporaryScanId = DALH.GetValue<int>(reader, "TemporaryScanId");
                                temScan.SortOrderId = DALH.GetValue<int>(reader, "SortOrderId");
								retVal.Add(temScan);
							}
						}
					}
				}
				return retVal;
			}
			catch (Exception ec)
			{
				return null;
			}
		}

		/// <summary>
		/// Deletes one scan row; an unknown id affects no row and raises no error.
		/// DEADLOCK_PRIORITY 5 is above the default of 0, so in a deadlock SQL Server prefers a
		/// lower-priority session as the victim. Exceptions reach the caller.
		/// </summary>
		public static void RemoveTemporaryDocument(int Id)
		{
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SET DEADLOCK_PRIORITY 5; DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId", sqlConn))
				{
					sqlCommand.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = Id;
					sqlCommand.ExecuteNonQuery();
				}
			}
		}
        /// <summary>
        /// Sets the stored rotation of one scan row with the same raised deadlock priority; an
        /// unknown id changes nothing.
        /// </summary>
        public static void UpdateRotation(int Id, int Rotation)
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("SET DEADLOCK_PRIORITY 5; UPDATE TemporaryScan SET Rotation = @Rotation WHERE TemporaryScanId = @TemporaryScanId", sqlConn))
                {
                    sqlCommand.Parameters.Add("@Rotation", SqlDbType.Int).Value = Rotation;
                    sqlCommand.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = Id;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }
		/// <summary>
		/// Hands the clearing of a whole queue to spDeleteTemporaryDocumentQueue; unlike the
		/// readers, this method lets failures propagate.
		/// </summary>
		public static void RemoveAllTemporaryDocument(int iQueue)
		{
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("spDeleteTemporaryDocumentQueue @QueueId", sqlConn))
				{
					sqlCommand.Parameters.Add("@QueueId", SqlDbType.Int).Value = iQueue;
					sqlCommand.ExecuteNonQuery();
				}
			}
		}

        /// <summary>
        /// Counts Beleg rows whose Storniert column is 0, parsing the scalar from its text form.
        /// </summary>
        public static int GetGutschriftsanforderungCount()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("SELECT Count(*) FROM Beleg WHERE Storniert = 0", sqlConn))
                {
                    return int.Parse(sqlCommand.ExecuteScalar().ToString());
                }
            }
        }

		/// <summary>
		/// Loads vwDistinctPZN into DPZNLine objects. A NULL PZN or GesamtBezeichnung becomes an
		/// empty string through ToString, and StaerkeStueckNr stays nullable.
		/// </summary>
		public static List<DPZNLine> GetPZNs()
		{
			List<DPZNLine> retVal = new List<DPZNLine>();
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM vwDistinctPZN", sqlConn))
				{
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							DPZNLine dL = new DPZNLine();
                            dL.PZN = Coupon.PadPZN(reader["PZN"].ToString());
                            // The hash is taken from the padded PZN. string.GetHashCode is not
                            // guaranteed to be stable across processes or runtime versions, so
                            // PZNHash is suitable only for in-memory lookups.
                            dL.PZNHash = dL.PZN.GetHashCode();
							dL.GesamtBezeichnung = reader["GesamtBezeichnung"].ToString();
							dL.Flunitrazepam = DALH.GetValue<bool>(reader, "Flunitrazepam");
							dL.IsSubstanz = DALH.GetValue<bool>(reader, "IsSubstanz");
							dL.StaerkeStueckNr = DALH.GetValue<int?>(reader, "StaerkeStueckNr");
                            dL.Term = DALH.GetValue<int>(reader, "Term");
							retVal.Add(dL);
						}
					}
				}
			}
			return retVal;
		}

        
        /// <summary>
        /// Reads Versionsnummer from DBVersion; with no row the scalar is null and the fixed
        /// fallback text is returned.
        /// </summary>
        public static string GetDBVersion()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("SELECT Versionsnummer FROM DBVersion", sqlConn))
                {
					string result = (string)sqlCommand.ExecuteScalar();
					if (result == null)
						return "unbekannte Version";
					return result;
                        
                }
            }
        }
        
        

        /// <summary>
        /// Returns true when Parameter has at least one row. COUNT(*) comes back as an int, so the
        /// cast holds.
        /// </summary>
        public static bool GetParameterExists()
        {
            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(*) FROM Parameter", sqlConn))
                {
                    int result = (int)sqlCommand.ExecuteScalar();
                    return result > 0;
                }
            }
        }

        /// <summary>
        /// Formats the first Parameter row as "AVSMandantId via AVSTNS", so 12 and "X" give "12 via
        /// X". An empty table returns a message without running the query.
        /// </summary>
        public static string GetAVSMandantId_TNS()
        {
            if(!GetParameterExists())
                return "Parameter-Tabelle ist leer!";

            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("SELECT AVSMandantId, AVSTNS FROM Parameter", sqlConn))
                {
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                            return reader["AVSMandantId"].ToString() + " via " + reader["AVSTNS"].ToString();
                    }
                }
            }
            return "Unbekannt";
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every Parameter row gets the value. The method
        /// returns false without writing when the table is empty; otherwise it returns whether any
        /// row was affected.
        /// </summary>
        public static bool SetAVSMandantId(int MandantId)
        {
            if (!GetParameterExists())
                return false;

            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("UPDATE Parameter SET AVSMandantId = @AVSMandantId", sqlConn))
                {
                    sqlCommand.Parameters.Add("@AVSMandantId", SqlDbType.Int).Value = MandantId;
                    return (sqlCommand.ExecuteNonQuery() > 0); 
                }
            }
        }

        /// <summary>
        /// Sets AVSTNS on every Parameter row, sending the value as nvarchar with size 50, and
        /// returns false when the table is empty.
        /// </summary>
        public static bool SetAVSTNS(string TNS)
        {
            if (!GetParameterExists())
                return false;

            using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
            {
                sqlConn.Open();
                using (SqlCommand sqlCommand = new SqlCommand("UPDATE Parameter SET AVSTNS = @AVSTNS", sqlConn))
                {
                    sqlCommand.Parameters.Add("@AVSTNS", SqlDbType.NVarChar, 50).Value = TNS;
                    sqlCommand.ExecuteNonQuery();
                    return (sqlCommand.ExecuteNonQuery() > 0);
                }
            }
        }

		/// <summary>
		/// Writes WawiTyp and Automatik together into every Parameter row, so both change in one
		/// statement.
		/// </summary>
		public static bool SetWaWiTyp(int WaWiTyp, bool Automatik)
		{
			if (!GetParameterExists())
				return false;

			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("UPDATE Parameter SET WawiTyp = @WaWiTyp, Automatik = @Automatik", sqlConn))
				{
					sqlCommand.Parameters.Add("@WaWiTyp", SqlDbType.Int).Value = WaWiTyp;
					sqlCommand.Parameters.Add("@Automatik", SqlDbType.Bit).Value = Automatik;
					sqlCommand.ExecuteNonQuery();
					return (sqlCommand.ExecuteNonQuery() > 0);
				}
			}
		}

		/// <summary>
		/// Returns the value from the first row, or 0 when the table is empty or the column is
		/// NULL. The unboxing cast requires the column to be an int.
		/// </summary>
		public static int GetWaWiTyp()
		{
			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("SELECT WawiTyp FROM Parameter", sqlConn))
				{
					object erg = sqlCommand.ExecuteScalar();
					if (erg != null && erg != DBNull.Value)
						return (int)erg;
				}
			}
			return 0;
		}

		/// <summary>
		/// Sets ZentraleInstanz on every Parameter row and returns false when the table is empty.
		/// </summary>
		public static bool SetZentral(bool bZentral)
		{
			if (!GetParameterExists())
				return false;

			using (SqlConnection sqlConn = new SqlConnection(ViewAccess.GetConn()))
			{
				sqlConn.Open();
				using (SqlCommand sqlCommand = new SqlCommand("UPDATE Parameter SET ZentraleInstanz = @Zentral", sqlConn))
				{
					sqlCommand.Parameters.Add("@Zentral", SqlDbType.Bit).Value = bZentral;
					sqlCommand.ExecuteNonQuery();
					return (sqlCommand.ExecuteNonQuery() > 0);
				}
			}
		}

        /// <summary>
        /// One row of a *MitVersion view: Changeset holds the raw LastChanged bytes and LChangeset
        /// their Int64 reading.
        /// </summary>
        public class DVIdChangeset
        {
            public int Id { get; set; }
            public int RefId { get; set; }
            public int Typ { get; set; }
            public byte[] Changeset { get; set; }
            public long LChangeset { get; set; }
        }


		/// <summary>
		/// One row of vwDistinctPZN; PZN holds the padded form and PZNHash is the hash of that
		/// padded form.
		/// </summary>
		public class DPZNLine
		{
			public string PZN { get; set; }
			public int PZNHash { get; set; }
			public string GesamtBezeichnung { get; set; }
			public bool Flunitrazepam { get; set; }
			public bool IsSubstanz { get; set; }
            public int Term { get; set; }
			public int? StaerkeStueckNr { get; set; }
		}
	}
    
}
