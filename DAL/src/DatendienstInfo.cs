/*
 * Holds one DatendienstInfo row as an Entity Framework entity: Typ and Quelle as integers, Datum
 * and Einspieldatum, a Success flag, and optional Dateiversion and Status text. There are no
 * navigation properties or helpers, and every property maps a column. Each setter reports the
 * change to change tracking around the store, and only the key setter skips an unchanged value.
 * The factory takes every non-nullable column, so an instance it builds has all required values.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;


namespace DAL
{
	[EdmEntityType(NamespaceName = "AIT2COUPModel", Name = "DatendienstInfo")]
	[DataContract(IsReference = true)]
	[Serializable()]
	public class DatendienstInfo : EntityObject
	{
		#region Factory-Methode

		/// <summary>
		/// Erstellt eine neue DatendienstInfo-Objekt.
		/// </summary>
		/// <param name="datendienstInfoId">Eigenschaft mit Anfangswert für "DatendienstInfoId".</param>
		/// <param name="typ">Eigenschaft mit Anfangswert für "Typ".</param>
		/// <param name="datum">Eigenschaft mit Anfangswert für "Datum".</param>
		/// <param name="einspieldatum">Eigenschaft mit Anfangswert für "Einspieldatum".</param>
		/// <param name="quelle">Eigenschaft mit Anfangswert für "Quelle".</param>
		/// <param name="success">Eigenschaft mit Anfangswert für "Success".</param>
		public static DatendienstInfo CreateDatendienstInfo(int datendienstInfoId, int typ, global::System.DateTime datum, global::System.DateTime einspieldatum, int quelle, bool success)
		{
			// Dateiversion and Status are left null, which their nullable mapping allows.
			DatendienstInfo datendienstInfo = new DatendienstInfo();
			datendienstInfo.DatendienstInfoId = datendienstInfoId;
			datendienstInfo.Typ = typ;
			datendienstInfo.Datum = datum;
			datendienstInfo.Einspieldatum = einspieldatum;
			datendienstInfo.Quelle = quelle;
			datendienstInfo.Success = success;
			return datendienstInfo;
		}
		#endregion
		#region Primitive-Eigenschaften

		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
		public int DatendienstInfoId
		{
			get
			{
				return _DatendienstInfoId;
			}
			set
			{
				// Setting the key to the value it already has does nothing. Every other setter
				// here reports a change even when the value is the same.
				if (_DatendienstInfoId != value)
				{
					ReportPropertyChanging("DatendienstInfoId");
					_DatendienstInfoId = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("DatendienstInfoId");
				}
			}
		}
		private int _DatendienstInfoId;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int Typ
		{
			get
			{
				return _Typ;
			}
			set
			{
				ReportPropertyChanging("Typ");
				// Typ and Quelle are plain integers whose meaning this class does not define, so
				// any value is stored as given.
				_Typ = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Typ");
			}
		}
		private int _Typ;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public global::System.DateTime Datum
		{
			get
			{
				return _Datum;
			}
			set
			{
				ReportPropertyChanging("Datum");
				// DateTime is a value type, so Datum is never null. An instance built without the
				// factory holds DateTime.MinValue until this is set.
				_Datum = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Datum");
			}
		}
		private global::System.DateTime _Datum;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string Dateiversion
		{
			get
			{
				return _Dateiversion;
			}
			set
			{
				ReportPropertyChanging("Dateiversion");
				// Passing true accepts null for Dateiversion, as the mapping marks it nullable.
				_Dateiversion = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Dateiversion");
			}
		}
		private string _Dateiversion;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public global::System.DateTime Einspieldatum
		{
			get
			{
				return _Einspieldatum;
			}
			set
			{
				ReportPropertyChanging("Einspieldatum");
				_Einspieldatum = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Einspieldatum");
			}
		}
		private global::System.DateTime _Einspieldatum;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public int Quelle
		{
			get
			{
				return _Quelle;
			}
			set
			{
				ReportPropertyChanging("Quelle");
				_Quelle = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Quelle");
			}
		}
		private int _Quelle;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public bool Success
		{
			get
			{
				return _Success;
			}
			set
			{
				ReportPropertyChanging("Success");
				// Success defaults to false, so an instance built without the factory reads as
				// unsuccessful until this is set.
				_Success = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Success");
			}
		}
		private bool _Success;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public string Status
		{
			get
			{
				return _Status;
			}
			set
			{
				ReportPropertyChanging("Status");
				// Status, like Dateiversion, accepts null.
				_Status = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Status");
			}
		}
		private string _Status;

		#endregion
	}
}
