using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media;
namespace DAL
{
[Serializable(), DataContract(IsReference = true), EdmEntityType(NamespaceName="AIT2COUPModel", Name="Protokoll")]
public class Protokoll: EntityObject
{
	#region Factory Method
	
    /// <summary>
    /// Create a new Protokoll object.
    /// </summary>
    /// <param name="protokollNr">Initial value of the ProtokollNr property.</param>
    /// <param name="zeitpunkt">Initial value of the Zeitpunkt property.</param>
    public static Protokoll CreateProtokoll(global::System.Int32 protokollNr, global::System.DateTime zeitpunkt)
    {
        Protokoll protokoll = new Protokoll();
        protokoll.ProtokollNr = protokollNr;
        protokoll.Zeitpunkt = zeitpunkt;
        return protokoll;
    }

	#endregion
	#region Primitive Properties
	
	[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 ProtokollNr
	{
		get
		{
			return _ProtokollNr;
		}
		set
		{
			if (_ProtokollNr != value)
			{
				this.ReportPropertyChanging("ProtokollNr");
				_ProtokollNr = StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("ProtokollNr");
			}
		}
	}
	private global::System.Int32 _ProtokollNr;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
	[DataMember()]
	public global::System.DateTime Zeitpunkt
	{
		get
		{
			return _Zeitpunkt;
		}
		set
		{
			this.ReportPropertyChanging("Zeitpunkt");
			_Zeitpunkt = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Zeitpunkt");
		}
	}
	private global::System.DateTime _Zeitpunkt;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String Detailtext
	{
		get
		{
			return _Detailtext;
		}
		set
		{
			this.ReportPropertyChanging("Detailtext");
			_Detailtext = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("Detailtext");
		}
	}
	private global::System.String _Detailtext;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String Node
	{
		get
		{
			return _Node;
		}
		set
		{
			this.ReportPropertyChanging("Node");
			_Node = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("Node");
		}
	}
	private global::System.String _Node;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public Nullable<global::System.Int32> Typ
	{
		get
		{
			return _Typ;
		}
		set
		{
			this.ReportPropertyChanging("Typ");
			_Typ = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Typ");
		}
	}
	private Nullable<global::System.Int32> _Typ;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public Nullable<global::System.Int32> MaxGANr
	{
		get
		{
			return _MaxGANr;
		}
		set
		{
			this.ReportPropertyChanging("MaxGANr");
			_MaxGANr = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("MaxGANr");
		}
	}
	private Nullable<global::System.Int32> _MaxGANr;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public Nullable<global::System.Int32> MaxPosNr
	{
		get
		{
			return _MaxPosNr;
		}
		set
		{
			this.ReportPropertyChanging("MaxPosNr");
			_MaxPosNr = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("MaxPosNr");
		}
	}
	private Nullable<global::System.Int32> _MaxPosNr;

	#endregion
	#region Navigation Properties
	
	[XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Protokoll__Benut__308E3499", "Benutzer")]
    public Benutzer Benutzer
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Benutzer").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Benutzer").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Benutzer> BenutzerReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Benutzer");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("AIT2COUPModel.FK__Protokoll__Benut__308E3499", "Benutzer", value);
            }
        }
    }

	#endregion

    #region added

    public string TypUI { get; set; }

    public string MaxGANrUI
    {
        get
        {
            if (MaxGANr == null || MaxGANr == -1)
                return "";
            return MaxGANr.ToString();
        }
    }

    public string MaxPosNrUI
    {
        get
        {
            if (MaxPosNr == null || MaxPosNr == -1)
                return "";
            return MaxPosNr.ToString();
        }
    }

    public Brush Background { get { return (Brush)_Background; } set { _Background = value; } }
    private object _Background;
    #endregion
}
}
