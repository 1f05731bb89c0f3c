using System.Collections.Generic;
using System.Data.Entity.Core.Mapping;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;
using C = System.Data.Entity.Core.Metadata.Edm;
using O = System.Data.Metadata.Edm;

namespace Tests.DAL
{
    // The entity model: the classes' attributes (object layer, System.Data.Entity) and the three
    // metadata files embedded in DAL.dll (parsed with EF6's loader, since Mono's System.Data.Entity
    // carries no schema resources and cannot read csdl/ssdl/msl).
    public class ModelTests
    {
        /// <summary>
        /// Any DAL type yields the assembly that holds both the entity classes and the embedded
        /// csdl/ssdl/msl resources.
        /// </summary>
        static readonly Assembly Dal = typeof(global::DAL.AIT2COUPEntities).Assembly;

        /// <summary>
        /// The old object-layer loader reads the entity and relationship attributes from the
        /// compiled classes.
        /// </summary>
        static O.ObjectItemCollection ObjectItems()
        {
            var items = new O.ObjectItemCollection();
            items.LoadFromAssembly(Dal);
            return items;
        }

        /// <summary>
        /// The name must match the embedded resource exactly. A wrong name gives a null stream, and
        /// XmlReader.Create then throws.
        /// </summary>
        static XmlReader Resource(string name) => XmlReader.Create(Dal.GetManifestResourceStream(name));

        static C.EdmItemCollection Conceptual() => new C.EdmItemCollection(new[] { Resource("AIT2Couponing.csdl") });

        [Fact]
        public void EntityClassesAndRelationshipsLoad()
        {
            var items = ObjectItems();
            // These counts pin the model. Adding or removing an entity class or relationship means
            // updating them.
            Assert.Equal(19, items.GetItems<O.EntityType>().Count);
            Assert.Equal(22, items.GetItems<O.AssociationType>().Count);
        }

        [Fact]
        public void MetadataLoadsAndMapsEveryEntitySetOfTheContext()
        {
            var edm = Conceptual();
            var store = new C.StoreItemCollection(new[] { Resource("AIT2Couponing.ssdl") });
            var mapping = new StorageMappingItemCollection(edm, store, new[] { Resource("AIT2Couponing.msl") });
            var errors = new List<C.EdmSchemaError>();
            // GenerateViews collects mapping errors instead of throwing. Turning them into strings
            // makes a failure readable.
            var views = mapping.GenerateViews(errors);
            Assert.Empty(errors.Select(e => e.ToString()));

            var container = edm.GetItems<C.EntityContainer>().Single();
            Assert.Equal("AIT2COUPEntities", container.Name);
            // Every base entity set needs a generated view, or queries on it cannot be mapped.
            Assert.All(container.BaseEntitySets, s => Assert.Contains(s, views.Keys));
            // The ObjectSet<T> properties of the context must match the container's sets by name
            // and element type. For example, a set named Coupons of type Coupon becomes
            // "Coupons:Coupon".
            var contextSets = typeof(global::DAL.AIT2COUPEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ObjectSet<>))
                .Select(p => p.Name + ":" + p.PropertyType.GetGenericArguments()[0].Name).OrderBy(s => s);
            Assert.Equal(contextSets, container.EntitySets.Select(s => s.Name + ":" + s.ElementType.Name).OrderBy(s => s));
        }

        [Fact]
        public void ConceptualModelFitsEntityClasses()
        {
            var edm = Conceptual();
            var items = ObjectItems();
            // an entity class maps by the name in its EdmEntityType attribute, a relationship by its own
            string ConceptualName(O.StructuralType t)
            {
                // Only entity classes carry EdmEntityTypeAttribute. Other structural types fall
                // back to their own full name.
                var a = t is O.EntityType ? items.GetClrType(t).GetCustomAttribute<EdmEntityTypeAttribute>() : null;
                return a == null ? t.FullName : a.NamespaceName + "." + a.Name;
            }
            var objectTypes = items.GetItems<O.StructuralType>();
            Assert.Equal(objectTypes.Select(ConceptualName).OrderBy(n => n),
                edm.GetItems<C.StructuralType>().Select(t => t.FullName).OrderBy(n => n));
            foreach (var o in objectTypes)
            {
                var c = edm.GetItem<C.StructuralType>(ConceptualName(o));
                // Members are compared regardless of order. Key members are compared in order,
                // because key order matters.
                Assert.Equal(o.Members.Select(Describe).OrderBy(s => s), c.Members.Select(Describe).OrderBy(s => s));
                if (o is O.EntityType oe)
                    Assert.Equal(oe.KeyMembers.Select(m => m.Name), ((C.EntityType)c).KeyMembers.Select(m => m.Name));
            }
        }

        // What the object/conceptual mapping compares per member (both libraries name them alike).
        static string Describe(dynamic m)
        {
            switch ((string)m.BuiltInTypeKind.ToString())
            {
                case "EdmProperty":
                    return $"{m.Name} {m.TypeUsage.EdmType.PrimitiveTypeKind} null={m.Nullable}";
                case "NavigationProperty":
                    return $"{m.Name} {m.RelationshipType.FullName} {m.FromEndMember.Name}->{m.ToEndMember.Name}";
                default:
                    // Association ends: their multiplicity and the entity type they refer to.
                    return $"{m.Name} {m.RelationshipMultiplicity} {m.TypeUsage.EdmType.ElementType.Name}";
            }
        }
    }
}
