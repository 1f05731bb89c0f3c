/*
 * Pairs a mapped coupon-initial row (its key, the Guid of its coupon and an optional Ab date) with
 * unmapped view-model state for a WPF list: selection, a read-only flag, the Prev_Ab and AktionAb
 * dates, and brushes. Mapped setters report through the entity's change tracking. IsSelected and
 * AbForeground raise this class's own PropertyChanged through RaisePropertyChanged, and the other
 * view-model properties raise nothing when set. Coupon and Aktion are plain properties here, not
 * relationship navigations, and ToString builds a display text from whichever one is set.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;


namespace DAL
{
	[EdmEntityType(NamespaceName = "AIT2COUPModel", Name = "CouponInitial")]
	[DataContract(IsReference = true)]
	[Serializable()]
	public class CouponInitial : EntityObject, INotifyPropertyChanged
	{
		protected void RaisePropertyChanged(String propertyName)
		{
			// The delegate is copied to a local first, so a handler removed between the null check
			// and the call cannot cause a NullReferenceException.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Factory-Methode

		/// <summary>
		/// Erstellt eine neue CouponInitial-Objekt.
		/// </summary>
		/// <param name="couponInitialNr">Eigenschaft mit Anfangswert für "CouponInitialNr".</param>
		/// <param name="coupon_DatendienstGuid">Eigenschaft mit Anfangswert für "Coupon_DatendienstGuid".</param>
		public static CouponInitial CreateCouponInitial(int couponInitialNr, global::System.Guid coupon_DatendienstGuid)
		{
			// Coupon_DatendienstGuid is a non-nullable Guid, so the factory is where it gets its
			// value. Ab stays null.
			CouponInitial couponInitial = new CouponInitial();
			couponInitial.CouponInitialNr = couponInitialNr;
			couponInitial.Coupon_DatendienstGuid = coupon_DatendienstGuid;
			return couponInitial;
		}
		#endregion
		#region Primitive-Eigenschaften

		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember()]
		public global::System.Int32 CouponInitialNr
		{
			get
			{
				return _CouponInitialNr;
			}
			set
			{
				if (_CouponInitialNr != value)
				{
					ReportPropertyChanging("CouponInitialNr");
					_CouponInitialNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("CouponInitialNr");
				}
			}
		}
		private global::System.Int32 _CouponInitialNr;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember()]
		public global::System.Guid Coupon_DatendienstGuid
		{
			get
			{
				return _Coupon_DatendienstGuid;
			}
			set
			{
				ReportPropertyChanging("Coupon_DatendienstGuid");
				_Coupon_DatendienstGuid = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Coupon_DatendienstGuid");
			}
		}
		private global::System.Guid _Coupon_DatendienstGuid;

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember()]
		public Nullable<global::System.DateTime> Ab
		{
			get
			{
				return _Ab;
			}
			set
			{
				ReportPropertyChanging("Ab");
				_Ab = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Ab");
			}
		}
		private Nullable<global::System.DateTime> _Ab;

		#endregion

		#region ViewModelProperties

		public Coupon Coupon { get; set; }
		public Aktion Aktion { get; set; }

		private bool _IsSelected;

		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				_IsSelected = value;
				// The event is raised even when the new value equals the old one.
				RaisePropertyChanged("IsSelected");
			}
		}
		public bool IsReadOnly { get; set; }

		public Nullable<DateTime> Prev_Ab { get; set; }
		public Nullable<DateTime> AktionAb { get; set; }
		public System.Windows.Media.Brush ForegroundBrush
		{
			get { return System.Windows.Media.Brushes.Black; }
		}

		/// <summary>
		/// The value is stored as object, but only a Brush can be assigned, so the cast on read
		/// cannot fail. When unset the getter returns null, and setting it raises no event.
		/// </summary>
		public Brush Background { get { return (Brush)_Background; } set { _Background = value; } }
		private object _Background;

		public override string ToString()
		{
			// Coupon takes precedence over Aktion. For example, a set Coupon with a null Ab gives
			// the coupon's text followed by " [ohne Datum]". The date uses DateTime's default
			// format for the current culture. With neither set the result is empty.
			if (this.Coupon != null)
				return this.Coupon.ToString() + " " + (Ab.HasValue ? Ab.Value.ToString() : "[ohne Datum]");
			if (this.Aktion != null)
				return this.Aktion.ToString() + " " + (Ab.HasValue ? Ab.Value.ToString() : "[ohne Datum]");
			return "";
		}

		private object _AbForeground;

		public Brush AbForeground
		{
			// Falls back to black both when the brush was never set and when it was set to null.
			get { return (Brush)_AbForeground ?? System.Windows.Media.Brushes.Black; }
			set
			{ 
				_AbForeground = value;
				RaisePropertyChanged("AbForeground");
			}
		}
		#endregion ViewModelProperties

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion INotifyPropertyChanged Members
	}
}
