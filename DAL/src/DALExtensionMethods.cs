/*
 * Nullable typed getters for DbDataRecord that find a column by name and turn DBNull into null, or
 * into an empty string for GetStringOrEmptyIfNull, instead of letting the typed getter throw. Each
 * method reads the value through the name indexer to test for DBNull, then resolves the ordinal
 * and calls the record's own typed getter, so the column is looked up twice.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

namespace DAL
{
	/// <summary>
	/// Stellt zusätzliche "Erweiterungsmethoden" für das DbDataRecord bereit.
	/// Der Vorteil ist, dass die Methoden nicht mehr die Ordinale des angeforderten Felder ermitteln müssen.
	/// </summary>
	public static class DALExtensionMethods
	{
		public static string GetStringEx(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name]) ? null : record.GetString(record.GetOrdinal(name));
		}

		public static string GetStringOrEmptyIfNull(this DbDataRecord record, string name)
		{
			// Unlike GetStringEx, a NULL column yields "", so callers can concatenate or compare
			// the result without a null check.
			return Convert.IsDBNull(record[name]) ? "" : record.GetString(record.GetOrdinal(name));
		}

		/// <summary>
		/// The name is resolved by the indexer first, so an unknown column name throws there before
		/// GetOrdinal is reached.
		/// </summary>
		public static decimal? GetDecimal(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (decimal?)null
					   : record.GetDecimal(record.GetOrdinal(name));
		}
		

		public static Int64? GetInt64(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (Int64?)null
					   : record.GetInt64(record.GetOrdinal(name));
		}

		public static int? GetInt32(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (int?)null
					   : record.GetInt32(record.GetOrdinal(name));
		}

		public static short? GetInt16(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (short?)null
					   : record.GetInt16(record.GetOrdinal(name));
		}

		public static byte? GetByte(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (byte?)null
					   : record.GetByte(record.GetOrdinal(name));
		}

		public static bool? GetBoolean(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (bool?)null
					   : record.GetBoolean(record.GetOrdinal(name));
		}

		public static DateTime? GetDateTime(this DbDataRecord record, string name)
		{
			return Convert.IsDBNull(record[name])
					   ? (DateTime?)null
					   : record.GetDateTime(record.GetOrdinal(name));
		}
	}
}
