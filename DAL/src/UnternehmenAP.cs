/*
 * Defines the contact-person entity of the AIT2COUPModel, a child record of Unternehmen that holds
 * name, phone and mail details. The change tracker follows its scalar properties the same way as
 * in the parent, with before-and-after notifications in each setter. The Unternehmen and
 * UnternehmenReference properties give two views of the same single-valued association end, which
 * is also the association behind Unternehmen.UnternehmenAP. DatendienstGuidString adds a read-only
 * text form of the optional Guid.
 */
namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;

    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="UnternehmenAP")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class UnternehmenAP : EntityObject
    {
        /// <summary>
        /// Builds a detached contact with only its key and the required byte array set; name,
        /// phone, mail and the parent company must be assigned afterwards.
        /// </summary>
        public static UnternehmenAP CreateUnternehmenAP(global::System.Int32 unternehmenAPNr, global::System.Byte[] lastChanged)
        {
            UnternehmenAP unternehmenAP = new UnternehmenAP();
            unternehmenAP.UnternehmenAPNr = unternehmenAPNr;
            unternehmenAP.LastChanged = lastChanged;
            return unternehmenAP;
        }
    
        #region Primitive Properties
    
        /// <summary>
        /// Key setter skips notifications when the value is unchanged, as on the parent entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int UnternehmenAPNr
        {
            get
            {
                return _UnternehmenAPNr;
            }
            set
            {
                if (_UnternehmenAPNr != value)
                {
                    this.ReportPropertyChanging("UnternehmenAPNr");
                    this._UnternehmenAPNr = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("UnternehmenAPNr");
                }
            }
        }
        private int _UnternehmenAPNr;
    
        /// <summary>
        /// Ansprechpartner, Telefon and Mail are all nullable, so a contact may be stored with any
        /// of them empty.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Ansprechpartner
        {
            get
            {
                return _Ansprechpartner;
            }
            set
            {
                this.ReportPropertyChanging("Ansprechpartner");
                this._Ansprechpartner = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Ansprechpartner");
            }
        }
        private string _Ansprechpartner;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Telefon
        {
            get
            {
                return _Telefon;
            }
            set
            {
                this.ReportPropertyChanging("Telefon");
                this._Telefon = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Telefon");
            }
        }
        private string _Telefon;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Mail
        {
            get
            {
                return _Mail;
            }
            set
            {
                this.ReportPropertyChanging("Mail");
                this._Mail = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Mail");
            }
        }
        private string _Mail;
    
        /// <summary>
        /// Required byte array, set by the factory.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] LastChanged
        {
            get
            {
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                this.ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private byte[] _LastChanged;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> DatendienstGuid
        {
            get
            {
                return _DatendienstGuid;
            }
            set
            {
                this.ReportPropertyChanging("DatendienstGuid");
                this._DatendienstGuid = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DatendienstGuid");
            }
        }
        private Nullable<global::System.Guid> _DatendienstGuid;

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// Reads and writes the Value of the same EntityReference that UnternehmenReference
        /// returns; null comes back while the parent is not set or not loaded, and assigning a
        /// company also changes that company's UnternehmenAP collection.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Unternehm__Unter__173876EA", "Unternehmen")]
        public Unternehmen Unternehmen
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "Unternehmen").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "Unternehmen").Value = value;
            }
        }
        /// <summary>
        /// Hidden from designers by Browsable(false); callers use it to reach the reference object
        /// itself, for example to load the parent or check its state, not just its value.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unternehmen> UnternehmenReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "Unternehmen");
            }
            set
            {
                // Null is ignored, as with the collection setters on Unternehmen; a non-null
                // reference is handed to the relationship manager.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "Unternehmen", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Text form of DatendienstGuid: null gives "", while a value gives the "D" format, 32 hex
        /// digits in groups of 8-4-4-4-12 with hyphens, 36 characters in all.
        /// </summary>
        public string DatendienstGuidString
        {
            get { return (DatendienstGuid == null) ? "" : DatendienstGuid.Value.ToString("D"); }
        }
    }
}
