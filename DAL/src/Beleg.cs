/*
 * Defines the Beleg entity for an Entity Framework ObjectContext model, with scalar properties,
 * navigation properties and helpers for display and totals. Each mapped scalar setter calls
 * ReportPropertyChanging before writing its backing field and ReportPropertyChanged after, so the
 * context's change tracking and PropertyChanged listeners see every assignment. Navigation
 * properties read and write links through the RelationshipManager, using one relationship name and
 * role per link. The unmapped part adds WPF display values (brushes, strikethrough, a prefixed
 * number, status text) and sums over the Position collection. GetNettoSumme and GetMengenSumme
 * call LoadReferences_EP before reading positions, while CalcSumme only reads what Position holds
 * at that moment.
 */
namespace DAL
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Data.Objects.DataClasses;
    using System.Windows.Media;
    using System.Windows;
    
    
    /// <summary>
    /// Es ist eine Stammdatentabelle, deren Datensätze den Aktions-Belegen entsprechen.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="Beleg")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Beleg : EntityObject, INotifyPropertyChanged 
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Beleg object.
        /// </summary>
        /// <param name="belegNr">Initial value of the BelegNr property.</param>
        /// <param name="jahr">Initial value of the Jahr property.</param>
        /// <param name="belegNummer">Initial value of the BelegNummer property.</param>
    	/// <param name="datum">Initial value of the Datum property.</param>
    	/// <param name="verrechnungTyp">Initial value of the VerrechnungTyp property.</param>
    	/// <param name="uebertragungenMail">Initial value of the UebertragungenMail property.</param>
    	/// <param name="ausdruckAnzahl">Initial value of the AusdruckAnzahl property.</param>
    	/// <param name="lastChanged">Initial value of the LastChanged property.</param>
    /// <param name="reorgFlag">Initial value of the ReorgFlag property.</param>
    /// <param name="erledigt">Initial value of the Erledigt property.</param>
    	/// <param name="storniert">Initial value of the Storniert property.</param>
    	/// <param name="summe">Initial value of the Summe property.</param>
    	/// <param name="uebertragungenWebservice">Initial value of the UebertragungenWebservice property.</param>
    	/// <param name="flag">Initial value of the Flag property.</param>
        public static Beleg CreateBeleg(int belegNr, int jahr, int belegNummer, global::System.DateTime datum, int verrechnungTyp, int uebertragungenMail, int ausdruckAnzahl, byte[] lastChanged, bool reorgFlag, bool erledigt, bool storniert, decimal summe, int uebertragungenWebservice, int flag)
        {
            // Assigns every non-nullable property through its setter, so each assignment raises
            // change notifications. Sig_Erfasser_Datum, CouponsNewLine and
            // StatusLetzteUebertragung stay null, and no navigation link is set.
            Beleg beleg = new Beleg();
            beleg.BelegNr = belegNr;
            beleg.Jahr = jahr;
            beleg.BelegNummer = belegNummer;
            beleg.Datum = datum;
            beleg.VerrechnungTyp = verrechnungTyp;
            beleg.UebertragungenMail = uebertragungenMail;
            beleg.AusdruckAnzahl = ausdruckAnzahl;
            beleg.LastChanged = lastChanged;
            beleg.ReorgFlag = reorgFlag;
            beleg.Erledigt = erledigt;
            beleg.Storniert = storniert;
            beleg.Summe = summe;
            beleg.UebertragungenWebservice = uebertragungenWebservice;
            beleg.Flag = flag;
            return beleg;
        }
        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// Eindeutige Basisbeleg-Id.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int BelegNr
        {
            // This is the entity key (EntityKeyProperty=true), and the only setter in the class
            // that compares before reporting.
            get
            {
                return _BelegNr;
            }
            set
            {
                // Re-assigning the current key value skips ReportPropertyChanging and
                // ReportPropertyChanged entirely, so no change is reported for it.
                if (_BelegNr != value)
                {
                    // The changing report must come before the field write and the changed report
                    // after it, so the tracker sees the old and the new value in that order.
                    ReportPropertyChanging("BelegNr");
                    _BelegNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("BelegNr");
                }
            }
        }
        /// <summary>
        /// Backing fields for the mapped scalars; the class writes them only through the property
        /// setters.
        /// </summary>
        private int _BelegNr;
        private int _Jahr;
        private int _BelegNummer;
        private global::System.DateTime _Datum;
        private int _VerrechnungTyp;
        private int _UebertragungenMail;
        private int _AusdruckAnzahl;
        

        /// <summary>
        /// Unlike BelegNr, this setter has no equality check, so assigning the same number still
        /// reports a change; BelegNummerWithFlag builds its text from this value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int BelegNummer
        {
            get
            {
                return _BelegNummer;
            }
            set
            {
                ReportPropertyChanging("BelegNummer");
                _BelegNummer = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BelegNummer");
            }
        }
        
        /// <summary>
        /// Erfassungsjahr
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Jahr
        {
            get
            {
                return _Jahr;
            }
            // Reports a change on every assignment, including an unchanged value.
            set
            {
                ReportPropertyChanging("Jahr");
                _Jahr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Jahr");
            }
        }
        

        /// <summary>
        /// Datum der Belieferung/Leistung.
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
        

        /// <summary>
        /// 0 Invoice, 1 Freeofcharge/Redemption, 2 Skonto, 4 Warengutschein, 8 DoNotKnow.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int VerrechnungTyp
        {
            // The setter stores any int; it does not check that the value is one of the codes in
            // the summary.
            get
            {
                return _VerrechnungTyp;
            }
            set
            {
                ReportPropertyChanging("VerrechnungTyp");
                _VerrechnungTyp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("VerrechnungTyp");
            }
        }
        

        /// <summary>
        /// One of the three counters that NotExported requires to be zero.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int UebertragungenMail
        {
            get
            {
                return _UebertragungenMail;
            }
            set
            {
                ReportPropertyChanging("UebertragungenMail");
                _UebertragungenMail = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UebertragungenMail");
            }
        }
        

        /// <summary>
        /// Anzahl der automatischen Ausdrucke.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int AusdruckAnzahl
        {
            // Also checked by NotExported: a single automatic print (value 1) makes NotExported
            // return false.
            get
            {
                return _AusdruckAnzahl;
            }
            set
            {
                ReportPropertyChanging("AusdruckAnzahl");
                _AusdruckAnzahl = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("AusdruckAnzahl");
            }
        }
        
        /// <summary>
        /// Nullable, so CreateBeleg leaves it null until it is set explicitly.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> Sig_Erfasser_Datum
        {
            get
            {
                return _Sig_Erfasser_Datum;
            }
            set
            {
                ReportPropertyChanging("Sig_Erfasser_Datum");
                _Sig_Erfasser_Datum = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Sig_Erfasser_Datum");
            }
        }
        private Nullable<global::System.DateTime> _Sig_Erfasser_Datum;

        /// <summary>
        /// The getter reads through GetValidValue. The setter passes isNullable true to
        /// SetValidValue, so that call accepts a null array.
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
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LastChanged");
            }
        }
        private byte[] _LastChanged;
        /// <summary>
        /// Backing fields for the three mapped boolean flags.
        /// </summary>
        private bool _ReorgFlag;
        private bool _Erledigt;
        private bool _Storniert;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool ReorgFlag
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

        /// <summary>
        /// ErledigtHakerl turns this flag into display text.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Erledigt
        {
            get
            {
                return _Erledigt;
            }
            set
            {
                ReportPropertyChanging("Erledigt");
                _Erledigt = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Erledigt");
            }
        }

        /// <summary>
        /// Setting this reports a change only for Storniert, not for the derived TextDecorations.
        /// Bindings on TextDecorations pick up the change only after StatusChanged announces all
        /// properties.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Storniert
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

        /// <summary>
        /// CalcSumme overwrites this with the sum of Verrechnungswert over the loaded positions.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public decimal Summe
        {
            get
            {
                return _Summe;
            }
            set
            {
                ReportPropertyChanging("Summe");
                _Summe = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Summe");
            }
        }
        private decimal _Summe;
        /// <summary>
        /// Backing fields for CouponsNewLine, the web service counter, the last transfer status and
        /// Flag.
        /// </summary>
        private string _CouponsNewLine;
        private int _UebertragungenWebservice;
        private int? _StatusLetzteUebertragung;
        private int _Flag;

        /// <summary>
        /// Nullable text; Coupons derives its comma-separated form from it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string CouponsNewLine
        {
            get
            {
                return _CouponsNewLine;
            }
            set
            {
                ReportPropertyChanging("CouponsNewLine");
                _CouponsNewLine = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("CouponsNewLine");
            }
        }

        /// <summary>
        /// Third counter checked by NotExported, together with UebertragungenMail and
        /// AusdruckAnzahl.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int UebertragungenWebservice
        {
            get
            {
                return _UebertragungenWebservice;
            }
            set
            {
                ReportPropertyChanging("UebertragungenWebservice");
                _UebertragungenWebservice = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UebertragungenWebservice");
            }
        }

        /// <summary>
        /// Nullable; HCStatus maps it to text using the HC_STATUS constants.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public int? StatusLetzteUebertragung
        {
            get
            {
                return _StatusLetzteUebertragung;
            }
            set
            {
                ReportPropertyChanging("StatusLetzteUebertragung");
                _StatusLetzteUebertragung = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("StatusLetzteUebertragung");
            }
        }
        
        /// <summary>
        /// 1 ist M, 2 ist K.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Flag
        {
            // BelegNummerWithFlag tests bits 1 and 2 of this value; the setter accepts any int.
            get
            {
                return _Flag;
            }
            set
            {
                ReportPropertyChanging("Flag");
                _Flag = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Flag");
            }
        }
        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// Getter and setter both use the same relationship name and role, so assigning Value
        /// changes the link the context tracks.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__Abwickler__45F365D3", "Unternehmen")]
        public Unternehmen Abwickler
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Unternehmen").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Unternehmen").Value = value;
            }
        }

        /// <summary>
        /// Hidden from property grids. A null assignment is ignored, and only a non-null reference
        /// is passed to InitializeRelatedReference.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unternehmen> AbwicklerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Unternehmen");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Beleg__Abwickler__45F365D3", "Unternehmen", value);
                }
            }
        }
        
        /// <summary>
        /// Same pattern as Abwickler, over the relationship to Benutzer.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer")]
        public Benutzer Erfasser
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer").Value = value;
            }
        }

        /// <summary>
        /// As with AbwicklerReference, assigning null does nothing.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Benutzer> ErfasserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Benutzer", value);
                }
            }
        }
        
        /// <summary>
        /// The getter returns the tracked collection for this relationship; the setter ignores null
        /// and otherwise initializes the collection from the given value.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__BelegConf__Beleg__571DF1D5", "BelegConf")]
        public EntityCollection<BelegConf> BelegConf
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<BelegConf>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "BelegConf");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<BelegConf>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "BelegConf", value);
                }
            }
        }
        
        /// <summary>
        /// Same collection pattern as BelegConf, for DokumentZuordnung entries.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__DokumentZ__Beleg__628FA481", "DokumentZuordnung")]
        public EntityCollection<DokumentZuordnung> DokumentZuordnung
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<DokumentZuordnung>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "DokumentZuordnung");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<DokumentZuordnung>("AIT2COUPModel.FK__DokumentZ__Beleg__628FA481", "DokumentZuordnung", value);
                }
            }
        }
        
        /// <summary>
        /// The positions that LoadReferences_EP, GetNettoSumme, GetMengenSumme and CalcSumme
        /// iterate.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Position__BelegN__4E88ABD4", "Position")]
        public EntityCollection<Position> Position
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Position", value);
                }
            }
        }
        
        /// <summary>
        /// Aktionsname reads this after loading AktionReference.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__AktionNr__2200E977", "Aktion")]
        public Aktion Aktion
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Aktion").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Aktion").Value = value;
            }
        }

        /// <summary>
        /// Aktionsname calls EnsureLoad on this reference before reading Aktion.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Aktion> AktionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Aktion>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Aktion");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Aktion>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Aktion", value);
                }
            }
        }
        #endregion
        /// <summary>
        /// Not mapped and raises no notification. The value is stored as object and cast back to
        /// Brush on read, and the typed setter only lets a Brush or null in.
        /// </summary>
        public Brush ForegroundBrush { get { return (Brush)_ForegroundBrush; } set { _ForegroundBrush = value; } }
        private object _ForegroundBrush;
        /// <summary>
        /// Same storage pattern as ForegroundBrush; also unmapped and without a change
        /// notification.
        /// </summary>
        public Brush Background { get { return (Brush)_Background; } set { _Background = value; } }
        private object _Background;
        /// <summary>
        /// Gives strikethrough when Storniert is true and null (no decoration) otherwise; the value
        /// is computed on every read.
        /// </summary>
        public System.Windows.TextDecorationCollection TextDecorations { get { return (Storniert ? System.Windows.TextDecorations.Strikethrough : null); } }
        /// <summary>
        /// Plain auto-property for display; it is not mapped and raises no notification.
        /// </summary>
        public string TypUI { get; set; }

        // definitiv konsistente werte!
        public bool NotExported()
        {
            // True only when all three transfer and print counters are zero. For example,
            // UebertragungenMail 0, UebertragungenWebservice 0 and AusdruckAnzahl 1 gives false.
            return UebertragungenWebservice == 0 && UebertragungenMail == 0 && AusdruckAnzahl == 0;
        }

        /// <summary>
        /// Bit 1 is tested before bit 2, so with BelegNummer 1234: Flag 0 gives "1234", 1 gives
        /// "M1234", 2 gives "K1234", 3 gives "M1234", and 4 (neither bit) gives "1234".
        /// </summary>
        public string BelegNummerWithFlag
        {
            get
            {
                if (this.Flag == 0)
                    return this.BelegNummer.ToString();
                if ((this.Flag & 1) == 1)
                    return "M" + this.BelegNummer.ToString();
                if ((this.Flag & 2) == 2)
                    return "K" + this.BelegNummer.ToString();
                return this.BelegNummer.ToString();
            }
        }
        // Flags für StatusLetzteUebertragung
        public const int HC_STATUS_OK = 1;
        /// <summary>
        /// HCStatus compares StatusLetzteUebertragung against these two values.
        /// </summary>
        public const int HC_STATUS_FEHLER = 2;

        /// <summary>
        /// Null and 0 both give an empty string, 1 gives "OK" and 2 gives "Fehler". Any other
        /// value, for example 5, gives "Unbekannt"; each comparison on the int? is false when it is
        /// null.
        /// </summary>
        public string HCStatus
        {
            get
            {
                if (this.StatusLetzteUebertragung == null)
                    return "";
                if (this.StatusLetzteUebertragung == 0)
                    return "";
                if (this.StatusLetzteUebertragung == HC_STATUS_OK)
                    return "OK";
                if (this.StatusLetzteUebertragung == HC_STATUS_FEHLER)
                    return "Fehler";
                return "Unbekannt";
            }
        }

        /// <summary>
        /// An empty property name tells WPF bindings that all properties changed, which refreshes
        /// derived values such as HCStatus, TextDecorations and BelegNummerWithFlag.
        /// </summary>
        public void StatusChanged() {
            NotifyPropertyChanged("");
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Hides the inherited event but forwards add and remove to base.PropertyChanged. Handlers
        /// attached through the Beleg type therefore receive the same notifications raised by the
        /// setters and by OnPropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged { add { base.PropertyChanged += value; } remove { base.PropertyChanged -= value; } }

        /// <summary>
        /// Raises the base PropertyChanged event, without the ReportPropertyChanging step that the
        /// scalar setters perform.
        /// </summary>
        private void NotifyPropertyChanged(String info) {
            OnPropertyChanged(info);
        }

        #endregion

        /// <summary>
        /// Cache for Coupons, filled on its first read.
        /// </summary>
        public string _coupons;
        /// <summary>
        /// A null CouponsNewLine counts as empty, and each CRLF becomes ", " (for example
        /// "A1\r\nB2" gives "A1, B2"), while a lone "\n" is left as it is. Once _coupons is set,
        /// later reads return it without looking at CouponsNewLine again.
        /// </summary>
        public string Coupons { get { if (_coupons == null) _coupons = (CouponsNewLine??"").Replace("\r\n", ", ");  return _coupons; }  }

        /// <summary>
        /// Calls EnsureLoad on Position first because the loop walks that collection, then calls
        /// EnsureLoad on each position's EinzelPosition.
        /// </summary>
        public void LoadReferences_EP()
        {
            Position.EnsureLoad();
            foreach (var n in Position)
            {
                n.EinzelPosition.EnsureLoad();
            }
        }

        /// <summary>
        /// Runs LoadReferences_EP first so Position is loaded before iterating, then calls
        /// EnsureLoad on each position's PositionDebug.
        /// </summary>
        public void LoadReferences_EP_Debug() { 
            LoadReferences_EP();
            foreach(var p in Position)
                p.PositionDebug.EnsureLoad();
        }

        /// <summary>
        /// Non-empty only when Erledigt is true; otherwise it returns an empty string.
        /// </summary>
        public string ErledigtHakerl
        {
            get { return this.Erledigt ? "ü" : ""; }
        }

        /// <summary>
        /// For each position, takes Verrechnungspreis * 100 / (100 + MwSt), rounds it to 2 decimals
        /// and multiplies by Menge. For example, price 10.99 and MwSt 20 give 9.158... rounded to
        /// 9.16, and Menge 3 gives 27.48.
        /// </summary>
        public decimal GetNettoSumme()
        {
            LoadReferences_EP();
            // With no positions the result is 0 before the loop runs.
            if (this.Position.Count == 0)
                return 0M;
            decimal SummeNetto = 0;
            foreach (var pn in this.Position)
            {
                decimal vw = pn.Verrechnungspreis * 100 / (100 + pn.MwSt);
                // Rounding is applied per unit, before multiplying by Menge. Math.Round on decimal
                // uses banker's rounding, so a midpoint such as 2.345 becomes 2.34.
                vw = Math.Round(vw, 2);
                vw = vw * pn.Menge;
                if (vw != 0)
                {
                    SummeNetto += vw;
                }
            }
            return SummeNetto;
        }

        /// <summary>
        /// Loads positions the same way as GetNettoSumme, then returns the plain sum of Menge, or 0
        /// when there are none.
        /// </summary>
        public decimal GetMengenSumme() { LoadReferences_EP(); if (this.Position.Count == 0) return 0; return this.Position.Sum(n => n.Menge); }

        /// <summary>
        /// Calls no load method, so it sums Verrechnungswert only over positions already in
        /// Position. Writing through Summe reports the new total as a change; callers who need
        /// every stored position can run LoadReferences_EP first.
        /// </summary>
        public void CalcSumme()
        {
            this.Summe = this.Position.Sum(n => n.Verrechnungswert);
        }

        /// <summary>
        /// Calls EnsureLoad on AktionReference, then returns Bezeichnung followed by a space (for
        /// example "Sommer" gives "Sommer "), or an empty string when no Aktion is linked.
        /// </summary>
        public string Aktionsname { get { AktionReference.EnsureLoad();  if (this.Aktion != null) return this.Aktion.Bezeichnung + " "; else  return ""; } }
    }
}
