/*
 * Holds one coupon content row as an Entity Framework entity, with mapped scalar columns and a
 * Coupon link kept by the relationship manager. Each mapped setter reports the change before and
 * after storing it, and only the key setter skips an unchanged value. LLastChanged and
 * DatendienstGuidString are not mapped: the first is a plain value the entity does not track, and
 * the second formats DatendienstGuid for display.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace DAL
{
	[EdmEntityType(NamespaceName = "AIT2COUPModel", Name = "CouponInhalt")]
	[DataContract(IsReference = true)]
	[Serializable()]
	public class CouponInhalt : EntityObject
	{
		#region Factory-Methode

		/// <summary>
		/// Erstellt eine neue CouponInhalt-Objekt.
		/// </summary>
		/// <param name="couponInhaltNr">Eigenschaft mit Anfangswert für "CouponInhaltNr".</param>
		/// <param name="lastChanged">Eigenschaft mit Anfangswert für "LastChanged".</param>
		public static CouponInhalt CreateCouponInhalt(int couponInhaltNr, byte[] lastChanged)
		{
			// The factory fills only the key and LastChanged. PZN, Bezeichnung, AVP and
			// DatendienstGuid stay null until they are assigned.
			CouponInhalt couponInhalt = new CouponInhalt();
			couponInhalt.CouponInhaltNr = couponInhaltNr;
			couponInhalt.LastChanged = lastChanged;
			return couponInhalt;
		}
		#endregion

		#region Primitive-Eigenschaften

		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
		public int CouponInhaltNr
		{
			get
			{
				return _CouponInhaltNr;
			}
			set
			{
				// Assigning the key it already has raises no change reports; every other setter in
				// this class reports even for an equal value.
				if (_CouponInhaltNr != value)
				{
					ReportPropertyChanging("CouponInhaltNr");
					_CouponInhaltNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("CouponInhaltNr");
				}
			}
		}
		private int _CouponInhaltNr;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public Nullable<global::System.Guid> DatendienstGuid
		{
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

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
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

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string PZN
		{
			get
			{
				return _PZN;
			}
			set
			{
				ReportPropertyChanging("PZN");
				_PZN = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("PZN");
			}
		}
		private string _PZN;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string Bezeichnung
		{
			get
			{
				return _Bezeichnung;
			}
			set
			{
				ReportPropertyChanging("Bezeichnung");
				_Bezeichnung = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Bezeichnung");
			}
		}
		private string _Bezeichnung;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public Nullable<decimal> AVP
		{
			get
			{
				return _AVP;
			}
			set
			{
				ReportPropertyChanging("AVP");
				// AVP is a nullable decimal, so null means no value, which is distinct from 0.
				_AVP = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("AVP");
			}
		}
		private Nullable<decimal> _AVP;

		#endregion

		#region Navigationseigenschaften

		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__CouponInh__Coupo__17F790F9", "Coupon")]
		public Coupon Coupon
		{
			get
			{
				// This association name differs from the one CouponCode uses, so the two entities
				// link to Coupon through separate relationships.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "Coupon").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "Coupon").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<Coupon> CouponReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "Coupon");
			}
			set
			{
				// Null is ignored, so this setter cannot clear the current reference.
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Coupon>("AIT2COUPModel.FK__CouponInh__Coupo__17F790F9", "Coupon", value);
				}
			}
		}

		#endregion

		/// <summary>
		/// It has no Edm or DataMember attribute, so Entity Framework does not map it and
		/// DataContract serialisation leaves it out. It starts at 0 and changes only when a caller
		/// sets it.
		/// </summary>
		public long LLastChanged { get; set; }
		public string DatendienstGuidString
		{
			get
			{
				// With a Guid the text is its hyphenated 8-4-4-4-12 form; without one it is an
				// empty string.
				if (DatendienstGuid.HasValue)
					return DatendienstGuid.Value.ToString("D");
				else
					return "";
			}
		}
	}
}
