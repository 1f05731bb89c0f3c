/*
 * Models one coupon code row as an Entity Framework entity. Each mapped setter reports the change
 * to the entity's change tracking before and after it stores the value. The Coupon link is read
 * and written through the relationship manager instead of a field. Unmapped helpers on top give a
 * formatted Guid, a cached upper-case Code and a readable name for CodeTyp looked up in
 * DALFixwerte.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace DAL
{
	/// <summary>
	/// Maps to the CouponCode entity of AIT2COUPModel. IsReference keeps object identity during
	/// DataContract serialisation, so an object that is reached twice or in a cycle is written
	/// once.
	/// </summary>
	[EdmEntityType(NamespaceName = "AIT2COUPModel", Name = "CouponCode")]
	[DataContract(IsReference = true)]
	[Serializable()]
	public class CouponCode : EntityObject
	{
		/// <summary>
		/// Holds the result of CodeToUpper once a non-null value has been computed; no setter in
		/// this class clears or updates it.
		/// </summary>
		private string _CodeUpper;

		#region Factory-Methode

		/// <summary>
		/// Erstellt eine neue CouponCode-Objekt.
		/// </summary>
		/// <param name="couponCodeNr">Eigenschaft mit Anfangswert für "CouponCodeNr".</param>
		/// <param name="lastChanged">Eigenschaft mit Anfangswert für "LastChanged".</param>
		public static CouponCode CreateCouponCode(int couponCodeNr, byte[] lastChanged)
		{
			// Going through the setters rather than the fields makes each assignment report a
			// change. The key setter stays silent when couponCodeNr is 0, because 0 equals the
			// field's default.
			CouponCode couponCode = new CouponCode();
			couponCode.CouponCodeNr = couponCodeNr;
			couponCode.LastChanged = lastChanged;
			return couponCode;
		}
		#endregion

		#region Primitive-Eigenschaften

		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
		public int CouponCodeNr
		{
			get
			{
				return _CouponCodeNr;
			}
			set
			{
				// Only key setters compare before reporting, so assigning the same key does
				// nothing. The other setters report a change even when the value is unchanged.
				if (_CouponCodeNr != value)
				{
					ReportPropertyChanging("CouponCodeNr");
					_CouponCodeNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("CouponCodeNr");
				}
			}
		}
		private int _CouponCodeNr;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string Code
		{
			get
			{
				return _Code;
			}
			set
			{
				ReportPropertyChanging("Code");
				// Passing true allows null, which matches IsNullable = true in the mapping
				// attribute.
				_Code = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Code");
			}
		}
		private string _Code;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string Bemerkung
		{
			get
			{
				return _Bemerkung;
			}
			set
			{
				ReportPropertyChanging("Bemerkung");
				_Bemerkung = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Bemerkung");
			}
		}
		private string _Bemerkung;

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

		#endregion

		#region Codetyp

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string CodeTyp
		{
			get
			{
				return _CodeTyp;
			}
			set
			{
				ReportPropertyChanging("CodeTyp");
				_CodeTyp = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("CodeTyp");
			}
		}
		private string _CodeTyp;

		#endregion

		#region Navigationseigenschaften

		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("AIT2COUPModel", "FK__CouponCod__Coupo__398D8EEE", "Coupon")]
		public Coupon Coupon
		{
			get
			{
				// Each access fetches the EntityReference for this association and role from the
				// relationship manager. The result is whatever that reference holds, which is null
				// when no Coupon is attached.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "Coupon").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "Coupon").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<Coupon> CouponReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Coupon>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "Coupon");
			}
			set
			{
				// A null assignment is ignored, so this setter cannot clear an existing reference.
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Coupon>("AIT2COUPModel.FK__CouponCod__Coupo__398D8EEE", "Coupon", value);
				}
			}
		}

		#endregion

		#region HelperProperties

		public String DatendienstGuidString
		{
			get
			{
				// Format "D" gives 32 hex digits in 8-4-4-4-12 groups separated by hyphens.
				// Without a Guid the result is an empty string, never null.
				if (DatendienstGuid.HasValue)
					return DatendienstGuid.Value.ToString("D");
				else
					return ""; 
			}
		}

		public string CodeToUpper()
		{
			// The value is computed once and then reused. If Code is "ab12", the first call stores
			// and returns "AB12", and later calls return the stored text even if Code has changed
			// since. While Code is null nothing is stored, so each call checks again. ToUpper uses
			// the current culture.
			if (this._CodeUpper == null)
				this._CodeUpper = this.Code == null ? null : this.Code.ToUpper();
			return _CodeUpper;
		}

		public string CodeTypDisplay
		{
			get
			{
				// The first code type whose Key equals CodeTyp supplies its Bezeichnung. When no
				// entry matches, including a null CodeTyp with no null Key, the result is
				// "Unbekannt".
				var result = DALFixwerte.GetCodeTypes().FirstOrDefault(n => n.Key == this.CodeTyp);
				if (result == null)
					return "Unbekannt";
				else
					return result.Bezeichnung;
			}
		}

		#endregion HelperProperties
	}
}
