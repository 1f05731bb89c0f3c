using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace SelsaVio
{
    /// <summary>
    /// SQL-Server-Instanzen im Netzwerk, wie sie der SQL Browser meldet.
    /// </summary>
    public static class SQLUtils
    {
        public class SQLInstance
        {
            public string ServerName { get; set; }
            public string InstanceName { get; set; }
        }

        public static List<SQLInstance> GetInstances()
        {
            List<SQLInstance> lst = new List<SQLInstance>();
            foreach (DataRow row in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                lst.Add(new SQLInstance() { ServerName = row["ServerName"] as string ?? "", InstanceName = row["InstanceName"] as string ?? "" });
            return lst;
        }
    }
}
