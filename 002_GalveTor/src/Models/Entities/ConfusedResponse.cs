/*
 * Carries a quote reply from the server in bindable properties on top of the inherited response
 * fields. All but one property have no JsonProperty attribute and bind to JSON keys by their own
 * names; the push-quotes flag is the exception. The quote, premium and cover values are kept as
 * strings exactly as sent, so any arithmetic or comparison needs the caller to parse them first.
 */
using System;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class ConfusedResponse : BaseServerResponse
	{
		public ConfusedResponse()
		{
		}

		private string _QuoteHigh;

		public string QuoteHigh
		{
			get { return _QuoteHigh; }
			set { SetField(ref _QuoteHigh, value); }
		}

		private string _QuoteLow;

		public string QuoteLow
		{
			get { return _QuoteLow; }
			set { SetField(ref _QuoteLow, value); }
		}

		/// <summary>
		/// Cached and Customer are plain bools, so they read false whenever the reply omits them.
		/// </summary>
		private bool _Cached;

		public bool Cached
		{
			get { return _Cached; }
			set { SetField(ref _Cached, value); }
		}

		/// <summary>
		/// Received is a non-nullable DateTime, so a reply without this key leaves it at
		/// DateTime.MinValue rather than null.
		/// </summary>
		private DateTime _Received;

		public DateTime Received
		{
			get { return _Received; }
			set { SetField(ref _Received, value); }
		}

		private bool _Customer;

		public bool Customer
		{
			get { return _Customer; }
			set { SetField(ref _Customer, value); }
		}

		private string _QuickQuoteUrl;

		public string QuickQuoteUrl
		{
			get { return _QuickQuoteUrl; }
			set { SetField(ref _QuickQuoteUrl, value); }
		}

		private string _VendorName;

		public string VendorName
		{
			get { return _VendorName; }
			set { SetField(ref _VendorName, value); }
		}

		/// <summary>
		/// The initializer makes 1 the value when the JSON omits VendorVersion, since
		/// deserialization only overwrites keys that are present.
		/// </summary>
		private int _VendorVersion = 1;

		public int VendorVersion
		{
			get { return _VendorVersion; }
			set { SetField(ref _VendorVersion, value); }
		}

		private string _BrandName;

		public string BrandName
		{
			get { return _BrandName; }
			set { SetField(ref _BrandName, value); }
		}

		private string _Deposit;

		public string Deposit
		{
			get { return _Deposit; }
			set { SetField(ref _Deposit, value); }
		}

		private string _MonthlyPremium;

		public string MonthlyPremium
		{
			get { return _MonthlyPremium; }
			set { SetField(ref _MonthlyPremium, value); }
		}

		private string _NumberOfPayments;

		public string NumberOfPayments
		{
			get { return _NumberOfPayments; }
			set { SetField(ref _NumberOfPayments, value); }
		}

		private string _TotalRepayable;

		public string TotalRepayable
		{
			get { return _TotalRepayable; }
			set { SetField(ref _TotalRepayable, value); }
		}

		private string _TotalExcess;

		public string TotalExcess
		{
			get { return _TotalExcess; }
			set { SetField(ref _TotalExcess, value); }
		}

		private string _LegalCover;

		public string LegalCover
		{
			get { return _LegalCover; }
			set { SetField(ref _LegalCover, value); }
		}

		private string _BreakdownCover;

		public string BreakdownCover
		{
			get { return _BreakdownCover; }
			set { SetField(ref _BreakdownCover, value); }
		}

		private string _CourtesyCover;

		public string CourtesyCover
		{
			get { return _CourtesyCover; }
			set { SetField(ref _CourtesyCover, value); }
		}

		private string _WindscreenCover;

		public string WindscreenCover
		{
			get { return _WindscreenCover; }
			set { SetField(ref _WindscreenCover, value); }
		}

		/// <summary>
		/// As a plain int, a missing key leaves 0, which cannot be told apart from a 0 the server
		/// sent; the same holds for ConfidenceLevel below.
		/// </summary>
		private int _DefactoRating;

		public int DefactoRating
		{
			get { return _DefactoRating; }
			set { SetField(ref _DefactoRating, value); }
		}

		private int _ConfidenceLevel;
		public int ConfidenceLevel
		{
			get { return _ConfidenceLevel; }
			set { SetField(ref _ConfidenceLevel, value); }
		}

		private string _QuoteAverage;
		public string QuoteAverage
		{
			get { return _QuoteAverage; }
			set { SetField(ref _QuoteAverage, value); }
		}

		private bool _ConfusedPushQuotesEnabled;

		/// <summary>
		/// The JSON key differs from the property name: the server's ConfusedShoveQuotesEnabled
		/// lands in ConfusedPushQuotesEnabled, which stays false when the key is absent.
		/// </summary>
		[JsonProperty(PropertyName = "ConfusedShoveQuotesEnabled")]
		public bool ConfusedPushQuotesEnabled
		{
			get { return _ConfusedPushQuotesEnabled; }
			set { SetField(ref _ConfusedPushQuotesEnabled, value); }
		}

	}
}
