using System;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Reflection;

namespace BLL
{
    //http://msdn.microsoft.com/en-us/library/system.data.objects.objectcontext.applycurrentvalues.aspx#Y120

    /// <summary>
    /// Useful extension methods to help with EF
    /// </summary>
    public static class BLLExtensionMethods
    {
        public static T CastByExample<T>(this object obj, T example)
        {
            return (T)obj;
        }

        /// <summary>
        /// Appends to a delimited list, with a space after the delimiter. For example "a" with "b"
        /// and "," gives "a, b". An empty result becomes just the added text. A null result throws.
        /// </summary>
        public static void AddToSeperatedString(ref string result, string Add, string delim)
        {
            if (result.Length == 0)
            {
                result = Add;
                return;
            }
            result = result + delim + " " + Add;
        }

        /// <summary>
        /// Truncates a string to count characters. Null gives an empty string. For example "abcdef"
        /// with 3 gives "abc".
        /// </summary>
        public static string TopChars(this string str, int count)
        {
            if (str == null)
                return "";
            if (str.Length < count)
                return str;
            return str.Substring(0, count);
        }

        /// <summary>
        /// Like TopChars, but appends "..." when the string is cut. A string of exactly count
        /// characters also gets "...". For example "abc" with 3 gives "abc...".
        /// </summary>
        public static string TopCharsDots(this string str, int count)
        {
            if (str == null)
                return "";
            if (str.Length < count)
                return str;
            return str.Substring(0, count) + "...";
        }

        /// <summary>
        /// Load metadata into specified object context from the same assembly that created it
        /// </summary>
        /// <param name="context">ObjectContext of the ContextAdapter</param>
        public static void LoadMetadataFromAssembly(this ObjectContext context)
        {            
            // context is the DbContextAdapter
            context.MetadataWorkspace.LoadFromAssembly(context.GetType().Assembly);
        }

        /// <summary>
        /// Attach and update children referenced by this instance
        /// </summary>
        /// <param name="context">Object Context we're working with</param>
        /// <param name="detachedEntity">Entity we need to attach (update)</param>
        public static void AttachUpdated(this ObjectContext context, EntityObject detachedEntity)
        {
            // Check entity for validity before making Object context calls
            if (detachedEntity.EntityState == EntityState.Detached)
            {
                // Attempt to retrieve the original entity object
                object originalObject;
                // Only works when the entity with this key is already in the context or in the
                // store. Otherwise ObjectNotFoundException is thrown.
                if (context.TryGetObjectByKey(detachedEntity.EntityKey, out originalObject))
                {
                    // Apply property changes of parent entity
                    context.ApplyCurrentValues(detachedEntity.EntityKey.EntitySetName,
                        detachedEntity);


                    // Make sure the relationship manager of our detached object is loaded
                    // so we can use it to update our local entity. <- Thank you Entity Design team!
                    IEntityWithRelationships detachedEntityWithRelationships = detachedEntity as IEntityWithRelationships;
                    IEntityWithRelationships originalEntityWithRelationships = originalObject as IEntityWithRelationships;

                    if (detachedEntityWithRelationships != null && originalEntityWithRelationships != null)
                    {
                        context.ApplyReferencePropertyChanges(detachedEntityWithRelationships, originalEntityWithRelationships);
                    }
                }
                else
                    throw new ObjectNotFoundException();//In diesem Fall gibt es die Dokumente (referencen) nicht mehr.
            }
        }

        #region Private Methods
    
        /// <summary>
        /// Copies only the single-valued references (the foreign keys) from the new entity to the
        /// tracked one. Collections are not touched.
        /// </summary>
        private static void ApplyReferencePropertyChanges(this ObjectContext context,
            IEntityWithRelationships newEntity, IEntityWithRelationships oldEntity)
        {
            // Get the related ends that we can work with
            var relatedEnds = oldEntity.RelationshipManager.GetAllRelatedEnds();

            // Iterate through each, doing the relationship magic
            foreach (var relatedEnd in relatedEnds)
            {
                var oldRef = relatedEnd as EntityReference;

                if (oldRef != null)
                {
                    var newRef = newEntity.RelationshipManager.GetRelatedEnd(oldRef.RelationshipName, oldRef.TargetRoleName) as EntityReference;

                    if (newRef != null)
                    {
                        oldRef.EntityKey = newRef.EntityKey;
                    }
                }
            }
        }
        #endregion
    }
}
