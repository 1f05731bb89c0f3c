using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Collections.Generic;
namespace DAL
{
[Serializable(), DataContract(IsReference = true), EdmEntityType(NamespaceName="AIT2COUPModel", Name="Position")]
public class Position: EntityObject, INotifyPropertyChanged
{
	/// <summary>Werte von PositionTyp (wie JournalBO.GetPositionen sie anzeigt).</summary>
	public const int PositionsTyp_CouponEintrag = 2;
	public const int PositionsTyp_CouponBeigabe = 5;
	public const int PositionsTyp_CouponBonus = 10;

	/// <summary>Werte von PositionDebug.Flag, wie BelegBO sie schreibt (DRUCK_FARBE_SCHWARZ 0, GRAU 1, ROT 2, GRAU_INHALT 3 = Bon-Inhalt).</summary>
	public const int FARBE_WEISS = 0;
	public const int FARBE_POSITION = 1;
	public const int FARBE_ROT = 2;
	public const int FARBE_MELDUNGTEXT = 3;
	public const int FARBE_FINALERPOSDELETED = 4;

	#region Factory Method
	
    /// <summary>
    /// Create a new Position object.
    /// </summary>
    /// <param name="positionNr">Initial value of the PositionNr property.</param>
    /// <param name="journalNummer">Initial value of the JournalNummer property.</param>
    /// <param name="positionsNummer">Initial value of the PositionsNummer property.</param>
    /// <param name="datumVon">Initial value of the DatumVon property.</param>
    /// <param name="datumBis">Initial value of the DatumBis property.</param>
    /// <param name="positionTyp">Initial value of the PositionTyp property.</param>
    /// <param name="menge">Initial value of the Menge property.</param>
    /// <param name="verrechnungspreis">Initial value of the Verrechnungspreis property.</param>
    /// <param name="verrechnungswert">Initial value of the Verrechnungswert property.</param>
    /// <param name="mwSt">Initial value of the MwSt property.</param>
    /// <param name="lastChanged">Initial value of the LastChanged property.</param>
    /// <param name="reorgFlag">Initial value of the ReorgFlag property.</param>
    /// <param name="storniert">Initial value of the Storniert property.</param>
    public static Position CreatePosition(global::System.Int32 positionNr, global::System.Int32 journalNummer, global::System.Int32 positionsNummer, global::System.DateTime datumVon, global::System.DateTime datumBis, global::System.Int32 positionTyp, global::System.Decimal menge, global::System.Decimal verrechnungspreis, global::System.Decimal verrechnungswert, global::System.Decimal mwSt, global::System.Byte[] lastChanged, global::System.Boolean reorgFlag, global::System.Boolean storniert)
    {
        Position position = new Position();
        position.PositionNr = positionNr;
        position.JournalNummer = journalNummer;
        position.PositionsNummer = positionsNummer;
        position.DatumVon = datumVon;
        position.DatumBis = datumBis;
        position.PositionTyp = positionTyp;
        position.Menge = menge;
        position.Verrechnungspreis = verrechnungspreis;
        position.Verrechnungswert = verrechnungswert;
        position.MwSt = mwSt;
        position.LastChanged = lastChanged;
        position.ReorgFlag = reorgFlag;
        position.Storniert = storniert;
        return position;
    }

	#endregion
	#region Primitive Properties
	
