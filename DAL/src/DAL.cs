/*
 * Gives typed access to the entity sets of one Entity Framework ObjectContext and defines the
 * Aktion entity that lives in one of them. AIT2COUPEntities opens its connection from a named
 * config entry, a connection string or an existing EntityConnection. It creates each ObjectSet on
 * first access and adds new entities by entity set name. It also implements IAIT2COUPEntities:
 * several sets are handed out as IQueryable, the EinzelPosition items of the caller-supplied
 * NewPositions are flattened into one list, and Connection, Refresh and SaveChanges are forwarded
 * to the base context. Aktion stores its mapped columns through change-reporting setters and
 * reaches its Unternehmen, Coupon and Beleg relations through the RelationshipManager. Its
 * unmapped helpers format the date range, pick the effective end date and derive display states,
 * reading the validity check and the export status constants from Coupon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DAL;

namespace DAL
{
    /// <summary>
    /// Die <SPAN class="keyword">Container</SPAN>-Klasse, die die anwendungsspezifische Ausgangsklasse darstellt, die die Verbindung und Manipulation zum zugrunde liegenden Datenbanktyp kapselt.<br/>
    /// Zugänglich unter Verwendung der <SPAN class="property">ConnectionString</SPAN>-Eigenschaft.
    /// </summary>
    public class AIT2COUPEntities : ObjectContext, IAIT2COUPEntities
    {
        #region Konstrukteure
    
        /// <summary>
        /// Initialisiert ein neues nachgestelltes <SPAN class="keyword">AIT2COUPEntities</SPAN>-Objekt unter Verwendung des Verbindungszeichifolges, das von der "AIT2COUPEntities"-Zeichenfolge im Abschnitt &lt;connectionStrings&gt; der Anwendungskonfigurationsdatei abgerufen wird.
        /// </summary>
        public AIT2COUPEntities() : base("name=AIT2COUPEntities", "AIT2COUPEntities")
        {
        }
    
        /// <summary>
        /// Initialisiert ein neues nachgestelltes <SPAN class="keyword">AIT2COUPEntities</SPAN>-Objekt.
        /// </summary>
        public AIT2COUPEntities(string connectionString) : base(connectionString, "AIT2COUPEntities")
        {
        }
    
        /// <summary>
        /// Initialisiert ein neues nachgestelltes <SPAN class="keyword">AIT2COUPEntities</SPAN>-Objekt.
        /// </summary>
        public AIT2COUPEntities(EntityConnection connection) : base(connection, "AIT2COUPEntities")
        {
        }
        #endregion
    
        #region ObjectSet-Eigenschaften
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Benutzer> Benutzer
        {
            // Each entity set property below follows the same lazy pattern: nothing touches the
            // database here, and the ObjectSet is only a query root until it is enumerated.
            get
            {
                // The first read creates the set. Later reads return that same instance for the
                // lifetime of this context, so every caller shares one ObjectSet per context.
                if ((_Benutzer == null))
                {
                    // The string must match the entity set name in the model's container,
                    // "AIT2COUPEntities". If it doesn't, CreateObjectSet fails at the first read
                    // of the property, not at construction.
                    _Benutzer = base.CreateObjectSet<Benutzer>("Benutzer");
                }
                return _Benutzer;
            }
        }
        /// <summary>
        /// Null until Benutzer is first read. It is never reset, because the set is bound to this
        /// context instance.
        /// </summary>
        private ObjectSet<Benutzer> _Benutzer;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<DokumentZuordnung> DokumentZuordnung
        {
            get
            {
                if ((_DokumentZuordnung == null))
                {
                    _DokumentZuordnung = base.CreateObjectSet<DokumentZuordnung>("DokumentZuordnung");
                }
                return _DokumentZuordnung;
            }
        }
        private ObjectSet<DokumentZuordnung> _DokumentZuordnung;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<DatendienstInfo> DatendienstInfo
        {
            get
            {
                if ((_DatendienstInfo == null))
                {
                    _DatendienstInfo = base.CreateObjectSet<DatendienstInfo>("DatendienstInfo");
                }
                return _DatendienstInfo;
            }
        }
        private ObjectSet<DatendienstInfo> _DatendienstInfo;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Dokument> Dokument
        {
            get
            {
                if ((_Dokument == null))
                {
                    _Dokument = base.CreateObjectSet<Dokument>("Dokument");
                }
                return _Dokument;
            }
        }
        private ObjectSet<Dokument> _Dokument;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<DokumentDBInfo> DokumentDBInfo
        {
            get
            {
                if ((_DokumentDBInfo == null))
                {
                    _DokumentDBInfo = base.CreateObjectSet<DokumentDBInfo>("DokumentDBInfo");
                }
                return _DokumentDBInfo;
            }
        }
        private ObjectSet<DokumentDBInfo> _DokumentDBInfo;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<BelegConf> BelegConf
        {
            get
            {
                if ((_BelegConf == null))
                {
                    _BelegConf = base.CreateObjectSet<BelegConf>("BelegConf");
                }
                return _BelegConf;
            }
        }
        private ObjectSet<BelegConf> _BelegConf;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Coupon> Coupon
        {
            get
            {
                if ((_Coupon == null))
                {
                    // Aktion.Coupon and this set reach the same table by different routes: the
                    // navigation collection holds only the coupons related to one Aktion, while
                    // this set queries all of them.
                    _Coupon = base.CreateObjectSet<Coupon>("Coupon");
                }
                return _Coupon;
            }
        }
        private ObjectSet<Coupon> _Coupon;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<CouponInhalt> CouponInhalt
        {
            get
            {
                if ((_CouponInhalt == null))
                {
                    _CouponInhalt = base.CreateObjectSet<CouponInhalt>("CouponInhalt");
                }
                return _CouponInhalt;
            }
        }
        private ObjectSet<CouponInhalt> _CouponInhalt;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Protokoll> Protokoll
        {
            get
            {
                if ((_Protokoll == null))
                {
                    _Protokoll = base.CreateObjectSet<Protokoll>("Protokoll");
                }
                return _Protokoll;
            }
        }
        private ObjectSet<Protokoll> _Protokoll;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<CouponCode> CouponCode
        {
            get
            {
                if ((_CouponCode == null))
                {
                    _CouponCode = base.CreateObjectSet<CouponCode>("CouponCode");
                }
                return _CouponCode;
            }
        }
        private ObjectSet<CouponCode> _CouponCode;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Unternehmen> Unternehmen
        {
            get
            {
                if ((_Unternehmen == null))
                {
                    // The Unternehmen set backs UnternehmenReadOnly below and is also the target
                    // of Aktion.Abwickler.
                    _Unternehmen = base.CreateObjectSet<Unternehmen>("Unternehmen");
                }
                return _Unternehmen;
            }
        }
        private ObjectSet<Unternehmen> _Unternehmen;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<UnternehmenAP> UnternehmenAP
        {
            get
            {
                if ((_UnternehmenAP == null))
                {
                    _UnternehmenAP = base.CreateObjectSet<UnternehmenAP>("UnternehmenAP");
                }
                return _UnternehmenAP;
            }
        }
        private ObjectSet<UnternehmenAP> _UnternehmenAP;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Beleg> Beleg
        {
            get
            {
                if ((_Beleg == null))
                {
                    _Beleg = base.CreateObjectSet<Beleg>("Beleg");
                }
                return _Beleg;
            }
        }
        private ObjectSet<Beleg> _Beleg;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Position> Position
        {
            get
            {
                if ((_Position == null))
                {
                    // The Position set backs PositionReadOnly. Positions held in NewPositions are
                    // not added here by this class.
                    _Position = base.CreateObjectSet<Position>("Position");
                }
                return _Position;
            }
        }
        private ObjectSet<Position> _Position;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<EinzelPosition> EinzelPosition
        {
            get
            {
                if ((_EinzelPosition == null))
                {
                    // The EinzelPosition set backs EinzelPositionReadOnly. That property queries
                    // the store, while EinzelPositionReadOnlyAdd reads only in-memory
                    // NewPositions.
                    _EinzelPosition = base.CreateObjectSet<EinzelPosition>("EinzelPosition");
                }
                return _EinzelPosition;
            }
        }
        private ObjectSet<EinzelPosition> _EinzelPosition;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<PositionDebug> PositionDebug
        {
            get
            {
                if ((_PositionDebug == null))
                {
                    // Created only on demand like the others, so a context that never reads
                    // PositionDebug never builds this set.
                    _PositionDebug = base.CreateObjectSet<PositionDebug>("PositionDebug");
                }
                return _PositionDebug;
            }
        }
        private ObjectSet<PositionDebug> _PositionDebug;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Parameter> Parameter
        {
            get
            {
                if ((_Parameter == null))
                {
                    _Parameter = base.CreateObjectSet<Parameter>("Parameter");
                }
                return _Parameter;
            }
        }
        private ObjectSet<Parameter> _Parameter;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<CouponInitial> CouponInitial
        {
            get
            {
                if ((_CouponInitial == null))
                {
                    _CouponInitial = base.CreateObjectSet<CouponInitial>("CouponInitial");
                }
                return _CouponInitial;
            }
        }
        private ObjectSet<CouponInitial> _CouponInitial;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        public ObjectSet<Aktion> Aktion
        {
            get
            {
                if ((_Aktion == null))
                {
                    // The Aktion set backs AktionenReadOnly. Rows materialized from it are Aktion
                    // objects whose unmapped helper members start at their default values.
                    _Aktion = base.CreateObjectSet<Aktion>("Aktion");
                }
                return _Aktion;
            }
        }
        private ObjectSet<Aktion> _Aktion;
        #endregion
        #region AddTo-Methoden
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Benutzer</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Benutzer.Add(Benutzer).
        /// </summary>
        public void AddToBenutzer(Benutzer benutzer)
        {
            // AddObject puts the entity into the Added state under the named entity set. Nothing
            // is inserted until SaveChanges is called on this context. Passing null, or an entity
            // already attached to another context, makes AddObject throw.
            base.AddObject("Benutzer", benutzer);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">DokumentZuordnung</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.DokumentZuordnung.Add(DokumentZuordnung).
        /// </summary>
        public void AddToDokumentZuordnung(DokumentZuordnung dokumentZuordnung)
        {
            // Same pattern as AddToBenutzer; the first argument must name the entity set that
            // matches the entity's type.
            base.AddObject("DokumentZuordnung", dokumentZuordnung);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">DatendienstInfo</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.DatendienstInfo.Add(DatendienstInfo).
        /// </summary>
        public void AddToDatendienstInfo(DatendienstInfo datendienstInfo)
        {
            base.AddObject("DatendienstInfo", datendienstInfo);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Dokument</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Dokument.Add(Dokument).
        /// </summary>
        public void AddToDokument(Dokument dokument)
        {
            base.AddObject("Dokument", dokument);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">DokumentDBInfo</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.DokumentDBInfo.Add(DokumentDBInfo).
        /// </summary>
        public void AddToDokumentDBInfo(DokumentDBInfo dokumentDBInfo)
        {
            base.AddObject("DokumentDBInfo", dokumentDBInfo);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">BelegConf</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.BelegConf.Add(BelegConf).
        /// </summary>
        public void AddToBelegConf(BelegConf belegConf)
        {
            base.AddObject("BelegConf", belegConf);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Coupon</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Coupon.Add(Coupon).
        /// </summary>
        public void AddToCoupon(Coupon coupon)
        {
            base.AddObject("Coupon", coupon);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">CouponInhalt</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.CouponInhalt.Add(CouponInhalt).
        /// </summary>
        public void AddToCouponInhalt(CouponInhalt couponInhalt)
        {
            base.AddObject("CouponInhalt", couponInhalt);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Protokoll</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Protokoll.Add(Protokoll).
        /// </summary>
        public void AddToProtokoll(Protokoll protokoll)
        {
            base.AddObject("Protokoll", protokoll);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">CouponCode</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.CouponCode.Add(CouponCode).
        /// </summary>
        public void AddToCouponCode(CouponCode couponCode)
        {
            base.AddObject("CouponCode", couponCode);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Unternehmen</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Unternehmen.Add(Unternehmen).
        /// </summary>
        public void AddToUnternehmen(Unternehmen unternehmen)
        {
            base.AddObject("Unternehmen", unternehmen);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">UnternehmenAP</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.UnternehmenAP.Add(UnternehmenAP).
        /// </summary>
        public void AddToUnternehmenAP(UnternehmenAP unternehmenAP)
        {
            base.AddObject("UnternehmenAP", unternehmenAP);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Beleg</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Beleg.Add(Beleg).
        /// </summary>
        public void AddToBeleg(Beleg beleg)
        {
            // Pairs with NewBeleg: a Beleg made there stays detached until it is passed here or
            // otherwise attached.
            base.AddObject("Beleg", beleg);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Position</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Position.Add(Position).
        /// </summary>
        public void AddToPosition(Position position)
        {
            // Adding a Position here does not put it into NewPositions, and putting it into
            // NewPositions does not add it here; callers who need both must do both.
            base.AddObject("Position", position);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">EinzelPosition</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.EinzelPosition.Add(EinzelPosition).
        /// </summary>
        public void AddToEinzelPosition(EinzelPosition einzelPosition)
        {
            base.AddObject("EinzelPosition", einzelPosition);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">PositionDebug</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.PositionDebug.Add(PositionDebug).
        /// </summary>
        public void AddToPositionDebug(PositionDebug positionDebug)
        {
            base.AddObject("PositionDebug", positionDebug);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Parameter</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Parameter.Add(Parameter).
        /// </summary>
        public void AddToParameter(Parameter parameter)
        {
            base.AddObject("Parameter", parameter);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">CouponInitial</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.CouponInitial.Add(CouponInitial).
        /// </summary>
        public void AddToCouponInitial(CouponInitial couponInitial)
        {
            base.AddObject("CouponInitial", couponInitial);
        }
    
        /// <summary>
        /// Eine veraltete Methode der <SPAN class="keyword">Aktion</SPAN>-Entitätssammlung. Verwenden Sie die ContainerName.Aktion.Add(Aktion).
        /// </summary>
        public void AddToAktion(Aktion aktion)
        {
            // An Aktion built by CreateAktion is detached, and this call is what makes SaveChanges
            // insert it.
            base.AddObject("Aktion", aktion);
        }
        #endregion

        #region IAIT2COUPEntities Members
        /// <summary>
        /// Caller-owned marker; nothing in this class reads or writes it, and it is not part of the
        /// model.
        /// </summary>
        public string UniqueId { get; set; }
        /// <summary>
        /// The ReadOnly name rests only on the narrower IQueryable type. The object returned is
        /// still the tracked ObjectSet, and materialized entities are attached to this context as
        /// usual.
        /// </summary>
        public IQueryable<Position> PositionReadOnly
        {
            get { return Position; }
        }
        public IQueryable<EinzelPosition> EinzelPositionReadOnly
        {
            get { return EinzelPosition; }
        }
        /// <summary>
        /// Builds a fresh list on every read, so changes to the returned list have no effect on
        /// NewPositions or on this context.
        /// </summary>
        public List<EinzelPosition> EinzelPositionReadOnlyAdd
        {
            get {
                // A null NewPositions is treated like an empty one and falls through to the empty
                // list below.
                if (NewPositions != null)
                {
                    // Each Position contributes its EinzelPosition items, and Aggregate folds them
                    // into one list with Union, which keeps first-seen order and drops items equal
                    // under the type's default equality. Example: positions A with {e1, e2} and B
                    // with {e2, e3} give {e1, e2, e3}. An empty NewPositions returns just the
                    // empty seed. A Position whose EinzelPosition is null would make Union throw.
                    return NewPositions
                        .Select(e => e.EinzelPosition)
                        .Aggregate(new List<EinzelPosition>(),
                            (coll, root) => coll.Union(root).ToList()
                        ).ToList();
                }
                // Reached only when NewPositions is null.
                return new List<EinzelPosition>();
            }
        }
        /// <summary>
        /// Same narrowing as PositionReadOnly; the Abwickler of an Aktion is drawn from these rows.
        /// </summary>
        public IQueryable<Unternehmen> UnternehmenReadOnly
        {
            get { return Unternehmen; }
        }
        public IQueryable<Aktion> AktionenReadOnly
        {
            get { return Aktion; }
        }
        public IQueryable<Benutzer> BenutzerReadOnly
        {
            get { return Benutzer; }
        }
        public IQueryable<Coupon> CouponReadOnly
        {
            get { return Coupon; }
        }
        /// <summary>
        /// Only constructs the object. It is neither attached nor added, so SaveChanges ignores it
        /// until AddToBeleg or Beleg.AddObject is called.
        /// </summary>
        public Beleg NewBeleg()
        {
            return new Beleg();
        }
        /// <summary>
        /// Set by callers and read only by EinzelPositionReadOnlyAdd. This class does not attach
        /// the positions or clear the list after SaveChanges.
        /// </summary>
        public List<Position> NewPositions { get; set; }

        /// <summary>
        /// Explicit interface implementation that exposes the base ObjectContext.Connection, which
        /// is the EntityConnection this context was built with.
        /// </summary>
        global::System.Data.Common.DbConnection IAIT2COUPEntities.Connection
        {
            get { return Connection; }
        }

        /// <summary>
        /// Forwards to ObjectContext.Refresh: StoreWins overwrites the entity's values with the
        /// database values, while ClientWins keeps local changes and only updates the original
        /// values.
        /// </summary>
        void IAIT2COUPEntities.Refresh(global::System.Data.Objects.RefreshMode refreshMode, object entity)
        {
            Refresh(refreshMode, entity);
        }

        /// <summary>
        /// Forwards to ObjectContext.SaveChanges, which writes all pending Added, Modified and
        /// Deleted entities of this context and returns how many objects were affected.
        /// </summary>
        int IAIT2COUPEntities.SaveChanges()
        {
            return SaveChanges();
        }

        #endregion
    }
    #region Entitäten

    /// <summary>
    /// Keine Metadokumentation verfügbar.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="AIT2COUPModel", Name="Aktion")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Aktion : EntityObject
    {
        #region Factorymethode
    
        /// <summary>
        /// Erstellen Sie ein neues <SPAN class="keyword">Aktion</SPAN> -Objekt.
        /// </summary>
        /// <param name="aktionNr">Anfänglicher Wert der <SPAN class="property">AktionNr</SPAN>-Eigenschaft.</param>
        /// <param name="von">Anfänglicher Wert der <SPAN class="property">Von</SPAN>-Eigenschaft.</param>
        /// <param name="bis">Anfänglicher Wert der <SPAN class="property">Bis</SPAN>-Eigenschaft.</param>
        /// <param name="bisAbrechnung">Anfänglicher Wert der <SPAN class="property">BisAbrechnung</SPAN>-Eigenschaft.</param>
        /// <param name="lastChanged">Anfänglicher Wert der <SPAN class="property">LastChanged</SPAN>-Eigenschaft.</param>
        /// <param name="exportStatus">Anfänglicher Wert der <SPAN class="property">ExportStatus</SPAN>-Eigenschaft.</param>
        /// <param name="exportZaehler">Anfänglicher Wert der <SPAN class="property">ExportZaehler</SPAN>-Eigenschaft.</param>
        /// <param name="produktausloesungApo">Anfänglicher Wert der <SPAN class="property">ProduktausloesungApo</SPAN>-Eigenschaft.</param>
        /// <param name="produktausloesung">Anfänglicher Wert der <SPAN class="property">Produktausloesung</SPAN>-Eigenschaft.</param>
        /// <param name="istAktivApo">Anfänglicher Wert der <SPAN class="property">IstAktivApo</SPAN>-Eigenschaft.</param>
        /// <param name="istDeaktiviertDD">Anfänglicher Wert der <SPAN class="property">IstDeaktiviertDD</SPAN>-Eigenschaft.</param>
        public static Aktion CreateAktion(global::System.Int32 aktionNr, global::System.DateTime von, global::System.DateTime bis, global::System.DateTime bisAbrechnung, global::System.Byte[] lastChanged, global::System.Int32 exportStatus, global::System.Int32 exportZaehler, global::System.Boolean produktausloesungApo, global::System.Boolean produktausloesung, global::System.Boolean istAktivApo, global::System.Boolean istDeaktiviertDD)
        {
            // Sets only the non-nullable mapped properties; Bezeichnung, BisKulanz,
            // DatendienstGuid and Beschreibung stay null. The result is detached until added to a
            // context.
            Aktion aktion = new Aktion();
            aktion.AktionNr = aktionNr;
            aktion.Von = von;
            aktion.Bis = bis;
            aktion.BisAbrechnung = bisAbrechnung;
            aktion.LastChanged = lastChanged;
            aktion.ExportStatus = exportStatus;
            aktion.ExportZaehler = exportZaehler;
            aktion.ProduktausloesungApo = produktausloesungApo;
            aktion.Produktausloesung = produktausloesung;
            aktion.IstAktivApo = istAktivApo;
            aktion.IstDeaktiviertDD = istDeaktiviertDD;
            return aktion;
        }
        #endregion

        #region Einfache Eigenschaften
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AktionNr
        {
            // AktionNr is the entity key, per EntityKeyProperty=true.
            get
            {
                return _AktionNr;
            }
            set
            {
                // Only the key setter compares before reporting. Assigning the same key to a
                // tracked Aktion is then a no-op, while any real change to a key on a tracked
                // entity is rejected by the state manager.
                if (_AktionNr != value)
                {
                    // Changing must be reported before the field changes and Changed after, so the
                    // state manager can record the original value first and then mark the property
                    // modified.
                    ReportPropertyChanging("AktionNr");
                    _AktionNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("AktionNr");
                }
            }
        }
        private global::System.Int32 _AktionNr;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Bezeichnung
        {
            // Mapped as nullable, so an Aktion can have no Bezeichnung; ToString then returns
            // null.
            get
            {
                return _Bezeichnung;
            }
            set
            {
                // Unlike AktionNr, this setter reports a change even when the same value is
                // assigned again.
                ReportPropertyChanging("Bezeichnung");
                // The second argument allows null; with false, SetValidValue would reject a null
                // string.
                _Bezeichnung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Bezeichnung");
            }
        }
        private global::System.String _Bezeichnung;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Von
        {
            // Start of the range. Zeitraum, ZeitraumCmp and DatumGueltig all read it.
            get
            {
                return _Von;
            }
            set
            {
                ReportPropertyChanging("Von");
                _Von = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Von");
            }
        }
        private global::System.DateTime _Von;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Bis
        {
            // Regular end of the range. It is used only when BisKulanz has no value; see
            // BisKulanzOrBis.
            get
            {
                return _Bis;
            }
            set
            {
                ReportPropertyChanging("Bis");
                _Bis = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Bis");
            }
        }
        private global::System.DateTime _Bis;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> BisKulanz
        {
            // When set, it replaces Bis as the effective end in Zeitraum, ZeitraumCmp,
            // BisKulanzOrBis and DatumGueltig.
            get
            {
                return _BisKulanz;
            }
            set
            {
                ReportPropertyChanging("BisKulanz");
                _BisKulanz = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BisKulanz");
            }
        }
        private Nullable<global::System.DateTime> _BisKulanz;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime BisAbrechnung
        {
            // A separate, mapped end date. None of the range helpers in this class use it, and
            // BisAbrechnungAktuell is not derived from it here.
            get
            {
                return _BisAbrechnung;
            }
            set
            {
                ReportPropertyChanging("BisAbrechnung");
                _BisAbrechnung = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BisAbrechnung");
            }
        }
        private global::System.DateTime _BisAbrechnung;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> DatendienstGuid
        {
            // Optional; DatendienstGuidString turns a missing value into an empty string.
            get
            {
                return _DatendienstGuid;
            }
            set
            {
                ReportPropertyChanging("DatendienstGuid");
                _DatendienstGuid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DatendienstGuid");
            }
        }
        private Nullable<global::System.Guid> _DatendienstGuid;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte[] LastChanged
        {
            // The byte array is read through StructuralObject.GetValidValue rather than returned
            // from the field directly.
            get
            {
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                ReportPropertyChanging("LastChanged");
                // This setter passes true for nullable even though the attribute declares the
                // column as not nullable, so null is accepted here.
                _LastChanged = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.Byte[] _LastChanged;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Beschreibung
        {
            get
            {
                return _Beschreibung;
            }
            set
            {
                ReportPropertyChanging("Beschreibung");
                _Beschreibung = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Beschreibung");
            }
        }
        private global::System.String _Beschreibung;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ExportStatus
        {
            // Compared by ShowAsGrau_ApoMode_Abgelaufen against the two expired status values held
            // on Coupon.
            get
            {
                return _ExportStatus;
            }
            set
            {
                ReportPropertyChanging("ExportStatus");
                _ExportStatus = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExportStatus");
            }
        }
        private global::System.Int32 _ExportStatus;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ExportZaehler
        {
            // Set through CreateAktion and the setter; nothing in this class reads it.
            get
            {
                return _ExportZaehler;
            }
            set
            {
                ReportPropertyChanging("ExportZaehler");
                _ExportZaehler = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExportZaehler");
            }
        }
        private global::System.Int32 _ExportZaehler;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ProduktausloesungApo
        {
            // Part of the condition in ShowAsGruen_ApoMode only; the grey checks do not look at
            // it.
            get
            {
                return _ProduktausloesungApo;
            }
            set
            {
                ReportPropertyChanging("ProduktausloesungApo");
                _ProduktausloesungApo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ProduktausloesungApo");
            }
        }
        private global::System.Boolean _ProduktausloesungApo;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Produktausloesung
        {
            // Stored and change-reported like the other flags; no helper in this class reads it.
            get
            {
                return _Produktausloesung;
            }
            set
            {
                ReportPropertyChanging("Produktausloesung");
                _Produktausloesung = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Produktausloesung");
            }
        }
        private global::System.Boolean _Produktausloesung;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IstAktivApo
        {
            // Read by both the green and the grey state; when false, the Aktion counts as
            // deactivated.
            get
            {
                return _IstAktivApo;
            }
            set
            {
                ReportPropertyChanging("IstAktivApo");
                _IstAktivApo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IstAktivApo");
            }
        }
        private global::System.Boolean _IstAktivApo;
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IstDeaktiviertDD
        {
            // When true, ShowAsGrau_ApoMode_Deaktiviert returns true whatever IstAktivApo says.
            get
            {
                return _IstDeaktiviertDD;
            }
            set
            {
                ReportPropertyChanging("IstDeaktiviertDD");
                _IstDeaktiviertDD = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IstDeaktiviertDD");
            }
        }
        private global::System.Boolean _IstDeaktiviertDD;
        #endregion

        #region Nav-Eigenschaften
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Aktion__Abwickle__4376EBDB", "Unternehmen")]
        public Unternehmen Abwickler
        {
            // Unless lazy loading is enabled on the context, Value stays null until the reference
            // is loaded, for example through LoadReferences or an Include in the query.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Unternehmen").Value;
            }
            // Assigning a Unternehmen sets the relationship, and assigning null clears it. Either
            // change is saved with the next SaveChanges.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Unternehmen").Value = value;
            }
        }
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unternehmen> AbwicklerReference
        {
            // Returns the EntityReference itself, which carries IsLoaded and Load for explicit
            // loading; it is hidden from designers by Browsable(false).
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Unternehmen");
            }
            // The setter is there so a deserialized reference can be attached; a null value is
            // ignored rather than clearing anything.
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Aktion__Abwickle__4376EBDB", "Unternehmen", value);
                }
            }
        }
        #endregion

        #region Zuordnungs-Eigenschaften
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Coupon__Aktion__5C4299A5", "Coupon")]
        public EntityCollection<Coupon> Coupon
        {
            // Returns the live related collection. Without lazy loading or an Include it is empty
            // until Load is called on it, and adding or removing items changes the relationships
            // saved by SaveChanges.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Coupon");
            }
            // As with AbwicklerReference, the setter only initializes the collection from a
            // non-null value.
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Coupon>("AIT2COUPModel.FK__Coupon__Aktion__5C4299A5", "Coupon", value);
                }
            }
        }
    
        /// <summary>
        /// Keine Metadokumentation verfügbar.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("AIT2COUPModel", "FK__Beleg__AktionNr__2200E977", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            // Same behavior as the Coupon collection, for the related Beleg rows.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("AIT2COUPModel.FK__Beleg__AktionNr__2200E977", "Beleg", value);
                }
            }
        }

        #endregion
        #region Addendums
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool IsEmpty {get;set;}
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int Order {get;set;}
    
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public void LoadReferences()
        {
            // Covers only the Abwickler reference; the Coupon and Beleg collections are not loaded
            // here.
            this.AbwicklerReference.EnsureLoad();
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public long LLastChanged { get; set; }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public DateTime VonAbrechnungAktuell { get; set; }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public override string ToString()
        {
            // May return null, because Bezeichnung is nullable and nothing substitutes a default.
            return this.Bezeichnung;
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string Zeitraum
        {
            // Lacks EdmScalarProperty and DataMember, so like the other members in this region it
            // is neither mapped to a column nor written by the data-contract serializer.
            get
            {
                // Prefers BisKulanz over Bis as the end date. The dots are literal in a custom
                // format, so a start on day 5 of month 3 prints as 05.03 followed by the
                // four-digit year, then " - " and the end date in the same form.
                return this.BisKulanz.HasValue ?
                    this.Von.ToString("dd.MM.yyyy") + " - " + this.BisKulanz.Value.ToString("dd.MM.yyyy") :
                    this.Von.ToString("dd.MM.yyyy") + " - " + this.Bis.ToString("dd.MM.yyyy");
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string ZeitraumCmp
        {
            get
            {
                // Same choice of end date as Zeitraum. Because yyyyMMdd puts the year first, an
                // ordinal string comparison orders ranges by start date and then by end date.
                return this.BisKulanz.HasValue ?
                    this.Von.ToString("yyyyMMdd") + " - " + this.BisKulanz.Value.ToString("yyyyMMdd") :
                    this.Von.ToString("yyyyMMdd") + " - " + this.Bis.ToString("yyyyMMdd");
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public DateTime BisAbrechnungAktuell { get; set; }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public DateTime BisKulanzOrBis
        {
            // The effective end of the range: BisKulanz when it has a value, otherwise Bis.
            get
            {
                return (this.BisKulanz.HasValue ? this.BisKulanz.Value : this.Bis);
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool DatumGueltig(DateTime dtDatum)
        {
            // The inclusiveness of the range is decided by Coupon.DatumGueltigStatic; this method
            // only supplies Von and the effective end.
            return DAL.Coupon.DatumGueltigStatic(dtDatum, this.Von, this.BisKulanzOrBis);
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string DatendienstGuidString
        {
            get
            {
                // Format "D" gives 32 hex digits in 8-4-4-4-12 groups separated by hyphens, with
                // no braces.
                if (this.DatendienstGuid.HasValue)
                    return this.DatendienstGuid.Value.ToString("D");
                // An empty string, not null, stands for a missing DatendienstGuid.
                return "";
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public static int EXPORTSTATUS_ABGELAUFEN { get { return DAL.Coupon.EXPORTSTATUS_ABGELAUFEN; } set { DAL.Coupon.EXPORTSTATUS_ABGELAUFEN = value; } }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public static int EXPORTSTATUS_ABGELAUFENG { get { return DAL.Coupon.EXPORTSTATUS_ABGELAUFENG; } set { DAL.Coupon.EXPORTSTATUS_ABGELAUFENG = value; } }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool ShowAsGruen_ApoMode()
        {
            // Requires all three conditions. Example: IstAktivApo true, IstDeaktiviertDD false and
            // ProduktausloesungApo false is not green, and is not grey either unless ExportStatus
            // is one of the expired values.
            return (this.IstAktivApo && !this.IstDeaktiviertDD && this.ProduktausloesungApo);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool ShowAsGrau_ApoMode()
        {
            // True if either sub-check holds. Green and grey are not exclusive: an active, not
            // deactivated Aktion with ProduktausloesungApo and an expired ExportStatus is both.
            return (ShowAsGrau_ApoMode_Abgelaufen() || ShowAsGrau_ApoMode_Deaktiviert());
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool ShowAsGrau_ApoMode_Abgelaufen()
        {
            // The two statuses are the ones set on Coupon (Coupon.EXPORTSTATUS_ABGELAUFEN/G), shared
            // by every Aktion in the process.
            return (this.ExportStatus == EXPORTSTATUS_ABGELAUFEN || this.ExportStatus == EXPORTSTATUS_ABGELAUFENG);
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public bool ShowAsGrau_ApoMode_Deaktiviert()
        {
            // True when the Aktion is not active or is flagged deactivated; ExportStatus plays no
            // part here.
            return (!this.IstAktivApo || this.IstDeaktiviertDD);
        }
        #endregion

    }

    #endregion

}
