/*
 * Holds one row of configuration data as an Entity Framework EntityObject: address, licence and
 * web service settings, backup and mail settings, a document number start and several boolean
 * switches. Each mapped property keeps its value in a private field and wraps every write in
 * ReportPropertyChanging and ReportPropertyChanged. That lets the object context's change tracker
 * record original and modified values before an update is saved. CreateParameter builds an
 * instance with all non-nullable properties filled in, while nullable ones stay null until
 * assigned. GetBetriebsNummer derives a short code from WebserviceIDF, and CleanFileName is a
 * static string helper that uses no instance state.
 */
namespace DAL
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The EDM attribute binds this class to the Parameter entity type of the AIT2COUPModel
    /// conceptual model, so property names here must match that model. DataContract with
    /// IsReference set makes the DataContractSerializer keep object identity, writing a shared
    /// instance once and referring to it afterwards. Serializable covers binary serialization of
    /// the private fields.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="Parameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Parameter : EntityObject
    {
        /// <summary>
        /// Sets exactly the properties marked IsNullable=false, each through its own setter in
        /// initializer order. Passing null for name, strasse, ort or aVSTNS therefore makes that
        /// setter throw, and no instance is returned. Adding or attaching the result to a context
        /// is left to the caller.
        /// </summary>
        public static Parameter CreateParameter(int parameterNr, string name, string strasse, string ort, int disableAutoRotate, int aVSMandantId, string aVSTNS, int wawiTyp, bool sicherungsstreckeAktiv, bool couponingAktiv, bool produktausloesungAktiv, bool zentraleInstanz, int mailtyp, byte[] lastChanged, int startBelegNr, bool automatik)
        {
            var parameter = new Parameter
                {
                    ParameterNr = parameterNr,
                    Name = name,
                    Strasse = strasse,
                    Ort = ort,
                    DisableAutoRotate = disableAutoRotate,
                    AVSMandantId = aVSMandantId,
                    AVSTNS = aVSTNS,
                    WawiTyp = wawiTyp,
                    SicherungsstreckeAktiv = sicherungsstreckeAktiv,
                    CouponingAktiv = couponingAktiv,
                    ProduktausloesungAktiv = produktausloesungAktiv,
                    ZentraleInstanz = zentraleInstanz,
                    Mailtyp = mailtyp,
                    LastChanged = lastChanged,
                    StartBelegNr = startBelegNr,
                    Automatik = automatik
                };
            return parameter;
        }
        private int _ParameterNr;
        /// <summary>
        /// Marked as the entity key, so this value identifies the row and is what the context uses
        /// to match the object to its database record.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int ParameterNr
        {
            get { return this._ParameterNr; }
            set
            {
                // Unlike the other setters, notifications are raised only when the value actually
                // differs, so reassigning the current key reports nothing.
                if (this._ParameterNr != value)
                {
                    // Changing has to be reported before the field is written so the tracker can
                    // capture the original value; Changed afterwards records the new one.
                    this.ReportPropertyChanging("ParameterNr");
                    this._ParameterNr = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("ParameterNr");
                }
            }
        }
        private string _Name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get { return this._Name; }
            set
            {
                // There is no equality check here, so every assignment raises both notifications,
                // even one with an equal string.
                this.ReportPropertyChanging("Name");
                // Passing false makes SetValidValue throw a ConstraintException on null, enforcing
                // the non-nullable column in memory; in that case Changing has already been
                // reported but Changed is not.
                this._Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Strasse;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Strasse
        {
            get { return this._Strasse; }
            set
            {
                this.ReportPropertyChanging("Strasse");
                this._Strasse = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Strasse");
            }
        }
        private string _Ort;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Ort
        {
            get { return this._Ort; }
            set
            {
                this.ReportPropertyChanging("Ort");
                this._Ort = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Ort");
            }
        }
        /// <summary>
        /// Read-only and always true. It has no backing field and no EDM or DataMember attribute,
        /// so it maps to no column and is left out of data-contract serialization.
        /// </summary>
        public bool Signatur
        {
            get
            {
                return true;
            }
        }
        private string _Lizenz;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Lizenz
        {
            get { return this._Lizenz; }
            set
            {
                this.ReportPropertyChanging("Lizenz");
                // Passing true lets null through, matching IsNullable=true; every nullable string
                // property below follows the same pattern.
                this._Lizenz = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Lizenz");
            }
        }
        /// <summary>
        /// The Webservice settings are all optional strings stored exactly as assigned, with no
        /// format check in this class.
        /// </summary>
        private string _WebserviceURL;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceURL
        {
            get { return this._WebserviceURL; }
            set
            {
                this.ReportPropertyChanging("WebserviceURL");
                this._WebserviceURL = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("WebserviceURL");
            }
        }
        private string _WebserviceUser;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceUser
        {
            get { return this._WebserviceUser; }
            set
            {
                this.ReportPropertyChanging("WebserviceUser");
                this._WebserviceUser = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("WebserviceUser");
            }
        }
        private string _WebservicePassword;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebservicePassword
        {
            get { return this._WebservicePassword; }
            set
            {
                this.ReportPropertyChanging("WebservicePassword");
                this._WebservicePassword = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("WebservicePassword");
            }
        }
        /// <summary>
        /// GetBetriebsNummer reads this value on every call, so any change to its format changes
        /// that method's result.
        /// </summary>
        private string _WebserviceIDF;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceIDF
        {
            get { return this._WebserviceIDF; }
            set
            {
                this.ReportPropertyChanging("WebserviceIDF");
                this._WebserviceIDF = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("WebserviceIDF");
            }
        }

        /// <summary>
        /// Returns an empty string when WebserviceIDF is null, empty or whitespace. Otherwise it
        /// strips one leading "T_" and keeps at most the first four characters. For example,
        /// "T_12345678" becomes "12345678" and then "1234", "T_12" becomes "12", and "AB" stays
        /// "AB". Nothing is cached.
        /// </summary>
        public string GetBetriebsNummer()
        {
            if (String.IsNullOrWhiteSpace(WebserviceIDF))
            {
                return "";
            }
            string sIDF = WebserviceIDF;
            // Only one prefix is removed: "T_T_1234" becomes "T_1234" and then "T_12". A value of
            // exactly "T_" becomes an empty string.
            if (sIDF.StartsWith("T_")) sIDF = sIDF.Substring(2);
            // Shorter remainders pass through unchanged, so callers can receive fewer than four
            // characters, or none at all.
            if (sIDF.Length >= 4)
                return sIDF.Substring(0, 4);

            return sIDF;
        }

        /// <summary>
        /// StammURL and PVStammURL are optional strings with no format check.
        /// </summary>
        private string _StammURL;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string StammURL
        {
            get { return this._StammURL; }
            set
            {
                this.ReportPropertyChanging("StammURL");
                this._StammURL = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("StammURL");
            }
        }
        private string _PVStammURL;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string PVStammURL
        {
            get { return this._PVStammURL; }
            set
            {
                this.ReportPropertyChanging("PVStammURL");
                this._PVStammURL = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("PVStammURL");
            }
        }
        /// <summary>
        /// Required integer; the setter accepts any value without a range check.
        /// </summary>
        private int _DisableAutoRotate;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int DisableAutoRotate
        {
            get { return this._DisableAutoRotate; }
            set
            {
                this.ReportPropertyChanging("DisableAutoRotate");
                this._DisableAutoRotate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DisableAutoRotate");
            }
        }
        /// <summary>
        /// Required integer; zero and negative values pass, because SetValidValue for int applies
        /// no check.
        /// </summary>
        private int _AVSMandantId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int AVSMandantId
        {
            get { return this._AVSMandantId; }
            set
            {
                this.ReportPropertyChanging("AVSMandantId");
                this._AVSMandantId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("AVSMandantId");
            }
        }
        /// <summary>
        /// Required string like Name: assigning null throws, and CreateParameter demands a value
        /// for it.
        /// </summary>
        private string _AVSTNS;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string AVSTNS
        {
            get { return this._AVSTNS; }
            set
            {
                this.ReportPropertyChanging("AVSTNS");
                this._AVSTNS = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("AVSTNS");
            }
        }
        private int _WawiTyp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int WawiTyp
        {
            get { return this._WawiTyp; }
            set
            {
                this.ReportPropertyChanging("WawiTyp");
                this._WawiTyp = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("WawiTyp");
            }
        }
        /// <summary>
        /// The optional Sicherungsstrecke path, user and password below are not checked against
        /// this switch anywhere in this class, so they can be null while it is true.
        /// </summary>
        private bool _SicherungsstreckeAktiv;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool SicherungsstreckeAktiv
        {
            get { return this._SicherungsstreckeAktiv; }
            set
            {
                this.ReportPropertyChanging("SicherungsstreckeAktiv");
                this._SicherungsstreckeAktiv = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SicherungsstreckeAktiv");
            }
        }
        private string _SicherungsstreckePfad;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckePfad
        {
            get { return this._SicherungsstreckePfad; }
            set
            {
                this.ReportPropertyChanging("SicherungsstreckePfad");
                this._SicherungsstreckePfad = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SicherungsstreckePfad");
            }
        }
        private string _SicherungsstreckeBenutzer;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckeBenutzer
        {
            get { return this._SicherungsstreckeBenutzer; }
            set
            {
                this.ReportPropertyChanging("SicherungsstreckeBenutzer");
                this._SicherungsstreckeBenutzer = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SicherungsstreckeBenutzer");
            }
        }
        private string _SicherungsstreckeKennwort;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckeKennwort
        {
            get { return this._SicherungsstreckeKennwort; }
            set
            {
                this.ReportPropertyChanging("SicherungsstreckeKennwort");
                this._SicherungsstreckeKennwort = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SicherungsstreckeKennwort");
            }
        }
        private string _BackupPath;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string BackupPath
        {
            get { return this._BackupPath; }
            set
            {
                this.ReportPropertyChanging("BackupPath");
                this._BackupPath = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("BackupPath");
            }
        }
        /// <summary>
        /// Null means no time is stored; the setter adds no range or DateTimeKind handling of its
        /// own.
        /// </summary>
        private Nullable<global::System.DateTime> _BackupTime;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> BackupTime
        {
            get { return this._BackupTime; }
            set
            {
                this.ReportPropertyChanging("BackupTime");
                this._BackupTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("BackupTime");
            }
        }
        /// <summary>
        /// Optional count; any integer, including zero or negative values, is stored as given.
        /// </summary>
        private Nullable<int> _BackupGenerations;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> BackupGenerations
        {
            get { return this._BackupGenerations; }
            set
            {
                this.ReportPropertyChanging("BackupGenerations");
                this._BackupGenerations = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("BackupGenerations");
            }
        }
        private bool _CouponingAktiv;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool CouponingAktiv
        {
            get { return this._CouponingAktiv; }
            set
            {
                this.ReportPropertyChanging("CouponingAktiv");
                this._CouponingAktiv = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CouponingAktiv");
            }
        }
        private bool _ProduktausloesungAktiv;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool ProduktausloesungAktiv
        {
            get { return this._ProduktausloesungAktiv; }
            set
            {
                this.ReportPropertyChanging("ProduktausloesungAktiv");
                this._ProduktausloesungAktiv = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ProduktausloesungAktiv");
            }
        }
        private bool _ZentraleInstanz;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool ZentraleInstanz
        {
            get { return this._ZentraleInstanz; }
            set
            {
                this.ReportPropertyChanging("ZentraleInstanz");
                this._ZentraleInstanz = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ZentraleInstanz");
            }
        }
        /// <summary>
        /// MailAdresse through MailURL are optional strings stored as assigned, and Mailtyp below
        /// is the only required mail setting.
        /// </summary>
        private string _MailAdresse;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MailAdresse
        {
            get { return this._MailAdresse; }
            set
            {
                this.ReportPropertyChanging("MailAdresse");
                this._MailAdresse = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MailAdresse");
            }
        }
        private string _MailUser;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MailUser
        {
            get { return this._MailUser; }
            set
            {
                this.ReportPropertyChanging("MailUser");
                this._MailUser = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MailUser");
            }
        }
        private string _MailKennwort;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MailKennwort
        {
            get { return this._MailKennwort; }
            set
            {
                this.ReportPropertyChanging("MailKennwort");
                this._MailKennwort = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MailKennwort");
            }
        }
        private string _MailURL;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MailURL
        {
            get { return this._MailURL; }
            set
            {
                this.ReportPropertyChanging("MailURL");
                this._MailURL = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MailURL");
            }
        }
        /// <summary>
        /// Required integer that CreateParameter takes as a parameter.
        /// </summary>
        private int _Mailtyp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Mailtyp
        {
            get { return this._Mailtyp; }
            set
            {
                this.ReportPropertyChanging("Mailtyp");
                this._Mailtyp = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Mailtyp");
            }
        }
        private byte[] _LastChanged;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] LastChanged
        {
            get
            {
                // Unlike the other getters, this one goes through GetValidValue, which returns a
                // copy of the array. Changing the returned bytes leaves the entity untouched, so a
                // new array has to be assigned to alter it.
                return StructuralObject.GetValidValue(this._LastChanged);
            }
            set
            {
                this.ReportPropertyChanging("LastChanged");
                this._LastChanged = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private string _PDFDirectory;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string PDFDirectory
        {
            get { return this._PDFDirectory; }
            set
            {
                this.ReportPropertyChanging("PDFDirectory");
                this._PDFDirectory = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("PDFDirectory");
            }
        }
        /// <summary>
        /// Required integer that CreateParameter takes as a parameter; the setter does no range
        /// check.
        /// </summary>
        private int _StartBelegNr;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int StartBelegNr
        {
            get { return this._StartBelegNr; }
            set
            {
                this.ReportPropertyChanging("StartBelegNr");
                this._StartBelegNr = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("StartBelegNr");
            }
        }
        /// <summary>
        /// The last required property; CreateParameter sets it last.
        /// </summary>
        private bool _Automatik;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Automatik
        {
            get { return this._Automatik; }
            set
            {
                this.ReportPropertyChanging("Automatik");
                this._Automatik = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Automatik");
            }
        }

        /// <summary>
        /// Removes each character that System.IO.Path reports as invalid in file names, doing one
        /// Replace per invalid character over the whole string, and inserts nothing in its place.
        /// On Windows, "a/b:c?.txt" becomes "abc.txt". The invalid set depends on the platform, the
        /// result may be empty, and a null input throws a NullReferenceException at the first
        /// Replace.
        /// </summary>
        public static string CleanFileName(string strIn)
        {
            // Replace invalid characters with empty strings.
            string clean = System.IO.Path.GetInvalidFileNameChars()
                .Aggregate(strIn,
                    (current, c) => current.Replace(c.ToString(), string.Empty));
            // The result can equal the input when no invalid character occurs, so callers cannot
            // tell from it alone whether anything was removed.
            return clean;
        }
    }
}
