using System;
using System.Data;
using System.Text;

namespace DAL
{
    /// <summary>
    /// Gibt alle Zeilen eines Readers als Text-Tabelle für das Log aus.
    /// </summary>
    public static class QueryFormatter
    {
        /// <summary>
        /// Reads the reader to its end. Values are looked up by column name, and headers are only
        /// printed, so the two arrays may differ in length.
        /// </summary>
        public static string FormatQuery(IDataReader reader, string[] headers, string[] columns)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Join(" | ", headers));
            while (reader.Read())
            {
                string[] values = new string[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                    values[i] = Convert.ToString(reader[columns[i]]);
                sb.AppendLine(string.Join(" | ", values));
            }
            return sb.ToString();
        }
    }
}
