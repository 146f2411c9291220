/*
 * Records a lease's start date, length in months, yearly odometer allowance, excess charge and two
 * odometer readings, each serialised under a JSON name equal to its property name.
 * OdometerDifference is calculated from the two readings each time it is read.
 */
using System;
using Newtonsoft.Json;

namespace GalveTor
{
	public class LeaseMileageData : BaseBindableObject
	{
		private DateTime? _LeaseStartDate;
		[JsonProperty(PropertyName = "LeaseStartDate")]
		public DateTime? LeaseStartDate
		{
			get { return _LeaseStartDate; }
			set
			{
				SetField(ref _LeaseStartDate, value);
			}
		}
		/// <summary>
		/// Length and annual limit are not nullable and default to 0, so an unset lease reads as
		/// zero. The odometer readings below are nullable and read as null instead.
		/// </summary>
		int _LengthOfLeaseMonths = 0;
		[JsonProperty(PropertyName = "LengthOfLeaseMonths")]
		public int LengthOfLeaseMonths
		{
			get { return _LengthOfLeaseMonths; }
			set
			{
				SetField(ref _LengthOfLeaseMonths, value);
			}
		}
		int _AnnualOdometerLimit = 0;
		[JsonProperty(PropertyName = "AnnualOdometerLimit")]
		public int AnnualOdometerLimit
		{
			get { return _AnnualOdometerLimit; }
			set
			{
				SetField(ref _AnnualOdometerLimit, value);
			}
		}
		double? _ExcessOdometerCharge;
		[JsonProperty(PropertyName = "ExcessOdometerCharge")]
		public double? ExcessOdometerCharge
		{
			get { return _ExcessOdometerCharge; }
			set
			{
				SetField(ref _ExcessOdometerCharge, value);
			}
		}
		int? _InitialOdometer;
		[JsonProperty(PropertyName = "InitialOdometer")]
		public int? InitialOdometer
		{
			get { return _InitialOdometer; }
			set
			{
				SetField(ref _InitialOdometer, value);
			}
		}
		int? _CurrentOdometer;
		[JsonProperty(PropertyName = "CurrentOdometer")]
		public int? CurrentOdometer
		{
			get { return _CurrentOdometer; }
			set
			{
				SetField(ref _CurrentOdometer, value);
			}
		}
		int? _OdometerDifference;
		[JsonProperty(PropertyName = "OdometerDifference")]
		public int? OdometerDifference
		{
			// The result is null if either reading is missing; otherwise it is current minus
			// initial. For example, 12000 and 15500 give 3500, and a current reading below the
			// initial one gives a negative number. The getter never reads _OdometerDifference, so
			// assigning this property does not change what it returns.
			get { return InitialOdometer == null || CurrentOdometer == null ? null : CurrentOdometer - InitialOdometer; }
			set
			{
				SetField(ref _OdometerDifference, value);
			}
		}

    }
}
