/*
 * Holds a set of link strings read from JSON, each C# property bound by Newtonsoft.Json to a key
 * that is mostly the property's name prefixed with "appUrl", with a few keys that break that
 * pattern. The class has no logic of its own: a deserializer fills it and callers read single
 * properties. Any key absent from the JSON leaves its property null, so readers need to handle a
 * missing link. Unlike the response types beside it, it uses plain auto-properties rather than a
 * bindable base class.
 */
using Newtonsoft.Json;

namespace GalveTor.Models.Entities
{
	public class AppUrls
	{
		/// <summary>
		/// The public parameterless constructor lets Newtonsoft.Json create the object before it
		/// sets properties from the JSON keys.
		/// </summary>
		public AppUrls() { }
		/// <summary>
		/// The PropertyName string, not the C# name, is what the JSON must contain; changing this
		/// text stops the value being filled, while renaming only the property leaves
		/// deserialization unchanged.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlVsApi")]
		public string VsApi { get; set; }

		/// <summary>
		/// Like every property here, the value is stored exactly as received; nothing checks that
		/// it is a well-formed address.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlVsTheoryTest")]
		public string VsTheoryTest { get; set; }

		[JsonProperty(PropertyName = "appUrlVsLegal")]
		public string VsLegal { get; set; }

		[JsonProperty(PropertyName = "appUrlVsTos")]
		public string VsTos { get; set; }

		[JsonProperty(PropertyName = "appUrlVsTou")]
		public string VsTou { get; set; }

		[JsonProperty(PropertyName = "appUrlVsSalvageCheckDetails")]
		public string VsSalvageCheckDetails { get; set; }

		[JsonProperty(PropertyName = "appUrlVsPrivacy")]
		public string VsPrivacy { get; set; }

		[JsonProperty(PropertyName = "appUrlVsFacebook")]
		public string VsFacebook { get; set; }

		[JsonProperty(PropertyName = "appUrlVsTwitter")]
		public string VsTwitter { get; set; }

		[JsonProperty(PropertyName = "appUrlVsInstagram")]
		public string VsInstagram { get; set; }

		[JsonProperty(PropertyName = "appUrlVsGooglePlay")]
		public string VsGooglePlay { get; set; }

		/// <summary>
		/// Here the names part ways: the JSON key ends in DeepLink while the property ends in V2,
		/// so searching the code for one will not find the other.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlVsInitialReportSearchDeepLink")]
		public string VsInitialReportSearchV2 { get; set; }

		/// <summary>
		/// Same split as the search entry above: the key ends in DeepLink, the property in V2.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlVsInitialReportGarageDeepLink")]
		public string VsInitialReportGarageV2 { get; set; }

		[JsonProperty(PropertyName = "appUrlVsVehicleCheck")]
		public string VsVehicleCheck { get; set; }

		[JsonProperty(PropertyName = "appUrlVsGarageShare")]
		public string VsGarageShare { get; set; }

		[JsonProperty(PropertyName = "appUrlVsArchiveShare")]
		public string VsArchiveShare { get; set; }

		[JsonProperty(PropertyName = "appUrlVsVehicleShare")]
		public string VsVehicleShare { get; set; }

		[JsonProperty(PropertyName = "appUrlVsMotShare")]
		public string VsMotShare { get; set; }

		[JsonProperty(PropertyName = "appUrlVsReportShare")]
		public string VsReportShare { get; set; }

		[JsonProperty(PropertyName = "appUrlVsShareApp")]
		public string VsShareApp { get; set; }

		[JsonProperty(PropertyName = "appUrlVsEcologi")]
		public string VsEcologi { get; set; }

		/// <summary>
		/// From here on the property names carry no Vs part; most keys are still appUrl plus the
		/// property name, with the exceptions noted at the entries that differ.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlAskMid")]
		public string AskMid { get; set; }

		[JsonProperty(PropertyName = "appUrlDvlaVes")]
		public string DvlaVes { get; set; }

		[JsonProperty(PropertyName = "appUrlDvsaMotHistory")]
		public string DvsaMotHistory { get; set; }

		[JsonProperty(PropertyName = "appUrlDvlaTaxService")]
		public string DvlaTaxService { get; set; }

		/// <summary>
		/// The key contains ReportVehicleNoTax while the property is DvlaReportNoTax, so this key
		/// is not simply appUrl plus the property name.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlDvlaReportVehicleNoTax")]
		public string DvlaReportNoTax { get; set; }

		/// <summary>
		/// Same pattern as the entry above: the key has ReportVehicleNoMot, the property
		/// DvlaReportNoMot.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlDvlaReportVehicleNoMot")]
		public string DvlaReportNoMot { get; set; }

