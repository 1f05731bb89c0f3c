/*
 * Defines the company entity that the Entity Framework object context tracks, loads and saves as
 * the "Unternehmen" type of the AIT2COUPModel conceptual model. Scalar properties hold the mapped
 * columns, and every setter reports to the change tracker before and after it stores the value.
 * The navigation properties expose related coupons, contacts, receipts, positions and actions,
 * each through the relationship manager under a named association. A few unmapped members
 * (IsEmpty, Order, LLastChanged, LoadReferences, ResetCache) carry data and helpers outside the
 * model. CreateUnternehmen builds an instance with the non-nullable properties filled in.
 */
namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The EDM attribute binds this class to the model type by namespace and name. DataContract
    /// with IsReference=true keeps object identity during WCF serialization, so the two-way links
    /// between a company and its contacts serialize as references instead of recursing.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="Unternehmen")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Unternehmen : EntityObject
    {
        /// <summary>
        /// Factory for a detached instance that fills only the properties marked IsNullable=false
        /// in the mapping, so the entity can be saved without a constraint error on those columns.
        /// Nullable fields such as Mail, the address parts and DatendienstGuid stay null until they
        /// are set separately.
        /// </summary>
        public static Unternehmen CreateUnternehmen(global::System.Int32 unternehmenNr, global::System.Boolean istDeaktiviert, global::System.Byte[] lastChanged, global::System.Int32 exportStatus, global::System.Int32 exportZaehler, global::System.String bezeichnung, global::System.String bemerkung, global::System.Int32 verrechnungTyp)
        {
            // Each assignment below goes through the property setter, so change notifications fire
            // even on this new, not yet attached object.
            Unternehmen unternehmen = new Unternehmen();
            unternehmen.UnternehmenNr = unternehmenNr;
            unternehmen.istDeaktiviert = istDeaktiviert;
            unternehmen.LastChanged = lastChanged;
            unternehmen.ExportStatus = exportStatus;
            unternehmen.ExportZaehler = exportZaehler;
            unternehmen.Bezeichnung = bezeichnung;
            unternehmen.Bemerkung = bemerkung;
            unternehmen.VerrechnungTyp = verrechnungTyp;
            return unternehmen;
        }
    
        #region Primitive Properties
    
        /// <summary>
        /// Entity key of the company; the related contacts, coupons and other children are bound to
        /// it through their associations.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int UnternehmenNr
        {
            get
            {
                return _UnternehmenNr;
            }
            set
            {
                // Setting the key to the value it already holds is a no-op, so assigning the same
                // key again raises no change notifications.
                if (_UnternehmenNr != value)
                {
                    this.ReportPropertyChanging("UnternehmenNr");
                    // For value types, SetValidValue only passes the value through, since there is
                    // no null to check.
                    this._UnternehmenNr = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("UnternehmenNr");
                }
            }
        }
        private int _UnternehmenNr;
    
        /// <summary>
        /// Nullable column: the true argument to SetValidValue lets null be stored.
        /// </summary>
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
        /// Unlike the key, this setter and all the scalar setters below report a change even when
        /// the new value equals the old one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool istDeaktiviert
        {
            get
            {
                return _istDeaktiviert;
            }
            set
            {
                this.ReportPropertyChanging("istDeaktiviert");
                this._istDeaktiviert = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("istDeaktiviert");
            }
        }
        private bool _istDeaktiviert;
    
        /// <summary>
        /// Nullable Guid that UnternehmenAP.DatendienstGuidString renders as text on the contact
        /// side; a company with no value keeps null here.
        /// </summary>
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
    
        /// <summary>
        /// Byte array column that the factory requires; reads and writes go through
        /// StructuralObject's byte-array helpers, not straight to the field.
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
    
        /// <summary>
        /// Required integer column that the factory sets together with ExportZaehler.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ExportStatus
        {
            get
            {
                return _ExportStatus;
            }
            set
            {
                this.ReportPropertyChanging("ExportStatus");
                this._ExportStatus = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ExportStatus");
            }
        }
        private int _ExportStatus;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ExportZaehler
        {
            get
            {
                return _ExportZaehler;
            }
            set
            {
                this.ReportPropertyChanging("ExportZaehler");
                this._ExportZaehler = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ExportZaehler");
            }
        }
        private int _ExportZaehler;
    
        /// <summary>
        /// Required text: passing false to SetValidValue makes the setter throw on null, so callers
        /// must supply at least an empty string.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Bezeichnung
        {
            get
            {
                return _Bezeichnung;
            }
            set
            {
                this.ReportPropertyChanging("Bezeichnung");
                this._Bezeichnung = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Bezeichnung");
            }
        }
        private string _Bezeichnung;
    
        /// <summary>
        /// Also non-nullable like Bezeichnung, so a company with no remark needs an empty string
        /// here, not null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Bemerkung
        {
            get
            {
                return _Bemerkung;
            }
            set
            {
                this.ReportPropertyChanging("Bemerkung");
                this._Bemerkung = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Bemerkung");
            }
        }
        private string _Bemerkung;
    
        /// <summary>
        /// This and the following address fields (Strasse, PLZ, Ort, Land) are nullable, so a
        /// company can be saved with no postal address at all.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ZuHanden
        {
            get
            {
                return _ZuHanden;
            }
            set
            {
                this.ReportPropertyChanging("ZuHanden");
                this._ZuHanden = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ZuHanden");
            }
        }
        private string _ZuHanden;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Strasse
        {
            get
            {
                return _Strasse;
            }
            set
            {
                this.ReportPropertyChanging("Strasse");
                this._Strasse = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Strasse");
            }
        }
        private string _Strasse;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string PLZ
        {
            get
            {
                return _PLZ;
            }
            set
            {
                this.ReportPropertyChanging("PLZ");
                this._PLZ = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("PLZ");
            }
        }
        private string _PLZ;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Ort
        {
            get
            {
                return _Ort;
            }
            set
            {
                this.ReportPropertyChanging("Ort");
                this._Ort = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Ort");
            }
        }
        private string _Ort;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Land
        {
            get
            {
                return _Land;
            }
            set
            {
                this.ReportPropertyChanging("Land");
                this._Land = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Land");
            }
        }
        private string _Land;
    
        /// <summary>
        /// Required integer, filled by the factory's last argument.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int VerrechnungTyp
        {
            get
            {
                return _VerrechnungTyp;
            }
            set
            {
                this.ReportPropertyChanging("VerrechnungTyp");
                this._VerrechnungTyp = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("VerrechnungTyp");
            }
        }
        private int _VerrechnungTyp;
    
        /// <summary>
        /// Optional text column; null is accepted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Grosshandelskennung
        {
            get
            {
                return _Grosshandelskennung;
            }
            set
            {
                this.ReportPropertyChanging("Grosshandelskennung");
                this._Grosshandelskennung = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Grosshandelskennung");
            }
        }
        private string _Grosshandelskennung;

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// Coupons linked to this company through the "Abwickle" association; Initiator below also
        /// yields coupons but through a separate association, so one company can play both roles on
        /// different coupons.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Abwickle__25869641", "Coupon")]
        public EntityCollection<Coupon> Abwickler
        {
            get
            {
                // The relationship manager keeps one collection per association and end, so
                // repeated gets return that same tracked collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Coupon");
            }
            set
            {
                // A null assignment is ignored and the existing collection stays in place; only a
                // non-null collection is handed to the relationship manager.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Coupon", value);
                }
            }
        }
    
        /// <summary>
        /// Second coupon association, kept separate from Abwickler so the two roles never mix in
        /// one collection.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Initiato__24927208", "Coupon")]
        public EntityCollection<Coupon> Initiator
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Coupon");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Coupon", value);
                }
            }
        }
    
        /// <summary>
        /// Contacts of this company; the same association backs UnternehmenAP.Unternehmen, so the
        /// change tracker keeps the two ends consistent when either side is changed.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Unternehm__Unter__173876EA", "UnternehmenAP")]
        public EntityCollection<UnternehmenAP> UnternehmenAP
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UnternehmenAP>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "UnternehmenAP");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UnternehmenAP>("AIT2COUPModel.FK__Unternehm__Unter__173876EA", "UnternehmenAP", value);
                }
            }
        }
    
        /// <summary>
        /// Receipts linked to this company through their association.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__Abwickler__45F365D3", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Beleg", value);
                }
            }
        }
    
        /// <summary>
        /// Positions linked to this company through their own association.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Position__Initia__5070F446", "Position")]
        public EntityCollection<Position> Position
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("AIT2COUPModel.FK__Position__Initia__5070F446", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("AIT2COUPModel.FK__Position__Initia__5070F446", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// Actions linked to this company through the "Abwickle" association.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Aktion__Abwickle__4376EBDB", "Aktion")]
        public EntityCollection<Aktion> Aktion
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Aktion>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Aktion");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Aktion>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Aktion", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// IsEmpty and Order carry no EDM or DataMember attributes, so the model does not persist
        /// them, they send no change notifications, and the data contract serializer leaves them
        /// out.
        /// </summary>
        public bool IsEmpty { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Calls EnsureLoad on the contacts collection only; the coupon, receipt, position and
        /// action collections are left to whatever loading the caller does.
        /// </summary>
        public void LoadReferences()
        {
            this.UnternehmenAP.EnsureLoad();
        }

        public void ResetCache() { }

        /// <summary>
        /// Like IsEmpty and Order, this sits outside the model and the data contract, so it never
        /// reaches the database and is not kept in sync with the byte array LastChanged.
        /// </summary>
        public long LLastChanged { get; set; }
    }
}
