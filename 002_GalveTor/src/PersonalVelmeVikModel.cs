/*
 * Gathers everything kept about one vehicle: nickname, group, archive state, due dates, a single
 * custom reminder, and one instance each of the reminder, finance, insurance, breakdown, lease,
 * service, warranty and useful-info objects. Each sub-object field starts as a new instance, so
 * none of them is null on a newly built model. The JsonIgnore properties, which are the first
 * photo and the next-reminder display values, are left out of serialisation and hold only what is
 * assigned at run time. Assigning Photos also recomputes FirstPhoto.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
namespace GalveTor
{
    public class PersonalVelmeVikModel : BaseBindableObject
    {
		string _VehicleReg;
		[Obsolete("DO NOT use the PVD VehicleReg, instead reference the reg from the VDM - this is for JSON deserialisation of old data only!!")]
		public string VehicleReg
		{
			get { return _VehicleReg; }
			set
			{
				SetField(ref _VehicleReg, value);
			}
		}

		string _Nickname = "";
		public string Nickname
		{
			get { return _Nickname; }
			set
			{
				SetField(ref _Nickname , value);
			}
		}

		/// <summary>
		/// A new model is placed in the group named Default until another group is assigned.
		/// </summary>
		string _Group = "Default";
		public string Group
		{
			get { return _Group; }
			set
			{
				SetField(ref _Group , value);
			}
		}

		bool _Archived;
		public bool Archived
		{
			get { return _Archived; }
			set
			{
				SetField(ref _Archived, value);
			}
		}

		DateTime? _MotDueDate;
		public DateTime? MotDueDate
		{
			get { return _MotDueDate; }
			set
			{
				SetField(ref _MotDueDate, value);
			}
		}

		DateTime? _TaxDueDate;
		public DateTime? TaxDueDate
		{
			get { return _TaxDueDate; }
			set
			{
				SetField(ref _TaxDueDate, value);
			}
		}

		/// <summary>
		/// A single date and text pair kept alongside the eight slots in CustomReminderData.
		/// Nothing in this class copies values between the two.
		/// </summary>
		DateTime? _CustomReminderDueDate;
		public DateTime? CustomReminderDueDate
		{
			get { return _CustomReminderDueDate; }
			set
			{
				SetField(ref _CustomReminderDueDate, value);
			}
		}

		string _CustomReminderText = "";
		public string CustomReminderText
		{
			get { return _CustomReminderText; }
			set
			{
				SetField(ref _CustomReminderText, value);
			}
		}

		CustomReminderData _CustomReminderData = new CustomReminderData();
		public CustomReminderData CustomReminderData
		{
			get { return _CustomReminderData; }
			set
			{
				SetField(ref _CustomReminderData, value);
			}
		}

		FinanceData _FinanceData = new FinanceData();
		public FinanceData FinanceData
		{
			get { return _FinanceData; }
			set
			{
				SetField(ref _FinanceData, value);
			}
		}

		InsuranceData _InsuranceData = new InsuranceData();
		public InsuranceData InsuranceData
		{
			get { return _InsuranceData; }
			set
			{
				SetField(ref _InsuranceData, value);
			}
		}

		BreakdownData _BreakdownData = new BreakdownData();
		public BreakdownData BreakdownData
		{
			get { return _BreakdownData; }
			set
			{
				SetField(ref _BreakdownData, value);
			}
		}

		LeaseMileageData _LeaseMileageData = new LeaseMileageData();
		public LeaseMileageData LeaseMileageData
		{
			get { return _LeaseMileageData; }
			set
			{
				SetField(ref _LeaseMileageData, value);
			}
		}

		ServiceData _ServiceData = new ServiceData();
		public ServiceData ServiceData
		{
			get { return _ServiceData; }
			set
			{
				SetField(ref _ServiceData, value);
			}
		}

		WarrantyData _WarrantyData = new WarrantyData();
		public WarrantyData WarrantyData
		{
			get { return _WarrantyData; }
			set
			{
				SetField(ref _WarrantyData, value);
			}
		}

		UsefulInfo _UsefulInfo = new UsefulInfo();
		public UsefulInfo UsefulInfo
		{
			get { return _UsefulInfo; }
			set
			{
				// Null is replaced with a new instance before storing, so UsefulInfo, unlike the
				// other sub-object properties, is never left null.
				if (value == null) { value = new UsefulInfo(); }
				SetField(ref _UsefulInfo, value);
			}
		}

		private RangeObservableCollection<Photo> _Photos = new RangeObservableCollection<Photo>();
		public RangeObservableCollection<Photo> Photos
		{
			get
			{
				return _Photos;
			}
			set
			{
				SetField(ref _Photos, value);
				// Photos is read after SetField, so this sees the newly stored collection: an
				// empty collection gives null, otherwise its first item. The assigned collection
				// must not be null, because Count is read on it. Adding to or removing from the
				// existing collection does not go through this setter, so FirstPhoto changes only
				// when a whole collection is assigned.
				FirstPhoto = Photos.Count == 0 ? null : Photos.First();
			}
		}

		Photo _FirstPhoto;
		[JsonIgnore]
		public Photo FirstPhoto
		{
			get { return _FirstPhoto; }
			set
			{
				SetField(ref _FirstPhoto, value);
			}
		}

		string _NextReminderDueText = string.Empty;
		[JsonIgnore]
		public string NextReminderDueText
		{
			get { return _NextReminderDueText; }
			set
			{
				SetField(ref _NextReminderDueText, value);
			}
		}

		/// <summary>
		/// The default colour string is used until something is assigned. Like the other
		/// next-reminder values, it is not saved.
		/// </summary>
		string _NextReminderDueColour = "#FFFFFF";
		[JsonIgnore]
		public string NextReminderDueColour
		{
			get { return _NextReminderDueColour; }
			set
			{
				SetField(ref _NextReminderDueColour, value);
			}
		}

		string _NextReminderDueDaysLeft = string.Empty;
		[JsonIgnore]
		public string NextReminderDueDaysLeft
		{
			get { return _NextReminderDueDaysLeft; }
			set
			{
				SetField(ref _NextReminderDueDaysLeft, value);
			}
		}

		bool _HasNextReminderDue;
		[JsonIgnore]
		public bool HasNextReminderDue
		{
			get
			{
				return _HasNextReminderDue;
			}
			set
			{
				SetField(ref _HasNextReminderDue, value);
			}
		}

		/// <summary>
		/// Nullable, so a model loaded from JSON that lacks this date keeps null.
		/// </summary>
		DateTime? _DateAddedToGarage;
		public DateTime? DateAddedToGarage
		{
			get { return _DateAddedToGarage; }
			set
			{
				SetField(ref _DateAddedToGarage, value);
			}
		}
	}
}
