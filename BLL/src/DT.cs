/*
 * Creates the Entity Framework contexts for the AIT2COUP model and works on their change tracking.
 * Every context is built from the configured entity connection string, and CreateEntities puts a
 * fixed SQL login into it. The static constructor builds one shared context, which ASEntities
 * reopens when needed; the GetNew methods return new contexts that are already open. The other
 * helpers use the ObjectStateManager to list, save or roll back pending entries, or they expose
 * the underlying SqlConnection and SqlTransaction so plain SQL can run on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.SqlClient;
using System.Reflection;
using DAL;

namespace BLL
{
	#region EXACT COPY to DT project in DAL.WebDAL
	public static class DT
	{
		/// <summary>
		/// Shared context returned by ASEntities. The static constructor creates it, and only the
		/// setter replaces it.
		/// </summary>
		static DAL.AIT2COUPEntities _asentities = null;
		/// <summary>
		/// Builder for the shared context. CreateEntities rewrote its provider string, so
		/// EntityBuilder returns the string with the SQL login already set.
		/// </summary>
		static EntityConnectionStringBuilder _entityBuilder = null;
		static object _lck = new object();
		static DT()
		{
			_entityBuilder = BuildEntities();
			_asentities = CreateEntities(_entityBuilder);
		}
        /// <summary>
        /// Each call builds a new builder and a new context and opens the connection. DT keeps no
        /// reference to it, so the caller disposes it, as Storniere does with using.
        /// </summary>
        public static AIT2COUPEntities GetNewEntities()
        {
            var en = CreateEntities(BuildEntities());
            en.Connection.Open();
            return en;
        }

        /// <summary>
        /// Built the same way as GetNewEntities().
        /// </summary>
        public static AIT2COUPEntities GetNewNormEntities()
        {
            var en = CreateEntities(BuildEntities());
            en.Connection.Open();
            return en;
        }

		/// <summary>
		/// CommandTimeout is in seconds and is set before the connection opens.
		/// </summary>
		public static AIT2COUPEntities GetNewEntities(int iCommandTimeout)
		{
            var en = CreateEntities(BuildEntities());
			en.CommandTimeout = iCommandTimeout;
			en.Connection.Open();
			return en;
		}

        /// <summary>
        /// Entries without an entity are skipped, and exceptions are ignored per entry, so one bad
        /// entry does not abort the list.
        /// </summary>
        public static List<EntityObject> GetAddedChanges(DAL.AIT2COUPEntities en)
        {
            List<EntityObject> lst = new List<EntityObject>();
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Added))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        lst.Add(item.Entity as EntityObject);
                }
                catch { }
            }
            return lst;
        }

        /// <summary>
        /// Same as GetAddedChanges, for Modified entries.
        /// </summary>
        public static List<EntityObject> GetModifiedChanges(DAL.AIT2COUPEntities en)
        {
            List<EntityObject> lst = new List<EntityObject>();
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Modified))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        lst.Add(item.Entity as EntityObject);
                }
                catch { }
            }
            return lst;
        }

        /// <summary>
        /// SaveOptions.None writes every pending entry but accepts none of them and runs no
        /// context-wide change detection. Afterwards only this entity's entry is accepted. A
        /// deleted entity is detached by AcceptChanges, so it is not refreshed. Any other entity is
        /// reloaded with StoreWins to pick up values the database set.
        /// </summary>
        public static void DetectSingleObjectChangesAndSave(ObjectContext ctx, object entity)
        {
            DetectSingleObjectChanges(ctx, entity);
            ctx.SaveChanges(SaveOptions.None);
            ObjectStateEntry oe;
            if (ctx.ObjectStateManager.TryGetObjectStateEntry(entity, out oe))
            {
                oe.AcceptChanges();
            }
            if ((entity as EntityObject).EntityState != System.Data.EntityState.Detached)
                ctx.Refresh(RefreshMode.StoreWins, entity);
        }

        public static void DetectSingleObjectChanges(ObjectContext ctx, object entity)
        {
            ObjectStateEntry oe;
            if (ctx.ObjectStateManager.TryGetObjectStateEntry(entity, out oe))
            {
                // The non-public ObjectStateManager method expects a list of entries. A List typed
                // to the entry's runtime type is built by reflection and filled with this one
                // entry, so change detection covers one entity instead of the whole context.
                // Entities the context does not track are left alone.
                var untypedList = Activator.CreateInstance(typeof (List<>).MakeGenericType(oe.GetType()));
                untypedList.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.Public).Invoke(untypedList,new object[]{oe});
                ctx.ObjectStateManager.GetType().GetMethod("DetectChangesInScalarAndComplexProperties", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ctx.ObjectStateManager, new object[] { untypedList });
            }
        }

        /// <summary>
        /// DeleteObject on an Added entity detaches it, so the new object is dropped and no delete
        /// reaches the store.
        /// </summary>
        public static void RejectAddedChanges(DAL.AIT2COUPEntities en)
        {
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Added))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        en.DeleteObject(item.Entity);
                }
                catch { }
            }
        }

        /// <summary>
        /// StoreWins replaces the local values of each entity marked for deletion with the stored
        /// ones. Exceptions are ignored per entry.
        /// </summary>
        public static void RejectDeletedChanges(DAL.AIT2COUPEntities en)
        {
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Deleted))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, item.Entity);
                }
                catch { }
            }
        }

        /// <summary>
        /// Added entries are handled first, and each GetObjectStateEntries call takes a fresh
        /// snapshot. Entities detached in the first pass are therefore not seen by the Modified and
        /// Deleted passes, which reload with StoreWins.
        /// </summary>
        public static void RejectChanges(DAL.AIT2COUPEntities en)
        {
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Added))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        en.DeleteObject(item.Entity);
                }
                catch { }
            }
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Modified))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, item.Entity);
                }
                catch { }
            }
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Deleted))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, item.Entity);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same three passes as RejectChanges, limited to entities that are T or derive from it.
        /// Entries of other types keep their state.
        /// </summary>
        public static void RejectChanges<T>(DAL.AIT2COUPEntities en)
        {
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Added))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null && item.Entity is T)
                        en.DeleteObject(item.Entity);
                }
                catch { }
            }
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Modified))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null && item.Entity is T)
                        en.Refresh(RefreshMode.StoreWins, item.Entity);
                }
                catch { }
            }
            foreach (var item in en.ObjectStateManager.GetObjectStateEntries(System.Data.EntityState.Deleted))
            {
                try
                {
                    if (item.State != EntityState.Detached && item.Entity != null && item.Entity is T)
                        en.Refresh(RefreshMode.StoreWins, item.Entity);
                }
                catch { }
            }
        }

        /// <summary>
        /// Changes the passed builder in place. It parses the provider string, replaces the login
        /// with a fixed SQL user and a password decoded by DAL.MiniCrypt, and switches off
        /// integrated security. It writes the result back and then builds the context from the full
        /// entity string.
        /// </summary>
        private static AIT2COUPEntities CreateEntities(EntityConnectionStringBuilder entityBuilder)
		{
			System.Data.SqlClient.SqlConnectionStringBuilder sb = new System.Data.SqlClient.SqlConnectionStringBuilder(entityBuilder.ProviderConnectionString);
            sb.UserID = "ProgC";
            sb.Password = DAL.MiniCrypt.DecodeString("ENCODED_DB_PASSWORD");
			sb.IntegratedSecurity = false;
			entityBuilder.ProviderConnectionString = sb.ConnectionString;
			return new DAL.AIT2COUPEntities(entityBuilder.ToString());
		}

		/// <summary>
		/// Keeps server, database and the other settings of the given string and swaps in the admin
		/// SQL login with integrated security off.
		/// </summary>
		public static string GetSqlConnectionProgAdmin(string sConnStr)
		{
            return new System.Data.SqlClient.SqlConnectionStringBuilder(sConnStr) { UserID = "ProgAdminC", Password = DAL.MiniCrypt.DecodeString("ENCODED_DB_ADMIN_PASSWORD"), IntegratedSecurity = false }.ToString();
		}

		/// <summary>
		/// A new builder per call stops the in-place changes of CreateEntities from carrying over
		/// to the next context.
		/// </summary>
		private static EntityConnectionStringBuilder BuildEntities()
		{
            return new EntityConnectionStringBuilder(AIT2CouponingData.Fixwerte.cnStrEN);
		}

		public static EntityConnectionStringBuilder EntityBuilder { get { return _entityBuilder; } }

		/// <summary>
		/// The lock covers only the state check and the reopen, not the later use of the returned
		/// context. Closing a Broken connection leaves it Closed, so the second check reopens it in
		/// the same call. The setter swaps the context without the lock and without closing the old
		/// one.
		/// </summary>
		public static AIT2COUPEntities ASEntities 
		{ 
			get {
				lock (_lck)
				{
					if (_asentities.Connection.State == ConnectionState.Broken)
					{
                        _asentities.Connection.Close();
					}
					if (_asentities.Connection.State == ConnectionState.Closed)
					{
                        _asentities.Connection.Open();
					}
					return _asentities;				
				}
			}
			set {				
				_asentities = value;
			}
		}


		/// <summary>
		/// Bitte diese Funktion benutzen, da hier sichergestellt wird, dass die DatenbankConnection immer einen gültigen SQL-Connection haben.
		/// Das ist wichtig, wenn Sie direkt SQL absetzen wollen.
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public static SqlConnection GetSqlConnection(IAIT2COUPEntities param = null)
		{
			// Without an argument, the shared context is used, and that also reopens its
			// connection. The result is the entity connection's store connection, or null if that
			// is not a SqlConnection.
			var full = param ?? ASEntities;
                
			IDbConnection c = full.Connection;
			EntityConnection ec = c as EntityConnection;
			return ec.StoreConnection as SqlConnection;
		}

        /// <summary>
        /// A transaction needs an open connection. The returned DbTransaction belongs to the entity
        /// connection.
        /// </summary>
        public static DbTransaction BeginTransaction(this ObjectContext context)
        {
            if (context.Connection.State != ConnectionState.Open)
                context.Connection.Open();
            return context.Connection.BeginTransaction();
        }
        
        public static SqlConnection GetENSqlConnection(this DAL.IAIT2COUPEntities en)
        {
            return GetSqlConnection(en);
        }

        /// <summary>
        /// The SqlTransaction inside the entity transaction is read from the non-public
        /// StoreTransaction property by reflection. A SqlCommand on the GetSqlConnection connection
        /// can use it to join the same transaction.
        /// </summary>
        public static System.Data.SqlClient.SqlTransaction GetENSqlTransaction(this IDbTransaction trans)
        {
            return (SqlTransaction)trans.GetType().InvokeMember("StoreTransaction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetProperty, null, trans, null);
        }

	}
	#endregion
}