		[JsonProperty(PropertyName = "appUrlDvlaContact")]
		public string DvlaContact { get; set; }

		[JsonProperty(PropertyName = "appUrlDartfordCrossing")]
		public string DartfordCrossing { get; set; }

		[JsonProperty(PropertyName = "appUrlOgl")]
		public string Ogl { get; set; }

		[JsonProperty(PropertyName = "appUrlDvlaLicence")]
		public string DvlaLicence { get; set; }

		[JsonProperty(PropertyName = "appUrlHgvLevy")]
		public string HgvLevy { get; set; }

		[JsonProperty(PropertyName = "appUrlCleanAirZoneCheck")]
		public string CleanAirZoneCheck { get; set; }

		[JsonProperty(PropertyName = "appUrlAfGhostBikes")]
		public string AfGhostBikes { get; set; }

		[JsonProperty(PropertyName = "appUrlAfSportsBikeShop")]
		public string AfSportsBikeShop { get; set; }

		[JsonProperty(PropertyName = "appUrlAfOpie")]
		public string AfOpie { get; set; }

		[JsonProperty(PropertyName = "appUrlAfOpieUtm")]
		public string AfOpieUtm { get; set; }

		[JsonProperty(PropertyName = "appUrlAfEuro")]
		public string AfEuro { get; set; }

		[JsonProperty(PropertyName = "appUrlAfGsf")]
		public string AfGsf { get; set; }

		[JsonProperty(PropertyName = "appUrlAfRac")]
		public string AfRac { get; set; }

		[JsonProperty(PropertyName = "appUrlAfTheAA")]
		public string AfTheAA { get; set; }

		[JsonProperty(PropertyName = "appUrlAfWbac")]
		public string AfWbac { get; set; }

		[JsonProperty(PropertyName = "appUrlAfTyresNet")]
		public string AfTyresNet { get; set; }

		[JsonProperty(PropertyName = "appUrlAfProtyre")]
		public string AfProtyre { get; set; }

		/// <summary>
		/// This key lacks the Af part that the property name has, so it breaks the prefix pattern
		/// of its neighbours.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlWcfmc")]
		public string AfWcfmc { get; set; }

		[JsonProperty(PropertyName = "appUrlAfNextbase")]
		public string AfNextbase { get; set; }

		[JsonProperty(PropertyName = "appUrlAfFinestCarMats")]
		public string AfFinestCarMats { get; set; }

		[JsonProperty(PropertyName = "appUrlAfCarlyOBD")]
		public string AfCarlyOBD { get; set; }

		[JsonProperty(PropertyName = "appUrlAfNationalTyresAndAutoCare")]
		public string AfNationalTyresAndAutoCare { get; set; }

		[JsonProperty(PropertyName = "appUrlAfTyreShopper")]
		public string AfTyreShopper { get; set; }

		[JsonProperty(PropertyName = "appUrlAfCarmoolaFinance")]
		public string AfCarmoolaFinance { get; set; }

		[JsonProperty(PropertyName = "appUrlAfCarmoolaReFinance")]
		public string AfCarmoolaReFinance { get; set; }

		[JsonProperty(PropertyName = "appUrlTflChargeChecker")]
		public string TflChargeChecker { get; set; }

		[JsonProperty(PropertyName = "appUrlTflChargePayment")]
		public string TflChargePayment { get; set; }

		[JsonProperty(PropertyName = "appUrlTflUlezVrmChecker")]
		public string TflUlezVrmChecker { get; set; }

		[JsonProperty(PropertyName = "appUrlPolicePncCodesWiki")]
		public string PolicePncCodesWiki { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedUserReferral")]
		public string ConfusedUserReferral { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedGuestReferral")]
		public string ConfusedGuestReferral { get; set; }

		/// <summary>
		/// Code reads this value through the name ConfusefFaqs while the JSON key is
		/// appUrlConfusedFaqs; only the attribute links the two.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlConfusedFaqs")]
		public string ConfusefFaqs { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedTsAndCs")]
		public string ConfusedTsAndCs { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedPrivacy")]
		public string ConfusedPrivacy { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedContact")]
		public string ConfusedContact { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedFinance")]
		public string ConfusedFinance { get; set; }

		[JsonProperty(PropertyName = "appUrlConfusedSavingsAssistant")]
		public string ConfusedSavingsAssistant { get; set; }

		/// <summary>
		/// Last entry; a new link needs its own property and JsonProperty key added here before it
		/// can be read from the JSON.
		/// </summary>
		[JsonProperty(PropertyName = "appUrlTempcover")]
		public string Tempcover { get; set; }
	}
}
