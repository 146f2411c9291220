/*
 * Holds a vehicle's keeper history, road tax rates, breakdown cover, eight custom reminders,
 * purchase and sale figures, and insurance policy and quote details as plain data classes derived
 * from BaseBindableObject. Each property setter hands its backing field and new value to the
 * inherited SetField, so every assignment goes through that one path. The classes do not read one
 * another; CustomReminderData, FinanceData, InsuranceData and BreakdownData appear as members of
 * PersonalVelmeVikModel. The only setter with extra logic is QtyPreviousKeepers, which also
 * rewrites HasPreviousKeepers. Only the first two classes carry JsonProperty attributes, and each
 * of those names equals its property name.
 */
using System;
namespace GalveTor
{
	/// <summary>
	/// Keeper history: three optional dates, a keeper count and a flag that follows the count. A
	/// null date means no value was given.
	/// </summary>
	public class PreviousKeepersInformation : BaseBindableObject
	{
		DateTime? _PreviousOwnerSoldDate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "PreviousOwnerSoldDate")]
		public DateTime? PreviousOwnerSoldDate
		{
			get { return _PreviousOwnerSoldDate; }
			set
			{
				// The backing field is passed by ref so SetField can write the new value into it;
				// every setter in these classes follows this pattern.
				SetField(ref _PreviousOwnerSoldDate, value);
			}
		}
		DateTime? _PreviousOwnerBoughtDate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "PreviousOwnerBoughtDate")]
		public DateTime? PreviousOwnerBoughtDate
		{
			get { return _PreviousOwnerBoughtDate; }
			set
			{
				SetField(ref _PreviousOwnerBoughtDate, value);
			}
		}
		DateTime? _CurrentOwnerAquireDate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "CurrentOwnerAquireDate")]
		public DateTime? CurrentOwnerAquireDate
		{
			get { return _CurrentOwnerAquireDate; }
			set
			{
				SetField(ref _CurrentOwnerAquireDate, value);
			}
		}
		/// <summary>
		/// Usually set as a side effect of QtyPreviousKeepers, but it is public and can be set on
		/// its own. Nothing here sets the count from the flag.
		/// </summary>
		bool _HasPreviousKeepers;
		[Newtonsoft.Json.JsonProperty(PropertyName = "HasPreviousKeepers")]
		public bool HasPreviousKeepers
		{
			get { return _HasPreviousKeepers; }
			set
			{
				SetField(ref _HasPreviousKeepers, value);
			}
		}
		/// <summary>
		/// Nullable, so a missing count stays distinct from a count of zero.
		/// </summary>
		int? _QtyPreviousKeepers;
		[Newtonsoft.Json.JsonProperty(PropertyName = "QtyPreviousKeepers")]
		public int? QtyPreviousKeepers
		{
			get { return _QtyPreviousKeepers; }
			set
			{
				SetField(ref _QtyPreviousKeepers, value);
				// The lifted comparison is false for null, so 3 gives true while 0, -1 and null
				// all give false. Because HasPreviousKeepers can also be assigned directly,
				// whichever of the two properties is assigned last decides the flag.
				if (value > 0)
					HasPreviousKeepers = true;
				else
					HasPreviousKeepers = false;
			}
		}
		DateTime? _V5cLogBookDate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "V5cLogBookDate")]
		public DateTime? V5cLogBookDate
		{
			get { return _V5cLogBookDate; }
			set
			{
				SetField(ref _V5cLogBookDate, value);
			}
		}
	}
	/// <summary>
	/// Road tax rates are held as text, so they keep whatever string was given and are not parsed
	/// or added up here. HasRoadTaxInfo is a separate flag and is not computed from whether the
	/// rates are filled in.
	/// </summary>
	public class RoadTaxInformation : BaseBindableObject
	{
		string _SixMonthsRate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "SixMonthsRate")]
		public string SixMonthsRate
		{
			get { return _SixMonthsRate; }
			set
			{
				SetField(ref _SixMonthsRate, value);
			}
		}
		string _TwelveMonthsRate;
		[Newtonsoft.Json.JsonProperty(PropertyName = "TwelveMonthsRate")]
		public string TwelveMonthsRate
		{
			get { return _TwelveMonthsRate; }
			set
			{
				SetField(ref _TwelveMonthsRate, value);
			}
		}
		bool _HasRoadTaxInfo;
		[Newtonsoft.Json.JsonProperty(PropertyName = "HasRoadTaxInfo")]
		public bool HasRoadTaxInfo
		{
			get { return _HasRoadTaxInfo; }
			set
			{
				SetField(ref _HasRoadTaxInfo, value);
			}
		}
	}
	/// <summary>
	/// Breakdown cover details. Unlike the two classes above it has no JsonProperty attributes, so
	/// Json.NET uses the property names as they stand.
	/// </summary>
	public class BreakdownData : BaseBindableObject
	{
		private DateTime? _RenewalDate;
		public DateTime? RenewalDate
		{
			get { return _RenewalDate; }
			set
			{
				SetField(ref _RenewalDate, value);
			}
		}
		/// <summary>
		/// Text fields start as empty strings rather than null, so a new object can be shown or
		/// concatenated without null checks. The setter itself does not reject null.
		/// </summary>
		string _Provider = "";
		public string Provider
		{
			get { return _Provider; }
			set
			{
				SetField(ref _Provider, value);
			}
		}
		string _PolicyNo = "";
		public string PolicyNo
		{
			get { return _PolicyNo; }
			set
			{
				SetField(ref _PolicyNo, value);
			}
		}
		string _ContactNo = "";
		public string ContactNo
		{
			get { return _ContactNo; }
			set
			{
				SetField(ref _ContactNo, value);
			}
		}
		/// <summary>
		/// Null means no cost was entered. A double is used, so amounts are binary floating point
		/// rather than exact decimals.
		/// </summary>
		double? _Cost;
		public double? Cost
		{
			get { return _Cost; }
			set
			{
				SetField(ref _Cost, value);
			}
		}
		string _ProviderUrl = "";
		public string ProviderUrl
		{
			get { return _ProviderUrl; }
			set
			{
				SetField(ref _ProviderUrl, value);
			}
		}
	}
	/// <summary>
	/// Eight fixed reminder slots, each a nullable due date paired with a text that defaults to
	/// empty. The slots are separate properties rather than a collection, so code that handles
	/// every reminder must name all eight pairs, and a ninth slot needs a new field and property
	/// pair.
	/// </summary>
	public class CustomReminderData : BaseBindableObject
	{
		private DateTime? _CustomReminderDueDate1;
		public DateTime? CustomReminderDueDate1
		{
			get { return _CustomReminderDueDate1; }
			set
			{
				SetField(ref _CustomReminderDueDate1, value);
			}
		}
		string _CustomReminderText1 = "";
		public string CustomReminderText1
		{
			get { return _CustomReminderText1; }
			set
			{
				SetField(ref _CustomReminderText1, value);
			}
		}
		private DateTime? _CustomReminderDueDate2;
		public DateTime? CustomReminderDueDate2
		{
			get { return _CustomReminderDueDate2; }
			set
			{
				SetField(ref _CustomReminderDueDate2, value);
			}
		}
		string _CustomReminderText2 = "";
		public string CustomReminderText2
		{
			get { return _CustomReminderText2; }
			set
			{
				SetField(ref _CustomReminderText2, value);
			}
		}
		private DateTime? _CustomReminderDueDate3;
		public DateTime? CustomReminderDueDate3
		{
			get { return _CustomReminderDueDate3; }
			set
			{
				SetField(ref _CustomReminderDueDate3, value);
			}
		}
		string _CustomReminderText3 = "";
		public string CustomReminderText3
		{
			get { return _CustomReminderText3; }
			set
			{
				SetField(ref _CustomReminderText3, value);
			}
		}
		private DateTime? _CustomReminderDueDate4;
		public DateTime? CustomReminderDueDate4
		{
			get { return _CustomReminderDueDate4; }
			set
			{
				SetField(ref _CustomReminderDueDate4, value);
			}
		}
		string _CustomReminderText4 = "";
		public string CustomReminderText4
		{
			get { return _CustomReminderText4; }
			set
			{
				SetField(ref _CustomReminderText4, value);
			}
		}
		private DateTime? _CustomReminderDueDate5;
		public DateTime? CustomReminderDueDate5
		{
			get { return _CustomReminderDueDate5; }
			set
			{
				SetField(ref _CustomReminderDueDate5, value);
			}
		}
		string _CustomReminderText5 = "";
		public string CustomReminderText5
		{
			get { return _CustomReminderText5; }
			set
			{
				SetField(ref _CustomReminderText5, value);
			}
		}
		private DateTime? _CustomReminderDueDate6;
		public DateTime? CustomReminderDueDate6
		{
			get { return _CustomReminderDueDate6; }
			set
			{
				SetField(ref _CustomReminderDueDate6, value);
			}
		}
		string _CustomReminderText6 = "";
		public string CustomReminderText6
		{
			get { return _CustomReminderText6; }
			set
			{
				SetField(ref _CustomReminderText6, value);
			}
		}
		private DateTime? _CustomReminderDueDate7;
		public DateTime? CustomReminderDueDate7
		{
			get { return _CustomReminderDueDate7; }
			set
			{
				SetField(ref _CustomReminderDueDate7, value);
			}
		}
		string _CustomReminderText7 = "";
		public string CustomReminderText7
		{
			get { return _CustomReminderText7; }
			set
			{
				SetField(ref _CustomReminderText7, value);
			}
		}
		private DateTime? _CustomReminderDueDate8;
		public DateTime? CustomReminderDueDate8
		{
			get { return _CustomReminderDueDate8; }
			set
			{
				SetField(ref _CustomReminderDueDate8, value);
			}
		}
		string _CustomReminderText8 = "";
		public string CustomReminderText8
		{
			get { return _CustomReminderText8; }
			set
			{
				SetField(ref _CustomReminderText8, value);
			}
		}
	}
	/// <summary>
	/// Purchase and sale figures. Prices and mileages are nullable whole numbers, so fractional
	/// amounts cannot be stored and null marks a value that was not entered.
	/// </summary>
	public class FinanceData : BaseBindableObject
	{
		int? _PurchasePrice;
		public int? PurchasePrice
		{
			get { return _PurchasePrice; }
			set { SetField(ref _PurchasePrice, value); }
		}
		private DateTime? _PurchaseDate;
		public DateTime? PurchaseDate
		{
			get { return _PurchaseDate; }
			set
			{
				SetField(ref _PurchaseDate, value);
			}
		}
		int? _PurchaseMileage;
		public int? PurchaseMileage
		{
			get { return _PurchaseMileage; }
			set { SetField(ref _PurchaseMileage, value); }
		}
		int? _SoldPrice;
		public int? SoldPrice
		{
			get { return _SoldPrice; }
			set { SetField(ref _SoldPrice, value); }
		}
		private DateTime? _SoldDate;
		public DateTime? SoldDate
		{
			get { return _SoldDate; }
			set
			{
				SetField(ref _SoldDate, value);
			}
		}
		int? _SoldMileage;
		public int? SoldMileage
		{
			get { return _SoldMileage; }
			set { SetField(ref _SoldMileage, value); }
		}
	}
	/// <summary>
	/// Insurance policy details plus many quote fields. Most quote amounts, such as Deposit,
	/// MonthlyPremium, TotalRepayable and the cover entries, are strings; only Cost and Excess hold
	/// numbers directly, as nullable doubles.
	/// </summary>
	public class InsuranceData : BaseBindableObject
	{
		private DateTime? _RenewalDate;
		public DateTime? RenewalDate
		{
			get { return _RenewalDate; }
			set
			{
				SetField(ref _RenewalDate, value);
			}
		}
		string _Provider = "";
		public string Provider
		{
			get { return _Provider; }
			set
			{
				SetField(ref _Provider, value);
			}
		}
		string _PolicyNo = "";
		public string PolicyNo
		{
			get { return _PolicyNo; }
			set
			{
				SetField(ref _PolicyNo, value);
			}
		}
		string _ContactNo = "";
		public string ContactNo
		{
			get { return _ContactNo; }
			set
			{
				SetField(ref _ContactNo, value);
			}
		}
		double? _Cost;
		public double? Cost
		{
			get { return _Cost; }
			set
			{
				SetField(ref _Cost, value);
			}
		}
		double? _Excess;
		public double? Excess
		{
			get { return _Excess; }
			set
			{
				SetField(ref _Excess, value);
			}
		}
		string _NoClaimsBonus = "";
		public string NoClaimsBonus
		{
			get { return _NoClaimsBonus; }
			set
			{
				SetField(ref _NoClaimsBonus, value);
			}
		}
		string _ProviderUrl = "";
		public string ProviderUrl
		{
			get { return _ProviderUrl; }
			set
			{
				SetField(ref _ProviderUrl, value);
			}
		}
		string _InsuranceOdometerAtPolicyStart = "";
		public string InsuranceOdometerAtPolicyStart
		{
			get { return _InsuranceOdometerAtPolicyStart; }
			set
			{
				SetField(ref _InsuranceOdometerAtPolicyStart, value);
			}
		}
		string _InsuranceOdometerLimit = "";
		public string InsuranceOdometerLimit
		{
			get { return _InsuranceOdometerLimit; }
			set
			{
				SetField(ref _InsuranceOdometerLimit, value);
			}
		}

		/// <summary>
		/// Fields with the Confused prefix start at false, empty text, or -1 for the integers
		/// further down, so a new object already holds defined values for all of them.
		/// </summary>
		bool _ConfusedIsMemberQuote = false;
		public bool ConfusedIsMemberQuote
		{
			get { return _ConfusedIsMemberQuote; }
			set
			{
				SetField(ref _ConfusedIsMemberQuote , value);
			}
		}

		bool _ConfusedIsGuestQuote = false;
		public bool ConfusedIsGuestQuote
		{
			get { return _ConfusedIsGuestQuote; }
			set
			{
				SetField(ref _ConfusedIsGuestQuote , value);
			}
		}

		string _ConfusedEmailAddress = "";
		public string ConfusedEmailAddress
		{
			get { return _ConfusedEmailAddress; }
			set
			{
				SetField(ref _ConfusedEmailAddress , value);
			}
		}

		string _ConfusedQuoteLow = "";
		public string ConfusedQuoteLow
		{
			get { return _ConfusedQuoteLow; }
			set
			{
				SetField(ref _ConfusedQuoteLow , value);
			}
		}

		string _ConfusedQuoteHigh = "";
		public string ConfusedQuoteHigh
		{
			get { return _ConfusedQuoteHigh; }
			set
			{
				SetField(ref _ConfusedQuoteHigh , value);
			}
		}

		/// <summary>
		/// QuickQuoteUrl through WindscreenCover have no initialiser, so unlike the text fields
		/// above they are null until assigned.
		/// </summary>
		string _QuickQuoteUrl;
		public string QuickQuoteUrl
		{
			get { return _QuickQuoteUrl; }
			set
			{
				SetField(ref _QuickQuoteUrl , value);
			}
		}

		/// <summary>
		/// Starts at 1 rather than 0, so a new object already carries that version value before
		/// anything is assigned.
		/// </summary>
		int _VendorVersion = 1;
		public int VendorVersion
		{
			get { return _VendorVersion; }
			set
			{
				SetField(ref _VendorVersion , value);
			}
		}

		string _VendorName;
		public string VendorName
		{
			get { return _VendorName; }
			set
			{
				SetField(ref _VendorName , value);
			}
		}

		string _BrandName;
		public string BrandName
		{
			get { return _BrandName; }
			set
			{
				SetField(ref _BrandName , value);
			}
		}

		string _Deposit;
		public string Deposit
		{
			get { return _Deposit; }
			set
			{
				SetField(ref _Deposit , value);
			}
		}

		string _MonthlyPremium;
		public string MonthlyPremium
		{
			get { return _MonthlyPremium; }
			set
			{
				SetField(ref _MonthlyPremium , value);
			}
		}

		string _NumberOfPayments;
		public string NumberOfPayments
		{
			get { return _NumberOfPayments; }
			set
			{
				SetField(ref _NumberOfPayments , value);
			}
		}

		string _TotalRepayable;
		public string TotalRepayable
		{
			get { return _TotalRepayable; }
			set
			{
				SetField(ref _TotalRepayable , value);
			}
		}

		string _TotalExcess;
		public string TotalExcess
		{
			get { return _TotalExcess; }
			set
			{
				SetField(ref _TotalExcess , value);
			}
		}

		string _LegalCover;
		public string LegalCover
		{
			get { return _LegalCover; }
			set
			{
				SetField(ref _LegalCover , value);
			}
		}

		string _BreakdownCover;
		public string BreakdownCover
		{
			get { return _BreakdownCover; }
			set
			{
				SetField(ref _BreakdownCover , value);
			}
		}

		string _CourtesyCover;
		public string CourtesyCover
		{
			get { return _CourtesyCover; }
			set
			{
				SetField(ref _CourtesyCover , value);
			}
		}

		string _WindscreenCover;
		public string WindscreenCover
		{
			get { return _WindscreenCover; }
			set
			{
				SetField(ref _WindscreenCover , value);
			}
		}

		int _DefactoRating = 0;
		public int DefactoRating
		{
			get { return _DefactoRating; }
			set
			{
				SetField(ref _DefactoRating , value);
			}
		}

		/// <summary>
		/// ConfusedAge, ConfusedMileage and ConfusedNCB start at -1, while DefactoRating and
		/// ConfidenceLevel start at 0. For these three, a stored 0 can therefore be told apart from
		/// the untouched default.
		/// </summary>
		int _ConfusedAge = -1;
		public int ConfusedAge
		{
			get { return _ConfusedAge; }
			set
			{
				SetField(ref _ConfusedAge , value);
			}
		}

		int _ConfusedMileage = -1;
		public int ConfusedMileage
		{
			get { return _ConfusedMileage; }
			set
			{
				SetField(ref _ConfusedMileage , value);
			}
		}

		int _ConfusedNCB = -1;
		public int ConfusedNCB
		{
			get { return _ConfusedNCB; }
			set
			{
				SetField(ref _ConfusedNCB , value);
			}
		}

		bool _ConfusedNCBProtected = false;
		public bool ConfusedNCBProtected
		{
			get { return _ConfusedNCBProtected; }
			set
			{
				SetField(ref _ConfusedNCBProtected , value);
			}
		}

		/// <summary>
		/// ConfusedLocation and AveragePremium go back to empty-string defaults, unlike the
		/// null-initialised block above.
		/// </summary>
		string _ConfusedLocation = "";
		public string ConfusedLocation
		{
			get { return _ConfusedLocation; }
			set
			{
				SetField(ref _ConfusedLocation , value);
			}
		}

		int _ConfidenceLevel = 0;
		public int ConfidenceLevel
		{
			get { return _ConfidenceLevel; }
			set
			{
				SetField(ref _ConfidenceLevel , value);
			}
		}

		string _AveragePremium = "";
		public string AveragePremium
		{
			get { return _AveragePremium; }
			set
			{
				SetField(ref _AveragePremium , value);
			}
		}
	}
}
