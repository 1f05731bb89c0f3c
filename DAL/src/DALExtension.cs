using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects.DataClasses;
using System.Data.Objects;

namespace DAL
{
	public static class DALExtension
	{
		/// <summary>
		/// Formats day first with dots, using the current culture's calendar and digits.
		/// </summary>
		public static string ToDateString(this DateTime dt)
		{
			return dt.ToString("dd.MM.yyyy");
		}

		public static string ToDateTimeString(this DateTime dt)
		{
			return dt.ToString("dd.MM.yyyy HH:mm:ss");
		}            
			
		/// <summary>
		/// Keeps the first element for each key and drops later duplicates, in source order. The
		/// evaluation is lazy, so keys are tracked per enumeration.
		/// </summary>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			var knownKeys = new HashSet<TKey>();
			foreach (var element in source)
			{
				if (knownKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}


		/// <summary>
		/// Finds the owning context through the first related end's source query. Returns null when
		/// the entity has no relationships or the query is not an ObjectQuery.
		/// </summary>
		public static ObjectContext GetContext(this IEntityWithRelationships entity)
		{
			if(entity == null) throw new ArgumentNullException("entity");
			var relatedEnd = entity.RelationshipManager.GetAllRelatedEnds().
				FirstOrDefault();
			if (relatedEnd == null) return null;
			var query = relatedEnd.CreateSourceQuery() as ObjectQuery;
			if (query == null) return null;
			return query.Context;
		}

		/// <summary>
		/// Distinguishes three cases for diagnostics: null when there are no related ends, "Unknown
		/// - Null!" when there is no ObjectQuery, and "Unknown!" for any other context type.
		/// </summary>
		public static string GetContextUniqueId(this IEntityWithRelationships entity)
		{
			if(entity == null) throw new ArgumentNullException("entity");
			var relatedEnd = entity.RelationshipManager.GetAllRelatedEnds().
				FirstOrDefault();
			if (relatedEnd == null) return null;
			var query = relatedEnd.CreateSourceQuery() as ObjectQuery;
			if (query == null) return "Unknown - Null!";
			if (query.Context is AIT2COUPEntities)
				return (query.Context as AIT2COUPEntities).UniqueId;
			return "Unknown!";
		}

		/// <summary>
		/// Whitespace-only strings also become null, so "  " is treated like "".
		/// </summary>
		public static string ToNullIfEmpty(this string s)
		{
			if (String.IsNullOrWhiteSpace(s)) return null;
			return s;
		}

		/// <summary>
		/// Stellt sicher, dass das Feld mit den benötigten Daten versehen ist. 
		/// Gibt true zurück, falls das Feld explizit geladen wurde
		/// </summary>
		public static bool EnsureLoad<T>(this EntityCollection<T> entity) where T : EntityObject
		{
			// Returns false when the collection is already loaded. Returns true whenever loading
			// was needed, even if Load was skipped because there is no context.
			if (entity.IsLoaded) return false;
			var query = entity.CreateSourceQuery();
			// Loads only when a context is reachable, so detached entities do not trigger a Load
			// call.
			if (query != null && query.Context != null) entity.Load();
			return true;
		}

		/// <summary>
		/// Stellt sicher, dass das Feld mit den benötigten Daten versehen ist.
		/// Gibt true zurück, falls das Feld explizit geladen wurde
		/// </summary>
		public static bool EnsureLoad<T>(this EntityReference<T> entity) where T : EntityObject
		{
			// Like the collection overload, a detached entity skips the Load call.
			if (entity.IsLoaded) return false;
			var query = entity.CreateSourceQuery();
			if (query != null && query.Context != null) entity.Load();
			return true;
		}
	}
}
