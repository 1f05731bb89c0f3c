/*
 * Holds one BelegConf record for Entity Framework object services, keyed by BelegConfNr and linked
 * to a single Beleg through the relationship manager. Every mapped setter wraps the field write in
 * ReportPropertyChanging and ReportPropertyChanged so the owning context tracks the edit.
 * ConfStatus stores one of the integer codes declared as constants. ConfStatusSet turns that code
 * into German display text for binding, and its setter writes ConfStatus and then raises the
 * class's own PropertyChanged event. BelegText and BelegTextSort carry unmapped values that exist
 * only in memory.
 */
namespace DAL
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// The EdmEntityType attribute ties the class to the BelegConf entity in the AIT2COUPModel
    /// conceptual model. DataContract with IsReference=true makes the data contract serializer keep
    /// object identity, so an object reached twice in a graph is written once and referenced after
    /// that.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="BelegConf")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class BelegConf : EntityObject, System.ComponentModel.INotifyPropertyChanged
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new BelegConf object.
        /// </summary>
        /// <param name="belegConfNr">Initial value of the BelegConfNr property.</param>
        /// <param name="buchungsDatum">Initial value of the BuchungsDatum property.</param>
        /// <param name="confStatus">Initial value of the ConfStatus property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static BelegConf CreateBelegConf(global::System.Int32 belegConfNr, global::System.DateTime buchungsDatum, global::System.Int32 confStatus, global::System.Byte[] lastChanged)
        {
            // Only the four columns declared non-nullable are set here, and every other property
            // keeps its default (null for strings and nullable types) until assigned. Each
            // assignment runs through the property setter, so change reports fire even on this
            // fresh object.
            BelegConf belegConf = new BelegConf();
            belegConf.BelegConfNr = belegConfNr;
            belegConf.BuchungsDatum = buchungsDatum;
            belegConf.ConfStatus = confStatus;
            belegConf.LastChanged = lastChanged;
            return belegConf;
        }

        #endregion

        /// <summary>
        /// These are the values stored in ConfStatus, numbered 1 to 9 without gaps. ConfStatusSet
        /// is the only member here that interprets them.
        /// </summary>
        public const int ONLYADDED = 1;
        public const int ERROR_UPLOAD = 2;
        public const int UPLOAD_OK = 3;
        public const int UPLOAD_DIFFERENT = 4;
        public const int UPLOADING = 5;
        public const int UPLOAD_CANCELED = 6;
        public const int MANUAL = 7;
        public const int KEINE_HC_DATEN = 8;
        public const int NACHTR_KORRIGIERT = 9;

        /// <summary>
        /// ConfStatusSet does not read these labels and returns its own wording, so changing a text
        /// here does not change what that property shows.
        /// </summary>
        public const String TEXT_ONLYADDED = "Sendebereit";
        public const String TEXT_ERROR_UPLOAD = "Fehler b. Sendung";
        public const String TEXT_UPLOADING = "Hochladen...";
        public const String TEXT_UPLOAD_OK = "Bestätigung OK";
        public const String TEXT_UPLOAD_DIFFERENT = "Bestätigung abweichend";
        public const String TEXT_MANUAL = "Manuell gemeldet";
        public const String TEXT_NACHTR_KORRIGIERT= "nachtr. korrigiert";
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 BelegConfNr
        {
            get
            {
                return _BelegConfNr;
            }
            set
            {
                // Only the key setter has this guard: assigning the same key again raises no
                // change reports at all.
                if (_BelegConfNr != value)
                {
                    this.ReportPropertyChanging("BelegConfNr");
                    this._BelegConfNr = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("BelegConfNr");
                }
            }
        }
        private global::System.Int32 _BelegConfNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime BuchungsDatum
        {
            get
            {
                return _BuchungsDatum;
            }
            set
            {
                // Unlike the key, this setter and the other scalar setters report a change even
                // when the new value equals the old one.
                this.ReportPropertyChanging("BuchungsDatum");
                this._BuchungsDatum = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("BuchungsDatum");
            }
        }
        private global::System.DateTime _BuchungsDatum;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> ConfDatum
        {
            get
            {
                return _ConfDatum;
            }
            set
            {
                this.ReportPropertyChanging("ConfDatum");
                this._ConfDatum = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ConfDatum");
            }
        }
        private Nullable<global::System.DateTime> _ConfDatum;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ConfStatus
        {
            get
            {
                return _ConfStatus;
            }
            set
            {
                this.ReportPropertyChanging("ConfStatus");
                this._ConfStatus = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ConfStatus");
            }
        }
        private global::System.Int32 _ConfStatus;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                this.ReportPropertyChanging("CustomerId");
                // The true argument lets SetValidValue accept null, matching the nullable column.
                // DeliveryNumber and WarehouseJobNumber follow the same rule.
                this._CustomerId = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("CustomerId");
            }
        }
        private global::System.String _CustomerId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String DeliveryNumber
        {
            get
            {
                return _DeliveryNumber;
            }
            set
            {
                this.ReportPropertyChanging("DeliveryNumber");
                this._DeliveryNumber = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("DeliveryNumber");
            }
        }
        private global::System.String _DeliveryNumber;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> AllPositionsOk
        {
            get
            {
                return _AllPositionsOk;
            }
            set
            {
                this.ReportPropertyChanging("AllPositionsOk");
                this._AllPositionsOk = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("AllPositionsOk");
            }
        }
        private Nullable<global::System.Boolean> _AllPositionsOk;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String WarehouseJobNumber
        {
            get
            {
                return _WarehouseJobNumber;
            }
            set
            {
                this.ReportPropertyChanging("WarehouseJobNumber");
                this._WarehouseJobNumber = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("WarehouseJobNumber");
            }
        }
        private global::System.String _WarehouseJobNumber;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int64> UploadSystemId
        {
            get
            {
                return _UploadSystemId;
            }
            set
            {
                this.ReportPropertyChanging("UploadSystemId");
                this._UploadSystemId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("UploadSystemId");
            }
        }
        private Nullable<global::System.Int64> _UploadSystemId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> UploadTries
        {
            get
            {
                return _UploadTries;
            }
            set
            {
                // UploadTries, FirstTry and LastTry are independent nullable columns. Nothing in
                // this class updates them together, so callers keep them consistent themselves.
                this.ReportPropertyChanging("UploadTries");
                this._UploadTries = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("UploadTries");
            }
        }
        private Nullable<global::System.Int32> _UploadTries;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> FirstTry
        {
            get
            {
                return _FirstTry;
            }
            set
            {
                this.ReportPropertyChanging("FirstTry");
                this._FirstTry = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FirstTry");
            }
        }
        private Nullable<global::System.DateTime> _FirstTry;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastTry
        {
            get
            {
                return _LastTry;
            }
            set
            {
                this.ReportPropertyChanging("LastTry");
                this._LastTry = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastTry");
            }
        }
        private Nullable<global::System.DateTime> _LastTry;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte[] LastChanged
        {
            get
            {
                // Reads go through GetValidValue and writes through SetValidValue, as for the
                // other columns. CreateBelegConf demands a value for this non-nullable column.
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                this.ReportPropertyChanging("LastChanged");
                this._LastChanged = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.Byte[] _LastChanged;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__BelegConf__Beleg__571DF1D5", "Beleg")]
        public Beleg Beleg
        {
            get
            {
                // Resolves the single related Beleg through the named relationship and its Beleg
                // role. Value is null when no Beleg is loaded or attached, and assigning it
                // changes the relationship rather than any scalar column of this class.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "Beleg").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "Beleg").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Beleg> BelegReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "Beleg");
            }
            set
            {
                // A null assignment is ignored, so the existing reference object stays in place. A
                // non-null one is installed through InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("AIT2COUPModel.FK__BelegConf__Beleg__571DF1D5", "Beleg", value);
                }
            }
        }
        #endregion

        /// <summary>
        /// BelegText and BelegTextSort have neither an EdmScalarProperty nor a DataMember
        /// attribute. The context never loads or saves them, and under the DataContract they are
        /// left out of serialization, so they must be filled again after each load.
        /// </summary>
        public String BelegText
        {
            get;
            set;
        }

        public String BelegTextSort
        {
            get;
            set;
        }

        public Object ConfStatusSet
        {
            get
            {
                // Maps the stored code to display text. For example, ConfStatus 3 gives
                // "Gemeldet". KEINE_HC_DATEN (8) has no case of its own, so 8 and any value
                // outside 1 to 9 fall to the default "Unbekannt!".
                switch (ConfStatus)
                {
                    case ONLYADDED:
                        return "Meldung ausstehend";
                    case ERROR_UPLOAD:
                        return "Fehler bei Meldung";
                    case UPLOAD_OK:
                        return "Gemeldet";
                    case UPLOAD_DIFFERENT:
                        return "Gemeldet, aber abweichend";
                    case UPLOADING:
                        return "Wird gemeldet...";
                    case UPLOAD_CANCELED:
                        return "Abgebrochen";
                    case MANUAL:
                        return "Manuell";
                    case NACHTR_KORRIGIERT:
                        return "Nachträglich korrigiert";
                    default:
                        return "Unbekannt!";
                }
            }
            set
            {
                // The value must be a boxed int: unboxing a long, a string or null throws here
                // before ConfStatus changes. The ConfStatus setter reports through the base change
                // tracking, and ConfStatusChanged then tells this class's own subscribers.
                ConfStatus = (int)value;
                ConfStatusChanged();
            }
        }
        /// <summary>
        /// Public so that code which sets ConfStatus directly can refresh a binding on
        /// ConfStatusSet, which has no backing field to report changes on its own.
        /// </summary>
        public void ConfStatusChanged()
        {
            RaisePropertyChanged("ConfStatusSet");
        }

        /// <summary>
        /// Raises AllPositionsOk on this class's own event. The AllPositionsOk setter reports only
        /// through the base change tracking, so callers invoke this after changing it when bound
        /// views must refresh.
        /// </summary>
        public void AllPositionsOkChanged()
        {
            RaisePropertyChanged("AllPositionsOk");
        }

        /// <summary>
        /// The class lists INotifyPropertyChanged itself, so listeners attached through that
        /// interface get this event rather than the one EntityObject raises from
        /// ReportPropertyChanged. Only RaisePropertyChanged fires it.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            System.ComponentModel.PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        } 
    }
}
