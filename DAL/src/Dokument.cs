/*
 * Describes one document row as an Entity Framework entity with ten mapped columns, all
 * non-nullable. It links to a DokumentZuordnung and a DokumentDBInfo through two separate
 * associations kept by the relationship manager. Each mapped setter reports the change before and
 * after storing it, and only the key setter skips an unchanged value. Druck_BelegText is an
 * unmapped extra that is neither stored nor serialised with the DataContract.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace DAL
{
	[EdmEntityType(NamespaceName = "AIT2COUPModel", Name = "Dokument")]
	[DataContract(IsReference = true)]
	[Serializable()]
	public class Dokument : EntityObject
	{
		#region Factory-Methode

		/// <summary>
		/// Erstellt eine neue Dokument-Objekt.
		/// </summary>
		/// <param name="dokumentNr">Eigenschaft mit Anfangswert für "DokumentNr".</param>
		/// <param name="sortIndex">Eigenschaft mit Anfangswert für "SortIndex".</param>
		/// <param name="typ">Eigenschaft mit Anfangswert für "Typ".</param>
		/// <param name="zeitpunkt">Eigenschaft mit Anfangswert für "Zeitpunkt".</param>
		/// <param name="seiten">Eigenschaft mit Anfangswert für "Seiten".</param>
		/// <param name="rotation">Eigenschaft mit Anfangswert für "Rotation".</param>
		/// <param name="istGeloescht">Eigenschaft mit Anfangswert für "IstGeloescht".</param>
		/// <param name="dokumentdatenId">Eigenschaft mit Anfangswert für "DokumentdatenId".</param>
		/// <param name="istDemo">Eigenschaft mit Anfangswert für "IstDemo".</param>
		/// <param name="reorgFlag">Eigenschaft mit Anfangswert für "ReorgFlag".</param>
		public static Dokument CreateDokument(int dokumentNr, int sortIndex, string typ, global::System.DateTime zeitpunkt, int seiten, int rotation, bool istGeloescht, int dokumentdatenId, bool istDemo, bool reorgFlag)
		{
			// Every mapped column is non-nullable, so the factory takes all ten. The typ argument
			// must not be null, because the Typ setter rejects null.
			Dokument dokument = new Dokument();
			dokument.DokumentNr = dokumentNr;
			dokument.SortIndex = sortIndex;
			dokument.Typ = typ;
			dokument.Zeitpunkt = zeitpunkt;
			dokument.Seiten = seiten;
			dokument.Rotation = rotation;
			dokument.IstGeloescht = istGeloescht;
			dokument.DokumentdatenId = dokumentdatenId;
			dokument.IstDemo = istDemo;
			dokument.ReorgFlag = reorgFlag;
			return dokument;
		}
		#endregion
		#region Primitive-Eigenschaften

		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
		public int DokumentNr
		{
			get
			{
				return _DokumentNr;
			}
			set
			{
				// Assigning the current key raises no change reports, unlike the other setters in
				// this class.
				if (_DokumentNr != value)
				{
					ReportPropertyChanging("DokumentNr");
					_DokumentNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("DokumentNr");
				}
			}
		}
		private int _DokumentNr;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int SortIndex
		{
			get
			{
				return _SortIndex;
			}
			set
			{
				ReportPropertyChanging("SortIndex");
				_SortIndex = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("SortIndex");
			}
		}
		private int _SortIndex;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public string Typ
		{
			get
			{
				return _Typ;
			}
			set
			{
				ReportPropertyChanging("Typ");
				// Typ is the only string setter in these entities that passes false. A null Typ
				// makes SetValidValue throw instead of storing it, so callers must assign a
				// string, which may be empty.
				_Typ = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("Typ");
			}
		}
		private string _Typ;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public global::System.DateTime Zeitpunkt
		{
			get
			{
				return _Zeitpunkt;
			}
			set
			{
				ReportPropertyChanging("Zeitpunkt");
				_Zeitpunkt = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Zeitpunkt");
			}
		}
		private global::System.DateTime _Zeitpunkt;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int Seiten
		{
			get
			{
				return _Seiten;
			}
			set
			{
				ReportPropertyChanging("Seiten");
				_Seiten = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Seiten");
			}
		}
		private int _Seiten;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int Rotation
		{
			get
			{
				return _Rotation;
			}
			set
			{
				ReportPropertyChanging("Rotation");
				// Rotation accepts any integer; no range or step is enforced here.
				_Rotation = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Rotation");
			}
		}
		private int _Rotation;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public bool IstGeloescht
		{
			get
			{
				return _IstGeloescht;
			}
			set
			{
				ReportPropertyChanging("IstGeloescht");
				// IstGeloescht is only a stored flag: setting it neither removes the row nor
				// detaches the entity.
				_IstGeloescht = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("IstGeloescht");
			}
		}
		private bool _IstGeloescht;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int DokumentdatenId
		{
			get
			{
				return _DokumentdatenId;
			}
			set
			{
				ReportPropertyChanging("DokumentdatenId");
				_DokumentdatenId = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("DokumentdatenId");
			}
		}
		private int _DokumentdatenId;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public bool IstDemo
		{
			get
			{
				return _IstDemo;
			}
			set
			{
				ReportPropertyChanging("IstDemo");
				_IstDemo = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("IstDemo");
			}
		}
		private bool _IstDemo;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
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
		private bool _ReorgFlag;

		#endregion

		#region Navigationseigenschaften

		/// <summary>
		/// XmlIgnore and SoapIgnore keep the related DokumentZuordnung out of XML and SOAP
		/// serialisation. DataMember keeps it in DataContract serialisation, where IsReference
		/// handles shared or cyclic references.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Dokument__Dokume__44CA3770", "DokumentZuordnung")]
		public DokumentZuordnung DokumentZuordnung
		{
			get
			{
				// Each access looks up the reference by the full association name and role. This
				// property and DokumentZuordnungReference read the same EntityReference, so a
				// value set through one is seen through the other.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<DokumentZuordnung> DokumentZuordnungReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung");
			}
			set
			{
				// A null value is ignored, so this setter cannot clear the reference.
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentZuordnung>("AIT2COUPModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung", value);
				}
			}
		}

		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__Dokument__Dokume__489AC854", "DokumentDBInfo")]
		public DokumentDBInfo DokumentDBInfo
		{
			get
			{
				// This is a separate association from the DokumentZuordnung one, so a Dokument can
				// link to a DokumentDBInfo independently.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<DokumentDBInfo> DokumentDBInfoReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentDBInfo>("AIT2COUPModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo", value);
				}
			}
		}

		/// <summary>
		/// It has no Edm or DataMember attribute, so it is not stored in the database and is not
		/// carried in DataContract serialisation. It is null until a caller sets it.
		/// </summary>
		public string Druck_BelegText { get; set; }
		#endregion
	}
}
