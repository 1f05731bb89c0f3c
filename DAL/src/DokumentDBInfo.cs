/*
 * Defines an Entity Framework entity for one row of database information: a numeric key, creation
 * time, a GUID, a name and a version number, plus the collection of related Dokument entities. The
 * factory builds an instance by going through the public setters, so each assignment takes the
 * same notification path as later edits. Every scalar setter runs in the same order: partial
 * Changing hook, ReportPropertyChanging, validated store into the backing field,
 * ReportPropertyChanged, then the partial Changed hook. The navigation property keeps no field of
 * its own; it reads and attaches through the relationship manager the base entity supplies.
 */
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System;
namespace DAL
{
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="DokumentDBInfo")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class DokumentDBInfo : EntityObject
    {
        #region Factory-Methode

        /// <summary>
        /// Erstellen Sie ein neues DokumentDBInfo-Objekt.
        /// </summary>
        /// <param name="dokumentDBInfoNr">Anfänglicher Wert der Eigenschaft 'DokumentDBInfoNr'.</param>
        /// <param name="created">Anfänglicher Wert der Eigenschaft 'Created'.</param>
        /// <param name="dBGuid">Anfänglicher Wert der Eigenschaft 'DBGuid'.</param>
        /// <param name="name">Anfänglicher Wert der Eigenschaft 'Name'.</param>
        /// <param name="dBVersion">Anfänglicher Wert der Eigenschaft 'DBVersion'.</param>
        public static DokumentDBInfo CreateDokumentDBInfo(global::System.Int32 dokumentDBInfoNr, global::System.DateTime created, global::System.Guid dBGuid, global::System.String name, global::System.Int32 dBVersion)
        {
            // The factory takes exactly the non-nullable scalar properties, so the result has
            // every required column set. A null name fails here in the Name setter rather than
            // later on save.
            DokumentDBInfo dokumentDBInfo = new DokumentDBInfo();
            dokumentDBInfo.DokumentDBInfoNr = dokumentDBInfoNr;
            dokumentDBInfo.Created = created;
            dokumentDBInfo.DBGuid = dBGuid;
            dokumentDBInfo.Name = name;
            dokumentDBInfo.DBVersion = dBVersion;
            return dokumentDBInfo;
        }

        #endregion

        #region Primitive-Eigenschaften

        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DokumentDBInfoNr
        {
            get
            {
                return _DokumentDBInfoNr;
            }
            set
            {
                // The key setter works only when the value really differs. Setting 5 when the key
                // is already 5 raises no hooks and no change report. Going from 5 to 7 runs the
                // full sequence below. A new object holds 0, so a factory call with key 0 stays
                // silent.
                if (_DokumentDBInfoNr != value)
                {
                    // The Changing hook and ReportPropertyChanging both run before the field is
                    // written, so the old value is still readable at that point. The Changed pair
                    // runs only after the store.
                    OnDokumentDBInfoNrChanging(value);
                    ReportPropertyChanging("DokumentDBInfoNr");
                    // For an Int32 the validation step has no null case to reject, so the value is
                    // stored as given.
                    _DokumentDBInfoNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("DokumentDBInfoNr");
                    OnDokumentDBInfoNrChanged();
                }
            }
        }
        private global::System.Int32 _DokumentDBInfoNr;
        partial void OnDokumentDBInfoNrChanging(global::System.Int32 value);
        partial void OnDokumentDBInfoNrChanged();
    
        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Created
        {
            get
            {
                return _Created;
            }
            set
            {
                // Unlike the key, this setter has no equality check. Assigning the same DateTime
                // again still raises both hooks and both change reports.
                OnCreatedChanging(value);
                ReportPropertyChanging("Created");
                _Created = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Created");
                OnCreatedChanged();
            }
        }
        private global::System.DateTime _Created;
        partial void OnCreatedChanging(global::System.DateTime value);
        partial void OnCreatedChanged();
    
        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DBGuid
        {
            get
            {
                return _DBGuid;
            }
            set
            {
                OnDBGuidChanging(value);
                ReportPropertyChanging("DBGuid");
                _DBGuid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DBGuid");
                OnDBGuidChanged();
            }
        }
        private global::System.Guid _DBGuid;
        partial void OnDBGuidChanging(global::System.Guid value);
        partial void OnDBGuidChanged();
    
        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument marks the string as non-nullable. EF's SetValidValue throws
                // on null, so the field never receives null and the Changed notifications are
                // skipped. An empty string passes.
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DBVersion
        {
            get
            {
                return _DBVersion;
            }
            set
            {
                OnDBVersionChanging(value);
                ReportPropertyChanging("DBVersion");
                _DBVersion = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DBVersion");
                OnDBVersionChanged();
            }
        }
        private global::System.Int32 _DBVersion;
        partial void OnDBVersionChanging(global::System.Int32 value);
        partial void OnDBVersionChanged();

        #endregion

    
        #region Navigations-Eigenschaften
    
        /// <summary>
        /// Es liegt keine Dokumentation für diese Eigenschaft vor.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Dokument__Dokume__489AC854", "Dokument")]
        public EntityCollection<Dokument> Dokument
        {
            get
            {
                // Each read asks the relationship manager for the collection under this
                // relationship and role name. No backing field exists, so the related entities
                // live with the manager, not in this class.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Dokument>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "Dokument");
            }
            set
            {
                // A null assignment is ignored, which leaves whatever collection the manager
                // already holds. A non-null collection is attached under the same relationship and
                // role names the getter reads.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Dokument>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "Dokument", value);
                }
            }
        }

        #endregion
    
    }
}
