/*
 * Holds one Benutzer record for Entity Framework object services, keyed by BenutzerNr. Each mapped
 * setter wraps the field write in ReportPropertyChanging and ReportPropertyChanged so the owning
 * context sees the edit. SetValidValue enforces the model's null rules: BenutzerName and Passwort
 * refuse null, while the other strings allow it. Beleg, Position and Protokoll expose related rows
 * as collections managed by the relationship manager, not as stored fields. CreateBenutzer fills
 * the required columns, and IsHardcodedSuperUser derives a flag from the name alone.
 */
namespace DAL
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// This class declares no PropertyChanged event of its own, so listeners receive only the
    /// notifications EntityObject raises from ReportPropertyChanging and ReportPropertyChanged.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="Benutzer")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Benutzer : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Benutzer object.
        /// </summary>
        /// <param name="benutzerNr">Initial value of the BenutzerNr property.</param>
        /// <param name="benutzerName">Initial value of the BenutzerName property.</param>
        /// <param name="passwort">Initial value of the Passwort property.</param>
        /// <param name="istSuperUser">Initial value of the IstSuperUser property.</param>
        /// <param name="istDeaktiviert">Initial value of the istDeaktiviert property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static Benutzer CreateBenutzer(global::System.Int32 benutzerNr, global::System.String benutzerName, global::System.String passwort, global::System.Boolean istSuperUser, global::System.Boolean istDeaktiviert, global::System.Byte[] lastChanged)
        {
            // Sets the six columns declared non-nullable. BenutzerName and Passwort reject null in
            // their setters, so passing null for either throws here rather than when changes are
            // saved.
            Benutzer benutzer = new Benutzer();
            benutzer.BenutzerNr = benutzerNr;
            benutzer.BenutzerName = benutzerName;
            benutzer.Passwort = passwort;
            benutzer.IstSuperUser = istSuperUser;
            benutzer.istDeaktiviert = istDeaktiviert;
            benutzer.LastChanged = lastChanged;
            return benutzer;
        }
        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 BenutzerNr
        {
            get
            {
                return _BenutzerNr;
            }
            set
            {
                // The key setter alone skips its change reports when the same number is assigned
                // again.
                if (_BenutzerNr != value)
                {
                    this.ReportPropertyChanging("BenutzerNr");
                    this._BenutzerNr = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("BenutzerNr");
                }
            }
        }
        private global::System.Int32 _BenutzerNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String BenutzerName
        {
            get
            {
                return _BenutzerName;
            }
            set
            {
                this.ReportPropertyChanging("BenutzerName");
                // The false argument makes SetValidValue reject null, so a name must always be
                // supplied, and IsHardcodedSuperUser relies on that.
                this._BenutzerName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("BenutzerName");
            }
        }
        private global::System.String _BenutzerName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Nachname
        {
            get
            {
                return _Nachname;
            }
            set
            {
                this.ReportPropertyChanging("Nachname");
                // The true argument allows null here, as it does for Vorname, Titel, Salt and
                // LastLoginWithVersion.
                this._Nachname = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Nachname");
            }
        }
        private global::System.String _Nachname;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Vorname
        {
            get
            {
                return _Vorname;
            }
            set
            {
                this.ReportPropertyChanging("Vorname");
                this._Vorname = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Vorname");
            }
        }
        private global::System.String _Vorname;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Passwort
        {
            get
            {
                return _Passwort;
            }
            set
            {
                this.ReportPropertyChanging("Passwort");
                // Also rejects null. The value is stored and returned exactly as given: this class
                // does no hashing or comparison, and it never reads the separate Salt column.
                this._Passwort = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Passwort");
            }
        }
        private global::System.String _Passwort;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IstSuperUser
        {
            get
            {
                return _IstSuperUser;
            }
            set
            {
                this.ReportPropertyChanging("IstSuperUser");
                // A stored flag that IsHardcodedSuperUser at the end of the class does not
                // consult, so the two can disagree.
                this._IstSuperUser = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IstSuperUser");
            }
        }
        private global::System.Boolean _IstSuperUser;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean istDeaktiviert
        {
            get
            {
                return _istDeaktiviert;
            }
            set
            {
                this.ReportPropertyChanging("istDeaktiviert");
                // The string passed to ReportPropertyChanging and ReportPropertyChanged must match
                // the model property name exactly, including the lower-case first letter, or
                // change tracking cannot find the member.
                this._istDeaktiviert = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("istDeaktiviert");
            }
        }
        private global::System.Boolean _istDeaktiviert;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> AngelegtAm
        {
            get
            {
                return _AngelegtAm;
            }
            set
            {
                this.ReportPropertyChanging("AngelegtAm");
                // CreateBenutzer does not set this, so a new object has no value until a caller
                // assigns one.
                this._AngelegtAm = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("AngelegtAm");
            }
        }
        private Nullable<global::System.DateTime> _AngelegtAm;
    
        /// <summary>
        /// No Metadata Documentation available.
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
                this.ReportPropertyChanging("LastChanged");
                this._LastChanged = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.Byte[] _LastChanged;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Titel
        {
            get
            {
                return _Titel;
            }
            set
            {
                this.ReportPropertyChanging("Titel");
                this._Titel = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Titel");
            }
        }
        private global::System.String _Titel;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Salt
        {
            get
            {
                return _Salt;
            }
            set
            {
                this.ReportPropertyChanging("Salt");
                this._Salt = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Salt");
            }
        }
        private global::System.String _Salt;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String LastLoginWithVersion
        {
            get
            {
                return _LastLoginWithVersion;
            }
            set
            {
                this.ReportPropertyChanging("LastLoginWithVersion");
                // A free-form nullable string that nothing in this class parses or compares.
                this._LastLoginWithVersion = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LastLoginWithVersion");
            }
        }
        private global::System.String _LastLoginWithVersion;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__Sig_Erfas__48CFD27E", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            get
            {
                // Returns the live collection of Beleg rows related through this relationship. It
                // stays empty until related rows are loaded or added, and adding to it links them
                // to this Benutzer through the context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Beleg");
            }
            set
            {
                // A null assignment is ignored. A non-null collection is installed through
                // InitializeRelatedCollection, the same pattern Position and Protokoll use below.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__Sig_Erfas__48CFD27E", "Beleg", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Position__Sig_Er__5165187F", "Position")]
        public EntityCollection<Position> Position
        {
            get
            {
                // Same pattern for Position rows linked through their own named relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Protokoll__Benut__308E3499", "Protokoll")]
        public EntityCollection<Protokoll> Protokoll
        {
            get
            {
                // Same pattern for Protokoll rows. The setter likewise ignores null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Protokoll>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Protokoll");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Protokoll>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Protokoll", value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Computed on each read, never stored or mapped, and independent of IstSuperUser.
        /// </summary>
        public Boolean IsHardcodedSuperUser
        {
            get
            {
                // Compares the lower-cased name with "superuser", so "SuperUser" and "SUPERUSER"
                // both match. If BenutzerName was never set, the name is null and ToLower throws a
                // NullReferenceException.
                return BenutzerName.ToLower().Equals("superuser");
            }
        }
    }
}
