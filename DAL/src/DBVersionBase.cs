/*
 * Holds named lists of DBDefinition scripts and runs them against a database connection,
 * optionally inside a transaction. UpgradeDB runs the create and update scripts in a fixed list
 * order. DeleteDBObjects runs the drop scripts and tolerates objects that no longer exist. Both go
 * through Execute, which strips semicolons from every script except trigger creates before sending
 * it as a single command. The lists must be filled before either method is called, and ClearLists
 * empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    public class DBVersionBase
    {
        /// <summary>
        /// The lists are instance state shared by the upgrade and delete passes. Their contents
        /// decide which scripts run.
        /// </summary>
        internal List<DBDefinition> lstProcs = new List<DBDefinition>();
        internal List<DBDefinition> lstViews = new List<DBDefinition>();
        internal List<DBDefinition> lstCreates = new List<DBDefinition>();
        internal List<DBDefinition> lstUpgrade = new List<DBDefinition>();
        internal List<DBDefinition> lstPostUpgrade = new List<DBDefinition>();
        internal List<DBDefinition> lstDrops = new List<DBDefinition>();

        internal List<DBDefinition> lstDropTable = new List<DBDefinition>();
        internal List<DBDefinition> lstCreateSequence = new List<DBDefinition>();
        internal List<DBDefinition> lstCreateTrigger = new List<DBDefinition>();

        internal List<DBDefinition> lstDropSequence = new List<DBDefinition>();
        internal List<DBDefinition> lstDropTrigger = new List<DBDefinition>();
        internal List<DBDefinition> lstDropView = new List<DBDefinition>();

        /// <summary>
        /// Empties all twelve lists so the same instance can be filled again without running old
        /// scripts twice.
        /// </summary>
        public void ClearLists()
        {
            lstProcs.Clear();
            lstViews.Clear();
            lstCreates.Clear();
            lstUpgrade.Clear();
            lstPostUpgrade.Clear();
            lstDrops.Clear();

            lstDropTable.Clear();
            lstCreateSequence.Clear();
            lstCreateTrigger.Clear();

            lstDropSequence.Clear();
            lstDropTrigger.Clear();
            lstDropView.Clear();
        }

        public bool UpgradeDB(IDbConnection cn, IDbTransaction st = null)
        {
            // Order matters: upgrade scripts and table creates run before sequences, triggers,
            // views and procedures, and post-upgrade runs last. Any exception stops the pass and
            // propagates to the caller.
            List<List<DBDefinition>> lsts = new List<List<DBDefinition>>();

            lsts.Add(lstUpgrade);
            lsts.Add(lstCreates);
            lsts.Add(lstCreateSequence);
            lsts.Add(lstCreateTrigger);
            lsts.Add(lstViews);
            lsts.Add(lstProcs);
            lsts.Add(lstPostUpgrade);

            foreach (List<DBDefinition> lst in lsts)
            {
                foreach (DBDefinition create in lst)
                {
                    if (String.IsNullOrEmpty(create.CommandCreate) == false)
                    { 
                        // Trigger bodies keep their semicolons because they contain several
                        // statements. Every other create has all of its semicolons removed.
                        if (lstCreateTrigger.Contains(create))
                        {
                            Execute(cn, st, create.CommandCreate, false);

                        }
                        else
                        {
                              Execute(cn, st, create.CommandCreate, true);
                        }
        
                    }

                    // A definition's update script runs right after its create script. Either
                    // script may be empty, in which case it is skipped.
                    if (String.IsNullOrEmpty(create.CommandUpdate) == false)
                        Execute(cn, st, create.CommandUpdate, true);
                }
            }

            // Always true when reached, since failures surface only as exceptions.
            return true;
        }

        public bool DeleteDBObjects(IDbConnection cn, IDbTransaction st = null)
        {
            // Triggers and sequences are dropped before tables, and views are dropped last.
            List<List<DBDefinition>> lsts = new List<List<DBDefinition>>();

            lsts.Add(lstDropTrigger);
            lsts.Add(lstDropSequence);

            lsts.Add(lstDropTable);
            lsts.Add(lstDropView);

            foreach (List<DBDefinition> lst in lsts)
            {
                foreach (DBDefinition drop in lst)
                {
                    if (String.IsNullOrEmpty(drop.CommandDrop) == false)
                    {
                        try
                        {
                            Execute(cn, st, drop.CommandDrop, true);
                        }
                        catch (Exception ex)
                        {
                            // Every drop failure is swallowed so the loop continues. Only failures
                            // whose message lacks these object-not-found phrases are logged.
                            if (!ex.Message.Contains("gibt es nicht") && !ex.Message.Contains("nicht vorhanden") && !ex.Message.Contains("ist ein nicht definierter Name"))
                                Logging.WriteMessage("DeleteDBObjects", ex.Message);
                        }
                    }
                }
            }
            return true;
        }

        private static void Execute(IDbConnection conn, IDbTransaction trans, string sql, bool bReplaceSemikolon)
        {
            // Removes every semicolon in the script, not only a trailing one.
            if (bReplaceSemikolon)
                sql = sql.Replace(";", "");

            sql = sql.Trim();

            using (IDbCommand cmd = DBMgr.GetCommand(sql, conn, trans))
            {
                cmd.ExecuteNonQuery();
            }



        }
    }
}
