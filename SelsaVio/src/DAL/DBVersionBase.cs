/*
 * Runs the SQL held by a schema script, then grants execute rights again. A script class derives
 * from DBVersionBase and implements IDBVersionInit. DBUpgradeMgmt clears the lists, lets the Init
 * methods fill them with DBDefinition entries, and then calls UpgradeDB, which executes every
 * entry in a fixed order on the given connection and transaction.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
	/// <summary>
	/// Definition der Datenbank
	/// </summary>
	public interface IDBVersionInit
	{
		/// <summary>
		/// Erzeuge DB-Trigger
		/// </summary>
		void InitTriggers();

		/// <summary>
		/// Erzeuge Views
		/// </summary>
		void InitViews();

		/// <summary>
		/// Upgrade-Vorfunktion
		/// </summary>
		void InitUpgrade();

		/// <summary>
		/// Erzeuge Tabellen
		/// </summary>
		void InitTables();

		/// <summary>
		/// Erzeuge Funktionen
		/// </summary>
		void InitProcs();
	}

	/// <summary>
	/// Basisklasse für die Upgrade-Skripte
	/// </summary>
	public class DBVersionBase
	{
		/// <summary>
		/// Filled by the IDBVersionInit methods of a derived script and emptied by ClearLists;
		/// UpgradeDB reads them in its own fixed order, not in the order declared here.
		/// </summary>
		internal List<DBDefinition> lstTriggers = new List<DBDefinition>();
		internal List<DBDefinition> lstProcs = new List<DBDefinition>();
		internal List<DBDefinition> lstViews = new List<DBDefinition>();
		internal List<DBDefinition> lstCreates = new List<DBDefinition>();
		internal List<DBDefinition> lstUpgrade = new List<DBDefinition>();
		internal List<DBDefinition> lstPostUpgrade = new List<DBDefinition>();

		/// <summary>
		/// Löscht alle vorhandenen Listenelemente
		/// </summary>
		public void ClearLists()
		{
			lstTriggers.Clear();
			lstProcs.Clear();
			lstViews.Clear();
			lstCreates.Clear();
			lstUpgrade.Clear();
			lstPostUpgrade.Clear();
		}

		/// <summary>
		/// Ausführung des Upgrades
		/// </summary>
		/// <param name="cn"><see cref="SqlConnection">Datenbankverbindung</see></param>
		/// <param name="st"><see cref="SqlTransaction">Transaktions-Klammer</see></param>
		/// <returns>true-> Fehlerfrei</returns>
		public bool UpgradeDB(SqlConnection cn, SqlTransaction st = null)
		{

			//Alle Lister in einer Liste sammeln und dann in der Reihenfolge durchgehen:
			List<List<DBDefinition>> lstAll = new List<List<DBDefinition>>();
			// The order matters: upgrade statements run before tables are created, views after the
			// tables, procedures and triggers after the views, and lstPostUpgrade after everything
			// else.
			lstAll.Add(lstUpgrade);
			lstAll.Add(lstCreates);
			lstAll.Add(lstViews);
			lstAll.Add(lstProcs);
			lstAll.Add(lstTriggers);
			lstAll.Add(lstPostUpgrade);

			foreach (List<DBDefinition> liste in lstAll)
			{
				foreach (DBDefinition def in liste)
				{
					// Within one definition the commands run as drop, create, alter, index,
					// update. Null or empty commands are skipped, so a definition may carry any
					// subset, and each command goes out as its own batch.
					if (!string.IsNullOrEmpty(def.CommandDrop))
						Execute(cn, st, def.CommandDrop);
					if (!string.IsNullOrEmpty(def.CommandCreate))
						Execute(cn, st, def.CommandCreate);
					if (!string.IsNullOrEmpty(def.CommandAlter))
						Execute(cn, st, def.CommandAlter);
					if (!string.IsNullOrEmpty(def.CommandIndex))
						Execute(cn, st, def.CommandIndex);
					if (!string.IsNullOrEmpty(def.CommandUpdate))
						Execute(cn, st, def.CommandUpdate);
				}
			}

			//Alle Rechte(wieder) vergeben
			string sSQL = "";
			// For every stored procedure (sys.objects type 'P'), the script grants EXECUTE to each
			// of three fixed database principals that exist, skipping any that are absent. It runs
			// after all lists because dropping and recreating a procedure in SQL Server discards
			// the grants it had before.
			sSQL += "DECLARE @Function_Name nvarchar(250);\r\n";
			sSQL += "DECLARE @CMDEXEC1 nvarchar(2000);\r\n";
			sSQL += "DECLARE db_cursor CURSOR LOCAL FOR SELECT [name] FROM sys.objects WHERE Type = 'P' \r\n";
			sSQL += "OPEN db_cursor   \r\n";
			sSQL += "FETCH NEXT FROM db_cursor INTO @Function_Name \r\n";
			sSQL += "WHILE @@FETCH_STATUS = 0   \r\n";
			sSQL += "BEGIN\r\n";
			sSQL += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'ProgC'))\r\n";
			sSQL += "  BEGIN\r\n";
			sSQL += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [ProgC]'\r\n";
			sSQL += "    EXEC(@CMDEXEC1) \r\n";
			sSQL += "  END\r\n";
			sSQL += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'ProgAdminC'))\r\n";
			sSQL += "  BEGIN\r\n";
			sSQL += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [ProgAdminC]'\r\n";
			sSQL += "    EXEC(@CMDEXEC1) \r\n";
			sSQL += "  END\r\n";
            sSQL += "  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'Bridalin'))\r\n";
            sSQL += "  BEGIN\r\n";
            sSQL += "    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [Bridalin]'\r\n";
            sSQL += "    EXEC(@CMDEXEC1) \r\n";
            sSQL += "  END\r\n";
			sSQL += "  FETCH NEXT FROM db_cursor INTO @Function_Name\r\n";
			sSQL += "END\r\n";
			sSQL += "CLOSE db_cursor\r\n";
			sSQL += "DEALLOCATE db_cursor\r\n";
			Execute(cn, st, sSQL);

			// The result is true whenever this line is reached; an SQL error surfaces as an
			// exception from ExecuteNonQuery, not as false.
			return true;
		}

		/// <summary>
		/// Runs one batch that returns no result set; st must be the transaction active on cn when
		/// there is one.
		/// </summary>
		private static void Execute(SqlConnection cn, SqlTransaction st, string sql)
		{
			using (SqlCommand cm = new SqlCommand())
			{
				cm.Connection = cn;
				cm.CommandText = sql;
				cm.Transaction = st;
				cm.ExecuteNonQuery();
			}
		}
	}
}
