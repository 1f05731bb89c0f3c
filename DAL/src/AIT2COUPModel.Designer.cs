using System;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;


[assembly: EdmSchemaAttribute()]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Dokument__Dokume__44CA3770", "DokumentZuordnung", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.DokumentZuordnung), "Dokument", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Dokument), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__DokumentZ__Beleg__628FA481", "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Beleg), "DokumentZuordnung", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.DokumentZuordnung), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__EinzelPos__Posit__753864A1", "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Position), "EinzelPosition", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.EinzelPosition), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__EinzelPos__Posit__4589517F", "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Position), "EinzelPosition", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.EinzelPosition), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Unternehm__Unter__173876EA", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Unternehmen), "UnternehmenAP", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.UnternehmenAP), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Aktion__Abwickle__4376EBDB", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Unternehmen), "Aktion", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Aktion), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Coupon__Initiato__24927208", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Unternehmen), "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Coupon), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Coupon__Abwickle__25869641", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Unternehmen), "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Coupon), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Coupon__Aktion__5C4299A5", "Aktion", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Aktion), "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Coupon), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__CouponInh__Coupo__17F790F9", "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Coupon), "CouponInhalt", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.CouponInhalt), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__CouponCod__Coupo__398D8EEE", "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Coupon), "CouponCode", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.CouponCode), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Beleg__Abwickler__45F365D3", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Unternehmen), "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Beleg), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Beleg__AktionNr__2200E977", "Aktion", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Aktion), "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Beleg), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Benutzer), "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Beleg), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Position__BelegN__4E88ABD4", "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Beleg), "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Position), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Position__Coupon__4F7CD00D", "Coupon", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Coupon), "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Position), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Position__Initia__5070F446", "Unternehmen", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Unternehmen), "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Position), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Position__Sig_Er__5165187F", "Benutzer", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Benutzer), "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Position), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__PositionD__Posit__7EC1CEDB", "Position", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.Position), "PositionDebug", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.PositionDebug), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__BelegConf__Beleg__571DF1D5", "Beleg", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Beleg), "BelegConf", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.BelegConf), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Protokoll__Benut__308E3499", "Benutzer", System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(DAL.Benutzer), "Protokoll", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Protokoll), false)]
[assembly: EdmRelationshipAttribute("AIT2COUPModel", "FK__Dokument__Dokume__489AC854", "DokumentDBInfo", System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(DAL.DokumentDBInfo), "Dokument", System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(DAL.Dokument), false)]

namespace DAL
{
    #region Entitäten

