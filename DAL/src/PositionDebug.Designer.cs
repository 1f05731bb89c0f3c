using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace DAL
{
[Serializable(), DataContract(IsReference = true), EdmEntityType(NamespaceName="AIT2COUPModel", Name="PositionDebug")]
public class PositionDebug: EntityObject
{
	#region Factory Method
	
    /// <summary>
    /// Create a new PositionDebug object.
    /// </summary>
    /// <param name="positionDebugNr">Initial value of the PositionDebugNr property.</param>
    public static PositionDebug CreatePositionDebug(global::System.Int32 positionDebugNr)
    {
        PositionDebug positionDebug = new PositionDebug();
        positionDebug.PositionDebugNr = positionDebugNr;
        return positionDebug;
    }

	#endregion
	#region Primitive Properties
	
	[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
	[DataMember()]
	public global::System.Int32 PositionDebugNr
	{
		get
		{
			return _PositionDebugNr;
		}
		set
		{
			if (_PositionDebugNr != value)
			{
				this.ReportPropertyChanging("PositionDebugNr");
				_PositionDebugNr = StructuralObject.SetValidValue(value);
				this.ReportPropertyChanged("PositionDebugNr");
			}
		}
	}
	private global::System.Int32 _PositionDebugNr;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String TextInfo
	{
		get
		{
			return _TextInfo;
		}
		set
		{
			this.ReportPropertyChanging("TextInfo");
			_TextInfo = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("TextInfo");
		}
	}
	private global::System.String _TextInfo;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public Nullable<global::System.Int32> Flag
	{
		get
		{
			return _Flag;
		}
		set
		{
			this.ReportPropertyChanging("Flag");
			_Flag = StructuralObject.SetValidValue(value);
			this.ReportPropertyChanged("Flag");
		}
	}
	private Nullable<global::System.Int32> _Flag;
	
	[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
	[DataMember()]
	public global::System.String Vorgang
	{
		get
		{
			return _Vorgang;
		}
		set
		{
			this.ReportPropertyChanging("Vorgang");
			_Vorgang = StructuralObject.SetValidValue(value, true);
			this.ReportPropertyChanged("Vorgang");
		}
	}
	private global::System.String _Vorgang;

	#endregion
	#region Navigation Properties
	
	[XmlIgnore]
    [SoapIgnore]
    [DataMember()]
    [EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__PositionD__Posit__7EC1CEDB", "Position")]
    public Position Position
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "Position").Value;
        }
        set
        {
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "Position").Value = value;
        }
    }
    [BrowsableAttribute(false)]
    [DataMemberAttribute()]
    public EntityReference<Position> PositionReference
    {
        get
        {
            return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "Position");
        }
        set
        {
            if ((value != null))
            {
                ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Position>("AIT2COUPModel.FK__PositionD__Posit__7EC1CEDB", "Position", value);
            }
        }
    }

	#endregion

}
}
