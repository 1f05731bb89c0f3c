/*
 * Maps one coupon record of the AIT2COUPModel entity model onto an Entity Framework ObjectContext
 * entity. Each mapped column is a property whose setter reports the change to the tracking context
 * around storing the value. Each relationship is reached through the RelationshipManager:
 * contents, codes, positions, two separate Unternehmen links and an Aktion. CreateCoupon fills
 * every non-nullable column and leaves the nullable ones null. Unmapped helpers build on this
 * data: PZN normalisation and comparison, value sums that read missing amounts as zero, inclusive
 * date-range checks, display strings and view status flags. Helpers that read related entities
 * depend on those being loaded through EnsureLoad, as LoadReferences and Aktionsname do.
 */
using System;
using System.Linq;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DAL
{
    /// <summary>
    /// Serializable and DataContract make the entity transferable. IsReference = true makes the
    /// data contract serializer keep object identity, so the navigation properties below can form
    /// cycles without infinite nesting. EdmEntityType binds the class to the Coupon entity type in
    /// the AIT2COUPModel conceptual model.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "AIT2COUPModel", Name = "Coupon")]
    [DataContractAttribute(IsReference = true)]
    public class Coupon : EntityObject
    {
        /// <summary>
        /// Sets each non-nullable column, so a new entity passes the model's nullability rules
        /// before it is added to a context. Every nullable column, such as PZN, the decimal amounts
        /// and BisKulanz, stays null until assigned afterwards. Relationships are not set here
        /// either.
        /// </summary>
        public static Coupon CreateCoupon(int couponNr, byte[] lastChanged, int mindestabgabe, DateTime von, DateTime bis, DateTime bisAbrechnung, decimal mWSt, bool istAktivApo, bool istDeaktiviertDD, int exportStatus, int exportZaehler, bool produktausloesung, bool produktausloesungApo, bool flag)

        {
            // Created with the parameterless constructor, so the entity starts detached and each
            // assignment below only raises change notifications with nothing tracking them yet.
            Coupon coupon = new Coupon();
            coupon.CouponNr = couponNr;
            coupon.LastChanged = lastChanged;
            coupon.Mindestabgabe = mindestabgabe;
            coupon.Von = von;
            coupon.Bis = bis;
            coupon.BisAbrechnung = bisAbrechnung;
            coupon.MWSt = mWSt;
            coupon.IstAktivApo = istAktivApo;
            coupon.IstDeaktiviertDD = istDeaktiviertDD;
            coupon.ExportStatus = exportStatus;
            coupon.ExportZaehler = exportZaehler;
            coupon.Produktausloesung = produktausloesung;
            coupon.ProduktausloesungApo = produktausloesungApo;
            coupon.Flag = flag;
            
            return coupon;
        }

        #region Primitive Properties

        /// <summary>
        /// EntityKeyProperty = true marks this as the entity key. The context identifies the object
        /// by it, so it must be unique among tracked coupons.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public int CouponNr
        {
            get { return _CouponNr; }
            set
            {
                // Only the key setter skips the change reports when the value is unchanged. Every
                // other setter below reports and stores even when the same value is assigned
                // again.
                if (_CouponNr != value)
                {
                    ReportPropertyChanging("CouponNr");
                    _CouponNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CouponNr");
                }
            }
        }
        private int _CouponNr;

        /// <summary>
        /// This nullable Guid stays null unless assigned. DatendienstGuidString further down turns
        /// null into an empty string.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<Guid> DatendienstGuid
        {
            get { return _DatendienstGuid; }
            set
            {
                ReportPropertyChanging("DatendienstGuid");
                _DatendienstGuid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DatendienstGuid");
            }
        }
        private Nullable<Guid> _DatendienstGuid;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Bezeichnung
        {
            get { return _Bezeichnung; }
            set
            {
                ReportPropertyChanging("Bezeichnung");
                // For strings and byte arrays, the second argument of SetValidValue is the
                // nullable flag. Passing true lets null be stored without an exception.
                _Bezeichnung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Bezeichnung");
            }
        }
        private string _Bezeichnung;

        /// <summary>
        /// Mapped as non-nullable, and CreateCoupon requires a value for it. The long LLastChanged
        /// further down is a separate unmapped property.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public byte[] LastChanged
        {
            // Unlike the other getters, this one reads through StructuralObject.GetValidValue
            // instead of returning the field directly.
            get { return StructuralObject.GetValidValue(_LastChanged); }
            set
            {
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LastChanged");
            }
        }
        private byte[] _LastChanged;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string PZN
        {
            get { return _PZN; }
            set
            {
                ReportPropertyChanging("PZN");
                _PZN = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("PZN");
            }
        }
        private string _PZN;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Bemerkung
        {
            get { return _Bemerkung; }
            set
            {
                ReportPropertyChanging("Bemerkung");
                _Bemerkung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Bemerkung");
            }
        }
        private string _Bemerkung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Beschreibung
        {
            get { return _Beschreibung; }
            set
            {
                ReportPropertyChanging("Beschreibung");
                _Beschreibung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Beschreibung");
            }
        }
        private string _Beschreibung;

        /// <summary>
        /// Non-nullable int like the key, so an unset value is 0 rather than null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int Mindestabgabe
        {
            get { return _Mindestabgabe; }
            set
            {
                ReportPropertyChanging("Mindestabgabe");
                _Mindestabgabe = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Mindestabgabe");
            }
        }
        private int _Mindestabgabe;

        /// <summary>
        /// This nullable amount feeds GetCouponWert and PreisvorteilAuchOhneBonusOrBeigabe_Abgabe,
        /// where null is read as zero.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> Preisreduktion
        {
            get { return _Preisreduktion; }
            set
            {
                ReportPropertyChanging("Preisreduktion");
                _Preisreduktion = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Preisreduktion");
            }
        }
        private Nullable<decimal> _Preisreduktion;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> CouponRefund
        {
            get { return _CouponRefund; }
            set
            {
                ReportPropertyChanging("CouponRefund");
                _CouponRefund = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CouponRefund");
            }
        }
        private Nullable<decimal> _CouponRefund;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string BeigabePZN
        {
            get { return _BeigabePZN; }
            set
            {
                ReportPropertyChanging("BeigabePZN");
                _BeigabePZN = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BeigabePZN");
            }
        }
        private string _BeigabePZN;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BeigabeWert
        {
            get { return _BeigabeWert; }
            set
            {
                ReportPropertyChanging("BeigabeWert");
                _BeigabeWert = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BeigabeWert");
            }
        }
        private Nullable<decimal> _BeigabeWert;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BeigabeRefund
        {
            get { return _BeigabeRefund; }
            set
            {
                ReportPropertyChanging("BeigabeRefund");
                _BeigabeRefund = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BeigabeRefund");
            }
        }
        private Nullable<decimal> _BeigabeRefund;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string BonusPZN
        {
            get { return _BonusPZN; }
            set
            {
                ReportPropertyChanging("BonusPZN");
                _BonusPZN = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BonusPZN");
            }
        }
        private string _BonusPZN;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BonusPreis
        {
            get { return _BonusPreis; }
            set
            {
                ReportPropertyChanging("BonusPreis");
                _BonusPreis = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BonusPreis");
            }
        }
        private Nullable<decimal> _BonusPreis;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BonusWert
        {
            get { return _BonusWert; }
            set
            {
                ReportPropertyChanging("BonusWert");
                _BonusWert = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BonusWert");
            }
        }
        private Nullable<decimal> _BonusWert;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BonusRefund
        {
            get { return _BonusRefund; }
            set
            {
                ReportPropertyChanging("BonusRefund");
                _BonusRefund = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BonusRefund");
            }
        }
        private Nullable<decimal> _BonusRefund;

        /// <summary>
        /// Von is the start of the range used by Zeitraum, ZeitraumCmp and DatumGueltig. The end of
        /// that range is BisKulanz when set, otherwise Bis.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public DateTime Von
        {
            get { return _Von; }
            set
            {
                ReportPropertyChanging("Von");
                _Von = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Von");
            }
        }
        private DateTime _Von;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public DateTime Bis
        {
            get { return _Bis; }
            set
            {
                ReportPropertyChanging("Bis");
                _Bis = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Bis");
            }
        }
        private DateTime _Bis;

        /// <summary>
        /// When this nullable end date has a value, it replaces Bis in BisKulanzOrBis, Zeitraum and
        /// ZeitraumCmp. Bis itself is left unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<DateTime> BisKulanz
        {
            get { return _BisKulanz; }
            set
            {
                ReportPropertyChanging("BisKulanz");
                _BisKulanz = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BisKulanz");
            }
        }
        private Nullable<DateTime> _BisKulanz;

        /// <summary>
        /// Mapped and required by CreateCoupon. The unmapped BisAbrechnungAktuell further down is a
        /// separate value with no link to this column in the shown code.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public DateTime BisAbrechnung
        {
            get { return _BisAbrechnung; }
            set
            {
                ReportPropertyChanging("BisAbrechnung");
                _BisAbrechnung = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BisAbrechnung");
            }
        }
        private DateTime _BisAbrechnung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public decimal MWSt
        {
            get { return _MWSt; }
            set
            {
                ReportPropertyChanging("MWSt");
                _MWSt = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MWSt");
            }
        }
        private decimal _MWSt;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool IstAktivApo
        {
            get { return _IstAktivApo; }
            set
            {
                ReportPropertyChanging("IstAktivApo");
                _IstAktivApo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IstAktivApo");
            }
        }
        private bool _IstAktivApo;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool IstDeaktiviertDD
        {
            get { return _IstDeaktiviertDD; }
            set
            {
                ReportPropertyChanging("IstDeaktiviertDD");
                _IstDeaktiviertDD = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IstDeaktiviertDD");
            }
        }
        private bool _IstDeaktiviertDD;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int ExportStatus
        {
            get { return _ExportStatus; }
            set
            {
                ReportPropertyChanging("ExportStatus");
                _ExportStatus = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExportStatus");
            }
        }
        private int _ExportStatus;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int ExportZaehler
        {
            get { return _ExportZaehler; }
            set
            {
                ReportPropertyChanging("ExportZaehler");
                _ExportZaehler = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExportZaehler");
            }
        }
        private int _ExportZaehler;

        /// <summary>
        /// Produktausloesung and ProduktausloesungApo are the two flags combined by Bewerben and
        /// ToolTip. ProduktausloesungApo also gates ShowAsGruen_ApoMode.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool Produktausloesung
        {
            get { return _Produktausloesung; }
            set
            {
                ReportPropertyChanging("Produktausloesung");
                _Produktausloesung = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Produktausloesung");
            }
        }
        private bool _Produktausloesung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string BeigabeBezeichnung
        {
            get { return _BeigabeBezeichnung; }
            set
            {
                ReportPropertyChanging("BeigabeBezeichnung");
                _BeigabeBezeichnung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BeigabeBezeichnung");
            }
        }
        private string _BeigabeBezeichnung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string BonusBezeichnung
        {
            get { return _BonusBezeichnung; }
            set
            {
                ReportPropertyChanging("BonusBezeichnung");
                _BonusBezeichnung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BonusBezeichnung");
            }
        }
        private string _BonusBezeichnung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BeigabeMwSt
        {
            get { return _BeigabeMwSt; }
            set
            {
                ReportPropertyChanging("BeigabeMwSt");
                _BeigabeMwSt = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BeigabeMwSt");
            }
        }
        private Nullable<decimal> _BeigabeMwSt;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool ProduktausloesungApo
        {
            get { return _ProduktausloesungApo; }
            set
            {
                ReportPropertyChanging("ProduktausloesungApo");
                _ProduktausloesungApo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ProduktausloesungApo");
            }
        }
        private bool _ProduktausloesungApo;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ArtikelBezeichnung
        {
            get { return _ArtikelBezeichnung; }
            set
            {
                ReportPropertyChanging("ArtikelBezeichnung");
                _ArtikelBezeichnung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ArtikelBezeichnung");
            }
        }
        private string _ArtikelBezeichnung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> ArtikelAVP
        {
            get { return _ArtikelAVP; }
            set
            {
                ReportPropertyChanging("ArtikelAVP");
                _ArtikelAVP = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ArtikelAVP");
            }
        }
        private Nullable<decimal> _ArtikelAVP;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BeigabeAVP
        {
            get { return _BeigabeAVP; }
            set
            {
                ReportPropertyChanging("BeigabeAVP");
                _BeigabeAVP = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BeigabeAVP");
            }
        }
        private Nullable<decimal> _BeigabeAVP;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<decimal> BonusAVP
        {
            get { return _BonusAVP; }
            set
            {
                ReportPropertyChanging("BonusAVP");
                _BonusAVP = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BonusAVP");
            }
        }
        private Nullable<decimal> _BonusAVP;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool Flag
        {
            get { return _Flag; }
            set
            {
                ReportPropertyChanging("Flag");
                _Flag = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Flag");
            }
        }
        private bool _Flag;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related collection out of XML and SOAP serialization.
        /// DataMember still includes it in data contract serialization, where IsReference on the
        /// class handles the back-references.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__CouponInh__Coupo__17F790F9", "CouponInhalt")]
        public EntityCollection<CouponInhalt> CouponInhalt
        {
            get
            {
                // The collection comes from the RelationshipManager by relationship name and
                // target role. It holds only the related entities currently attached or loaded,
                // not a query.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CouponInhalt>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "CouponInhalt");
            }
            set
            {
                // Assigning null is ignored, so the existing related collection can't be detached
                // this way. A non-null collection is handed to InitializeRelatedCollection, which
                // is how deserialization restores it.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CouponInhalt>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "CouponInhalt", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__CouponCod__Coupo__398D8EEE", "CouponCode")]
        public EntityCollection<CouponCode> CouponCode
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CouponCode>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "CouponCode");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CouponCode>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "CouponCode", value);
                }
            }
        }

        /// <summary>
        /// Abwickler and Initiator both point to Unternehmen but through different relationships.
        /// Each therefore has its own EntityReference and can name a different company.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Abwickle__25869641", "Unternehmen")]
        public Unternehmen Abwickler
        {
            get
            {
                // Returns the Value of the reference. This is null when no Unternehmen is linked
                // or when it has not been loaded into the reference yet.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Unternehmen").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Unternehmen").Value = value;
            }
        }

        /// <summary>
        /// Exposes the EntityReference itself, so callers can load it or inspect it.
        /// Browsable(false) hides it from property grids. LoadReferences calls EnsureLoad on it.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unternehmen> AbwicklerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Unternehmen");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Abwickle__25869641", "Unternehmen", value);
                }
            }
        }

        /// <summary>
        /// Same pattern as Abwickler. Setting Value links the coupon to another Unternehmen through
        /// the Initiator relationship only.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Initiato__24927208", "Unternehmen")]
        public Unternehmen Initiator
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Unternehmen").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Unternehmen").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unternehmen> InitiatorReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Unternehmen");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Coupon__Initiato__24927208", "Unternehmen", value);
                }
            }
        }

        /// <summary>
        /// This collection is not part of LoadReferences, so code that reads it has to load it
        /// separately.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Position__Coupon__4F7CD00D", "Position")]
        public EntityCollection<Position> Position
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Position");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Position", value);
                }
            }
        }

        /// <summary>
        /// The getter yields null until the reference is loaded. Aktionsname loads it first, while
        /// direct reads of this property do not.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Aktion__5C4299A5", "Aktion")]
        public Aktion Aktion
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Aktion").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Aktion").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Aktion> AktionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Aktion");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Aktion>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Aktion", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Target length for a normalised PZN. PadPZN pads to it and strips surplus leading zeros
        /// only while the string is longer than it.
        /// </summary>
        public const int PZNLENGTH = 7;

        /// <summary>
        /// IsEmpty, Order, LLastChanged and the two ...AbrechnungAktuell dates are plain
        /// auto-properties. They have no Edm attribute and no DataMember, so the context doesn't
        /// track them and data contract serialization drops them.
        /// </summary>
        public bool IsEmpty { get; set; }

        /// <summary>
        /// Encodes the two Produktausloesung flags as two signs, with the abwickler-side flag first
        /// and the Apo flag second. For example, Produktausloesung true and ProduktausloesungApo
        /// false gives "(+-)".
        /// </summary>
        public string Bewerben
        {
            get
            {
                // The four checks cover every combination of the two booleans in the same order as
                // ToolTip, so each sign here matches a line of the tooltip.
                if (this.Produktausloesung && this.ProduktausloesungApo)
                    return "(++)";
                if (this.Produktausloesung && !this.ProduktausloesungApo)
                    return "(+-)";
                if (!this.Produktausloesung && this.ProduktausloesungApo)
                    return "(-+)";
                if (!this.Produktausloesung && !this.ProduktausloesungApo)
                    return "(--)";
                return "";
            }
        }

        /// <summary>
        /// Returns a two-line text, separated by CRLF, explaining the same sign pair Bewerben
        /// shows. The first line is for Produktausloesung and the second for ProduktausloesungApo.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (this.Produktausloesung && this.ProduktausloesungApo)
                    return "+ ... Produktauslösung durch Abwickler vorgeschlagen\r\n+ ... Produktauslösung durch Apotheken-Einstellung";
                if (this.Produktausloesung && !this.ProduktausloesungApo)
                    return "+ ... Produktauslösung durch Abwickler vorgeschlagen\r\n- ... keine Produktauslösung durch Apotheken-Einstellung";
                if (!this.Produktausloesung && this.ProduktausloesungApo)
                    return "- ... keine Produktauslösung durch Abwickler vorgeschlagen\r\n+ ... Produktauslösung durch Apotheken-Einstellung";
                if (!this.Produktausloesung && !this.ProduktausloesungApo)
                    return "- ... keine Produktauslösung durch Abwickler vorgeschlagen\r\n- ... keine Produktauslösung durch Apotheken-Einstellung";
                return "";
            }
        }

        /// <summary>
        /// Normalises a PZN so that forms differing only in leading zeros compare equal. Null or
        /// empty gives "". For example, "12345" becomes "0012345".
        /// </summary>
        public static string PadPZN(string PZN)
        {
            if (string.IsNullOrEmpty(PZN))
                return "";

            // Strips leading zeros only while the string is longer than 7 and stops at the first
            // non-zero character. For example, "000123456" loses two zeros and becomes "0123456",
            // while "00012345678" stops at "12345678", which stays 8 characters long.
            while (PZN.Length > PZNLENGTH && PZN.StartsWith("0"))
            {
                PZN = PZN.Substring(1);
            }

            // PadLeft adds zeros on the left up to 7 characters and never shortens. Strings
            // already 7 or longer pass through unchanged from the loop above.
            PZN = PZN.PadLeft(PZNLENGTH, '0');
            return PZN;
        }

        /// <summary>
        /// Drops the last character of the string, which the name treats as the PZ. Null or empty
        /// gives "", and a one-character string also ends up as "".
        /// </summary>
        public static string EntfernePZ(string pzn)
        {
            if (pzn == null || pzn.Length == 0)
                return "";

            // For example, "1234567" becomes "123456". The method doesn't check length or content
            // beyond the empty case.
            return pzn.Substring(0, pzn.Length - 1);
        }

        /// <summary>
        /// Compares after padding both sides, so "123456" and "0123456" match. Null and "" also
        /// match each other, because both pad to "".
        /// </summary>
        public static bool ComparePZN(string PZN1, string PZN2)
        {
            PZN1 = PadPZN(PZN1);
            PZN2 = PadPZN(PZN2);
            return PZN1 == PZN2;
        }

        public int Order { get; set; }

        /// <summary>
        /// Calls EnsureLoad on the contents and codes collections and on the Initiator, Abwickler
        /// and Aktion references, in that order. The Position collection is not among them.
        /// IsNaturalRabatt reads CouponInhalt, so it depends on this having run.
        /// </summary>
        public void LoadReferences()
        {
            this.CouponInhalt.EnsureLoad();
            this.CouponCode.EnsureLoad();
            this.InitiatorReference.EnsureLoad();
            this.AbwicklerReference.EnsureLoad();
            this.AktionReference.EnsureLoad();
        }

        /// <summary>
        /// Sets the cached PZN string to null. The AllPZNs getter returns the field as it stands
        /// and computes nothing itself.
        /// </summary>
        public void ResetCache()
        {
            _AllPZNs = null;
        }

        /// <summary>
        /// Backing field for AllPZNs. In this class it is only ever cleared by ResetCache.
        /// </summary>
        private string _AllPZNs;
        public string AllPZNs
        {
            get
            {
                return _AllPZNs;
            }
        }

        public long LLastChanged { get; set; }

        /// <summary>
        /// Sums Preisreduktion and CouponRefund, reading each null as 0. For example, 2.50 with a
        /// null refund gives 2.50, and both null gives 0.
        /// </summary>
        public decimal GetCouponWert()
        {
            return (this.Preisreduktion ?? 0) + (this.CouponRefund ?? 0);
        }

        /// <summary>
        /// Returns the refund only, with null as 0. BonusPreis and BonusWert are not included.
        /// </summary>
        public decimal GetBonusWert()
        {
            return this.BonusRefund ?? 0;
        }

        /// <summary>
        /// Like GetBonusWert, only the refund counts, and null is 0.
        /// </summary>
        public decimal GetBeigabeWert()
        {
            return this.BeigabeRefund ?? 0;
        }

        public DateTime VonAbrechnungAktuell { get; set; }

        /// <summary>
        /// A PZN consisting of whitespace only counts as not set, the same as null or empty.
        /// </summary>
        public bool BonusPZNIsSet { get { return !string.IsNullOrWhiteSpace(BonusPZN); } }
        public bool BeigabePZNIsSet { get { return !string.IsNullOrWhiteSpace(BeigabePZN); } }

        /// <summary>
        /// True only for a positive Preisreduktion. Null, zero or a negative value give false.
        /// CouponRefund plays no part here.
        /// </summary>
        public bool PreisvorteilAuchOhneBonusOrBeigabe_Abgabe
        {
            get
            {
                return (Preisreduktion != null && Preisreduktion > 0);
            }
        }

        /// <summary>
        /// True when the coupon contains exactly one content item and that item's PZN is the
        /// BeigabePZN.
        /// </summary>
        public bool IsNaturalRabatt
        {
            get
            {
                // The && stops before Count when no BeigabePZN is set, and First only runs once
                // Count is exactly 1, so it can't throw on an empty collection. The PZNs are
                // compared with plain ==, not ComparePZN, so "123456" and "0123456" do not match
                // here.
                return BeigabePZNIsSet && this.CouponInhalt.Count == 1 && this.CouponInhalt.First().PZN == this.BeigabePZN;
            }
        }



        /// <summary>
        /// String concatenation turns a null PZN or Bezeichnung into an empty part. A coupon with
        /// neither set shows as a single space.
        /// </summary>
        public override string ToString()
        {
            return this.PZN + " " + this.Bezeichnung;
        }

        /// <summary>
        /// Display form of the validity range. It uses the same end date as BisKulanzOrBis,
        /// formatted as day.month.year.
        /// </summary>
        public string Zeitraum
        {
            get
            {
                if (this.BisKulanz.HasValue)
                {
                    return this.Von.ToString("dd.MM.yyyy") + " - " + this.BisKulanz.Value.ToString("dd.MM.yyyy");
                }
                else
                {
                    return this.Von.ToString("dd.MM.yyyy") + " - " + this.Bis.ToString("dd.MM.yyyy");
                }

            }
        }

        /// <summary>
        /// Same range as Zeitraum, but written year first with zero-padded fields. Plain string
        /// ordering of this value therefore follows the start date, and then the end date.
        /// </summary>
        public string ZeitraumCmp
        {
            get
            {
                if (this.BisKulanz.HasValue)
                {
                    return this.Von.ToString("yyyyMMdd") + " - " + this.BisKulanz.Value.ToString("yyyyMMdd");
                }
                else
                {
                    return this.Von.ToString("yyyyMMdd") + " - " + this.Bis.ToString("yyyyMMdd");
                }
            }
        }

        /// <summary>
        /// aktiv.. und nicht deaktiviert.. und produktauslösung
        /// </summary>
        public bool ShowAsGruen_ApoMode()
        {
            // All three conditions must hold: active, not deactivated, and ProduktausloesungApo
            // set. ExportStatus is not checked, so a coupon can be green here and also grey
            // through ShowAsGrau_ApoMode_Abgelaufen.
            return this.IstAktivApo && !this.IstDeaktiviertDD && this.ProduktausloesungApo;

        }

        /// <summary>
        /// abgelaufen oder deaktiviert
        /// </summary>
        public bool ShowAsGrau_ApoMode()
        {
            // Either reason is enough. A coupon that is neither expired nor deactivated but has
            // ProduktausloesungApo false is neither grey nor green.
            return this.ShowAsGrau_ApoMode_Abgelaufen() || this.ShowAsGrau_ApoMode_Deaktiviert();
        }

        /// <summary>
        /// Compares ExportStatus against two static status values. Both are 0 until assigned, so
        /// before that an ExportStatus of 0 counts as expired.
        /// </summary>
        public bool ShowAsGrau_ApoMode_Abgelaufen()
        {
            return this.ExportStatus == Coupon.EXPORTSTATUS_ABGELAUFEN || this.ExportStatus == Coupon.EXPORTSTATUS_ABGELAUFENG;
        }
        /// <summary>
        /// The exact negation of the first two conditions of ShowAsGruen_ApoMode. A deactivated
        /// coupon therefore can never also be green.
        /// </summary>
        public bool ShowAsGrau_ApoMode_Deaktiviert()
        {
            return !this.IstAktivApo || this.IstDeaktiviertDD;
        }

        /// <summary>
        /// These are static and settable, so the values are shared by every Coupon instance. They
        /// have to be assigned before the expiry checks give meaningful results.
        /// </summary>
        public static int  EXPORTSTATUS_ABGELAUFEN { get; set; }
        public static int EXPORTSTATUS_ABGELAUFENG { get; set; }

        public DateTime BisAbrechnungAktuell { get; set; }
        /// <summary>
        /// The end date used for display and validity: BisKulanz when set, otherwise Bis.
        /// </summary>
        public DateTime BisKulanzOrBis
        {
            get { return this.BisKulanz.HasValue ? this.BisKulanz.Value : this.Bis; }
        }


        /// <summary>
        /// Checks against Von and BisKulanzOrBis, so a set BisKulanz extends or shortens the range
        /// in place of Bis.
        /// </summary>
        public bool DatumGueltig(DateTime dtDatum)
        {
            return DatumGueltigStatic(dtDatum, this.Von, this.BisKulanzOrBis);
        }

        /// <summary>
        /// prüft ob das datum dtDatum zwishcen dtVon und dtBis liegt
        /// beinhaltet auch alle grenzen
        /// </summary>
        public static bool DatumGueltigStatic(DateTime dtDatum, DateTime dtVon, DateTime dtBisKulanzOrBis)
        {
            // Both bounds are inclusive, so a date equal to dtVon or to the end returns true. The
            // comparison includes the time of day: if the end holds midnight, a later time on that
            // same day falls outside.
            return dtVon <= dtDatum && dtDatum <= dtBisKulanzOrBis;
        }

        public string DatendienstGuidString
        {

            get
            {
                // Null gives "". Otherwise the "D" format gives 32 lowercase hex digits in
                // hyphen-separated groups.
                return DatendienstGuid == null ? "" : DatendienstGuid.Value.ToString("D");
            }


        }

        public string Aktionsname
        {

            get
            {
                // Loads the Aktion reference before reading it, so this getter works on a coupon
                // fresh from a query without LoadReferences. An unlinked Aktion gives "".
                this.AktionReference.EnsureLoad();
                return Aktion == null ? "" : Aktion.Bezeichnung;
            }
        }


    }
}