	[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 PositionNr
	{
		get
		{
			return _PositionNr;
		}
		set
		{
			if (_PositionNr != value)
			{
				this.ReportPropertyChanging("PositionNr");
				_PositionNr = StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("PositionNr");
			}
		}
	}
	private global::System.Int32 _PositionNr;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 JournalNummer
	{
		get
		{
			return _JournalNummer;
		}
		set
		{
			this.ReportPropertyChanging("JournalNummer");
			_JournalNummer = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("JournalNummer");
		}
	}
	private global::System.Int32 _JournalNummer;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 PositionsNummer
	{
		get
		{
			return _PositionsNummer;
		}
		set
		{
			this.ReportPropertyChanging("PositionsNummer");
			_PositionsNummer = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("PositionsNummer");
		}
	}
	private global::System.Int32 _PositionsNummer;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.DateTime DatumVon
	{
		get
		{
			return _DatumVon;
		}
		set
		{
			this.ReportPropertyChanging("DatumVon");
			_DatumVon = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("DatumVon");
		}
	}
	private global::System.DateTime _DatumVon;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.DateTime DatumBis
	{
		get
		{
			return _DatumBis;
		}
		set
		{
			this.ReportPropertyChanging("DatumBis");
			_DatumBis = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("DatumBis");
		}
	}
	private global::System.DateTime _DatumBis;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 PositionTyp
	{
		get
		{
			return _PositionTyp;
		}
		set
		{
			this.ReportPropertyChanging("PositionTyp");
			_PositionTyp = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("PositionTyp");
		}
	}
	private global::System.Int32 _PositionTyp;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String PZN
	{
		get
		{
			return _PZN;
		}
		set
		{
			this.ReportPropertyChanging("PZN");
			_PZN = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("PZN");
		}
	}
	private global::System.String _PZN;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Decimal Menge
	{
		get
		{
			return _Menge;
		}
		set
		{
			this.ReportPropertyChanging("Menge");
			_Menge = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Menge");
		}
	}
	private global::System.Decimal _Menge;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Decimal Verrechnungspreis
	{
		get
		{
			return _Verrechnungspreis;
		}
		set
		{
			this.ReportPropertyChanging("Verrechnungspreis");
			_Verrechnungspreis = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Verrechnungspreis");
		}
	}
	private global::System.Decimal _Verrechnungspreis;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Decimal Verrechnungswert
	{
		get
		{
			return _Verrechnungswert;
		}
		set
		{
			this.ReportPropertyChanging("Verrechnungswert");
			_Verrechnungswert = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Verrechnungswert");
		}
	}
	private global::System.Decimal _Verrechnungswert;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Decimal MwSt
	{
		get
		{
			return _MwSt;
		}
		set
		{
			this.ReportPropertyChanging("MwSt");
			_MwSt = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("MwSt");
		}
	}
	private global::System.Decimal _MwSt;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public Nullable<global::System.DateTime> Sig_Erfasser_Datum
	{
		get
		{
			return _Sig_Erfasser_Datum;
		}
		set
		{
			this.ReportPropertyChanging("Sig_Erfasser_Datum");
			_Sig_Erfasser_Datum = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Sig_Erfasser_Datum");
		}
	}
	private Nullable<global::System.DateTime> _Sig_Erfasser_Datum;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Byte[] LastChanged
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
	private global::System.Byte[] _LastChanged;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Boolean ReorgFlag
	{
		get
		{
			return _ReorgFlag;
		}
		set
		{
			this.ReportPropertyChanging("ReorgFlag");
			_ReorgFlag = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("ReorgFlag");
		}
	}
	private global::System.Boolean _ReorgFlag;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String Bezeichnung
	{
		get
		{
			return _Bezeichnung;
		}
		set
		{
			this.ReportPropertyChanging("Bezeichnung");
			_Bezeichnung = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("Bezeichnung");
		}
	}
	private global::System.String _Bezeichnung;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.Boolean Storniert
	{
		get
		{
			return _Storniert;
		}
		set
		{
			this.ReportPropertyChanging("Storniert");
			_Storniert = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Storniert");
		}
	}
	private global::System.Boolean _Storniert;

	#endregion
	#region Navigation Properties
	
	[XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Position__BelegN__4E88ABD4", "Beleg")]
    public Beleg Beleg
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Beleg").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Beleg").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Beleg> BelegReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Beleg");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("AIT2COUPModel.FK__Position__BelegN__4E88ABD4", "Beleg", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Position__Sig_Er__5165187F", "Benutzer")]
    public Benutzer Erfasser
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Benutzer").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Benutzer").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Benutzer> ErfasserReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Benutzer");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("AIT2COUPModel.FK__Position__Sig_Er__5165187F", "Benutzer", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Position__Coupon__4F7CD00D", "Coupon")]
    public Coupon Coupon
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Coupon").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Coupon").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Coupon> CouponReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Coupon");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Coupon>("AIT2COUPModel.FK__Position__Coupon__4F7CD00D", "Coupon", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Position__Initia__5070F446", "Unternehmen")]
    public Unternehmen Initiator
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Position__Initia__5070F446", "Unternehmen").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Position__Initia__5070F446", "Unternehmen").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Unternehmen> InitiatorReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unternehmen>("AIT2COUPModel.FK__Position__Initia__5070F446", "Unternehmen");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unternehmen>("AIT2COUPModel.FK__Position__Initia__5070F446", "Unternehmen", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__EinzelPos__Posit__753864A1", "EinzelPosition")]
    public EntityCollection<EinzelPosition> EinzelPosition
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<EinzelPosition>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "EinzelPosition");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<EinzelPosition>("AIT2COUPModel.FK__EinzelPos__Posit__753864A1", "EinzelPosition", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__EinzelPos__Posit__4589517F", "EinzelPosition")]
    public EntityCollection<EinzelPosition> EinzelPositionSub
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<EinzelPosition>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "EinzelPosition");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<EinzelPosition>("AIT2COUPModel.FK__EinzelPos__Posit__4589517F", "EinzelPosition", value);
            }
        }
    }
    
    [XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__PositionD__Posit__7EC1CEDB", "PositionDebug")]
    public EntityCollection<PositionDebug> PositionDebug
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PositionDebug>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "PositionDebug");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PositionDebug>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "PositionDebug", value);
            }
        }
    }

	#endregion

    #region added

    public decimal Menge2
    {
        get {
            if (Menge % 1 == 0)
                return decimal.Round(Menge, 0);

            return Menge; 
        }
        set { Menge = decimal.Round(value, 0);
            Verrechnungswert = Verrechnungspreis * Menge;
            RaisePropertyChanged("Menge");
            RaisePropertyChanged("Menge2");
            RaisePropertyChanged("Verrechnungswert");
            RaisePropertyChanged("Background2");
        }
    }

    public Brush Background2
    {
        get
        {
            if (Menge == 0)
                return Brushes.White;

            return new SolidColorBrush(Color.FromRgb(212, 255, 209));
        }
    }

    public string PositionTypUI { get; set; }
    public Brush ForegroundBrush
    {
        get
        {
            return Brushes.Black;
        }
    }
    public Brush ForegroundBrushVerrWert
    {
        get
        {
            if (Verrechnungswert == 0)
                return Brushes.LightGray;
            else
                return Brushes.Black;
        }
    }

    public string Gruppe
    {
        get
        {
            if (Verrechnungswert == 0)
                return "ohne Menge";
            else
                return "mit Menge";
        }
    } 

    public Brush Background
    {
        get
        {
            return Brushes.White;
        }
    }

    public List<EinzelPosition> EinzelPositionenRelevant
    {
        get
        {
            return this.EinzelPosition.Where(n => n.Andrucken == true).ToList();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected override void OnPropertyChanged(string property)
    {
        base.OnPropertyChanged(property);
        RaisePropertyChanged(property);
    }
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion
}
}