    /// <summary>
    /// Keine Metadatendokumentation verfügbar.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="DokumentZuordnung")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DokumentZuordnung : EntityObject
    {
        /// <summary>
        /// Werte von What (wie BelegBO sie setzt).
        /// </summary>
        public static class WhatDokWerte
        {
            public const int AnforderungZeitraum = 1;
            public const int EinzelnachweisZeitraum = 2;
            public const int Auswertungsprotokoll = 3;
        }

        /// <summary>
        /// Erstellen Sie eine neue DokumentZuordnung-Objekt.
        /// </summary>
        /// <param name="dokumentZuordnungNr">Ausgangswert der DokumentZuordnungNr-Eigenschaft.</param>
        /// <param name="istQueue">Ausgangswert der IstQueue-Eigenschaft.</param>
        /// <param name="reorgFlag">Ausgangswert der ReorgFlag-Eigenschaft.</param>
        /// <param name="what">Ausgangswert der What-Eigenschaft.</param>
        public static DokumentZuordnung CreateDokumentZuordnung(global::System.Int32 dokumentZuordnungNr, global::System.Boolean istQueue, global::System.Boolean reorgFlag, global::System.Int32 what)
        {
            DokumentZuordnung dokumentZuordnung = new DokumentZuordnung();
            dokumentZuordnung.DokumentZuordnungNr = dokumentZuordnungNr;
            dokumentZuordnung.IstQueue = istQueue;
            dokumentZuordnung.ReorgFlag = reorgFlag;
            dokumentZuordnung.What = what;
            return dokumentZuordnung;
        }
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DokumentZuordnungNr
        {
            get
            {
                return _DokumentZuordnungNr;
            }
            set
            {
                if (_DokumentZuordnungNr != value)
                {
                    ReportPropertyChanging("DokumentZuordnungNr");
                    _DokumentZuordnungNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("DokumentZuordnungNr");
                }
            }
        }
        private global::System.Int32 _DokumentZuordnungNr;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IstQueue
        {
            get
            {
                return _IstQueue;
            }
            set
            {
                ReportPropertyChanging("IstQueue");
                _IstQueue = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IstQueue");
            }
        }
        private global::System.Boolean _IstQueue;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ReorgFlag
        {
            get
            {
                return _ReorgFlag;
            }
            set
            {
                ReportPropertyChanging("ReorgFlag");
                _ReorgFlag = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ReorgFlag");
            }
        }
        private global::System.Boolean _ReorgFlag;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 What
        {
            get
            {
                return _What;
            }
            set
            {
                ReportPropertyChanging("What");
                _What = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("What");
            }
        }
        private global::System.Int32 _What;

        #region Zuordnungen
    
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Dokument__Dokume__44CA3770", "Dokument")]
        public EntityCollection<global::DAL.Dokument> Dokument
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::DAL.Dokument>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "Dokument");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::DAL.Dokument>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "Dokument", value);
                }
            }
        }
    
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__DokumentZ__Beleg__628FA481", "Beleg")]
        public global::DAL.Beleg Beleg
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Beleg>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "Beleg").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Beleg>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "Beleg").Value = value;
            }
        }
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::DAL.Beleg> BelegReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Beleg>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::DAL.Beleg>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "Beleg", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Keine Metadatendokumentation verfügbar.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="EinzelPosition")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class EinzelPosition : EntityObject
    {
        public String Wawi_BelegNummerPrintable_char { get; set; }
        private static int Counter = 2146483647;
        private int ErsatzPK { get; set; }
        /// <summary>
        /// Erstellen Sie eine neue EinzelPosition-Objekt.
        /// </summary>
        /// <param name="einzelPositionNr">Ausgangswert der EinzelPositionNr-Eigenschaft.</param>
        /// <param name="wawi_BelegNummer_int">Ausgangswert der Wawi_BelegNummer_int-Eigenschaft.</param>
        /// <param name="wawi_PositionsNummer_int">Ausgangswert der Wawi_PositionsNummer_int-Eigenschaft.</param>
        /// <param name="pZN_int">Ausgangswert der PZN_int-Eigenschaft.</param>
        /// <param name="datum">Ausgangswert der Datum-Eigenschaft.</param>
        /// <param name="menge">Ausgangswert der Menge-Eigenschaft.</param>
        /// <param name="einzelwert">Ausgangswert der Einzelwert-Eigenschaft.</param>
        /// <param name="lastChanged">Ausgangswert der LastChanged-Eigenschaft.</param>
        /// <param name="reorgFlag">Ausgangswert der ReorgFlag-Eigenschaft.</param>
        /// <param name="andrucken">Ausgangswert der Andrucken-Eigenschaft.</param>
        /// <param name="mengeDB">Ausgangswert der MengeDB-Eigenschaft.</param>
        /// <param name="typ">Ausgangswert der Typ-Eigenschaft.</param>
        /// <param name="storniert">Ausgangswert der Storniert-Eigenschaft.</param>
        /// <param name="wawi_Beleg_NumTyp">Ausgangswert der Wawi_Beleg_NumTyp-Eigenschaft.</param>
        /// <param name="wawi_Pos_NumTyp">Ausgangswert der Wawi_Pos_NumTyp-Eigenschaft.</param>
        public static EinzelPosition CreateEinzelPosition(global::System.Int32 einzelPositionNr, global::System.Int32 wawi_BelegNummer_int, global::System.Int32 wawi_PositionsNummer_int, global::System.Int32 pZN_int, global::System.DateTime datum, global::System.Decimal menge, global::System.Decimal einzelwert, global::System.Byte[] lastChanged, global::System.Boolean reorgFlag, global::System.Boolean andrucken, global::System.Decimal mengeDB, global::System.Int32 typ, global::System.Boolean storniert, global::System.Boolean wawi_Beleg_NumTyp, global::System.Boolean wawi_Pos_NumTyp)
        {
            EinzelPosition einzelPosition = new EinzelPosition();
            einzelPosition.EinzelPositionNr = einzelPositionNr;
            einzelPosition.Wawi_BelegNummer_int = wawi_BelegNummer_int;
            einzelPosition.Wawi_PositionsNummer_int = wawi_PositionsNummer_int;
            einzelPosition.PZN_int = pZN_int;
            einzelPosition.Datum = datum;
            einzelPosition.Menge = menge;
            einzelPosition.Einzelwert = einzelwert;
            einzelPosition.LastChanged = lastChanged;
            einzelPosition.ReorgFlag = reorgFlag;
            einzelPosition.Andrucken = andrucken;
            einzelPosition.MengeDB = mengeDB;
            einzelPosition.Typ = typ;
            einzelPosition.Storniert = storniert;
            einzelPosition.Wawi_Beleg_NumTyp = wawi_Beleg_NumTyp;
            einzelPosition.Wawi_Pos_NumTyp = wawi_Pos_NumTyp;
            return einzelPosition;
        }
        public static EinzelPosition Create()
        {
            return new EinzelPosition
            {
                ErsatzPK = Counter++
            };
        }
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EinzelPositionNr
        {
            get
            {
                return _EinzelPositionNr;
            }
            set
            {
                if (_EinzelPositionNr != value)
                {
                    ReportPropertyChanging("EinzelPositionNr");
                    _EinzelPositionNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("EinzelPositionNr");
                }
            }
        }
        private global::System.Int32 _EinzelPositionNr;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Wawi_BelegNummer_int
        {
            get
            {
                return _Wawi_BelegNummer_int;
            }
            set
            {
                ReportPropertyChanging("Wawi_BelegNummer_int");
                _Wawi_BelegNummer_int = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Wawi_BelegNummer_int");
            }
        }
        private global::System.Int32 _Wawi_BelegNummer_int;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Wawi_PositionsNummer_int
        {
            get
            {
                return _Wawi_PositionsNummer_int;
            }
            set
            {
                ReportPropertyChanging("Wawi_PositionsNummer_int");
                _Wawi_PositionsNummer_int = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Wawi_PositionsNummer_int");
            }
        }
        private global::System.Int32 _Wawi_PositionsNummer_int;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PZN_int
        {
            get
            {
                return _PZN_int;
            }
            set
            {
                ReportPropertyChanging("PZN_int");
                _PZN_int = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("PZN_int");
            }
        }
        private global::System.Int32 _PZN_int;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Wawi_BelegNummer_char
        {
            get
            {
                return _Wawi_BelegNummer_char;
            }
            set
            {
                ReportPropertyChanging("Wawi_BelegNummer_char");
                _Wawi_BelegNummer_char = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Wawi_BelegNummer_char");
            }
        }
        private global::System.String _Wawi_BelegNummer_char;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Wawi_PositionsNummer_char
        {
            get
            {
                return _Wawi_PositionsNummer_char;
            }
            set
            {
                ReportPropertyChanging("Wawi_PositionsNummer_char");
                _Wawi_PositionsNummer_char = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Wawi_PositionsNummer_char");
            }
        }
        private global::System.String _Wawi_PositionsNummer_char;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PZN_char
        {
            get
            {
                return _PZN_char;
            }
            set
            {
                ReportPropertyChanging("PZN_char");
                _PZN_char = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("PZN_char");
            }
        }
        private global::System.String _PZN_char;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Datum
        {
            get
            {
                return _Datum;
            }
            set
            {
                ReportPropertyChanging("Datum");
                _Datum = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Datum");
            }
        }
        private global::System.DateTime _Datum;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal Menge
        {
            get
            {
                return _Menge;
            }
            set
            {
                ReportPropertyChanging("Menge");
                _Menge = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Menge");
            }
        }
        private global::System.Decimal _Menge;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal Einzelwert
        {
            get
            {
                return _Einzelwert;
            }
            set
            {
                ReportPropertyChanging("Einzelwert");
                _Einzelwert = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Einzelwert");
            }
        }
        private global::System.Decimal _Einzelwert;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte[] LastChanged
        {
            get
            {
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.Byte[] _LastChanged;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ReorgFlag
        {
            get
            {
                return _ReorgFlag;
            }
            set
            {
                ReportPropertyChanging("ReorgFlag");
                _ReorgFlag = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ReorgFlag");
            }
        }
        private global::System.Boolean _ReorgFlag;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Decimal> CouponCount
        {
            get
            {
                return _CouponCount;
            }
            set
            {
                ReportPropertyChanging("CouponCount");
                _CouponCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CouponCount");
            }
        }
        private Nullable<global::System.Decimal> _CouponCount;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Decimal> BonusCount
        {
            get
            {
                return _BonusCount;
            }
            set
            {
                ReportPropertyChanging("BonusCount");
                _BonusCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BonusCount");
            }
        }
        private Nullable<global::System.Decimal> _BonusCount;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Decimal> BeigabeCount
        {
            get
            {
                return _BeigabeCount;
            }
            set
            {
                ReportPropertyChanging("BeigabeCount");
                _BeigabeCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BeigabeCount");
            }
        }
        private Nullable<global::System.Decimal> _BeigabeCount;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Andrucken
        {
            get
            {
                return _Andrucken;
            }
            set
            {
                ReportPropertyChanging("Andrucken");
                _Andrucken = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Andrucken");
            }
        }
        private global::System.Boolean _Andrucken;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Decimal> ProduktCount
        {
            get
            {
                return _ProduktCount;
            }
            set
            {
                ReportPropertyChanging("ProduktCount");
                _ProduktCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ProduktCount");
            }
        }
        private Nullable<global::System.Decimal> _ProduktCount;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal MengeDB
        {
            get
            {
                return _MengeDB;
            }
            set
            {
                ReportPropertyChanging("MengeDB");
                _MengeDB = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MengeDB");
            }
        }
        private global::System.Decimal _MengeDB;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Decimal> MengeUebrig
        {
            get
            {
                return _MengeUebrig;
            }
            set
            {
                ReportPropertyChanging("MengeUebrig");
                _MengeUebrig = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MengeUebrig");
            }
        }
        private Nullable<global::System.Decimal> _MengeUebrig;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Typ
        {
            get
            {
                return _Typ;
            }
            set
            {
                ReportPropertyChanging("Typ");
                _Typ = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Typ");
            }
        }
        private global::System.Int32 _Typ;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Storniert
        {
            get
            {
                return _Storniert;
            }
            set
            {
                ReportPropertyChanging("Storniert");
                _Storniert = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Storniert");
            }
        }
        private global::System.Boolean _Storniert;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Wawi_Beleg_NumTyp
        {
            get
            {
                return _Wawi_Beleg_NumTyp;
            }
            set
            {
                ReportPropertyChanging("Wawi_Beleg_NumTyp");
                _Wawi_Beleg_NumTyp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Wawi_Beleg_NumTyp");
            }
        }
        private global::System.Boolean _Wawi_Beleg_NumTyp;
        
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Wawi_Pos_NumTyp
        {
            get
            {
                return _Wawi_Pos_NumTyp;
            }
            set
            {
                ReportPropertyChanging("Wawi_Pos_NumTyp");
                _Wawi_Pos_NumTyp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Wawi_Pos_NumTyp");
            }
        }
        private global::System.Boolean _Wawi_Pos_NumTyp;

        #region Zuordnungen
    
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__EinzelPos__Posit__753864A1", "Position")]
        public global::DAL.Position Position
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "Position").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "Position").Value = value;
            }
        }
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::DAL.Position> PositionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__EinzelPos__Posit__4589517F", "Position")]
        public global::DAL.Position PositionSub
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "Position").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "Position").Value = value;
            }
        }
        /// <summary>
        /// Keine Metadatendokumentation verfügbar.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::DAL.Position> PositionSubReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::DAL.Position>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "Position", value);
                }
            }
        }
    
        #endregion

		public int PK_Or_ErsatzPK { get { return EinzelPositionNr == 0 ? ErsatzPK : EinzelPositionNr; } }
		public string PZN_Cmp { get { return (PZN_int == -1 || PZN_int == 0) ? PZN_char : PZN_int.ToString(); } }

		public string Wawi_BelegNummer_Cmp { get { return (Wawi_BelegNummer_int == -1 || Wawi_BelegNummer_int == 0) ? Wawi_BelegNummer_char : Wawi_BelegNummer_int.ToString(); } }
		public string Wawi_PositionsNummer_Cmp { get { return (Wawi_PositionsNummer_int == -1 || Wawi_PositionsNummer_int == 0) ? Wawi_PositionsNummer_char : Wawi_PositionsNummer_int.ToString(); } }

		public Int32 Wawi_BelegNummer_ORDER_1 { get { return Wawi_Beleg_NumTyp ? Wawi_BelegNummer_int : 0; } }
		public String Wawi_BelegNummer_ORDER_2 { get { return Wawi_Beleg_NumTyp ? "" : Wawi_BelegNummer_char; } }
		public Int32 Wawi_PositionsNummer_ORDER_1 { get { return Wawi_Pos_NumTyp ? Wawi_PositionsNummer_int : 0; } }
		public String Wawi_PositionsNummer_ORDER_2 { get { return Wawi_Pos_NumTyp ? "" : Wawi_PositionsNummer_char; } }

		public new string ToString()
		{
			return "BelNr - PosNr: " + Wawi_BelegNummer_Cmp + " " + Wawi_PositionsNummer_Cmp + " ... " + Menge.ToString() + " (übrig: " + (MengeUebrig ?? Menge).ToString() + ") x " + PZN_Cmp;
		}
    }

    #endregion
    
}
