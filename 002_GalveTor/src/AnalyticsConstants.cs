/*
 * Holds the string names that the app passes to its analytics service: event names in the first
 * region and parameter keys in the second. AnalyticsManager sends several of the event names by
 * handing the string straight to IAnalytics.TrackEvent. The fields are grouped by feature:
 * registration lookups, vehicle reports, MOT and VED results, sharing, PDF viewing and download,
 * registration validation, adverts and business contact. Each field is a static string, so the
 * text itself is what reaches the analytics service, not the field name.
 */
namespace GalveTor
{
   public class AnalyticsConstants
   {
		#region Events
		/// <summary>
		/// Sent by AnalyticsManager.SendEarlyHoursAlertEvent.
		/// </summary>
		public static string EARLY_HOURS_EVENT = "EarlyHours";

		public static string USER = "User";
		public static string HOMEPAGE_VISITOR = "HomePage_Visitor";

		/// <summary>
		/// Lookups are counted under three separate names, app, guest and failed, rather than under
		/// one name with a parameter.
		/// </summary>
		public static string REGISTRATION_LOOKUP_APP_EVENT = "RegistrationLookupApp";
		public static string REGISTRATION_LOOKUP_GUEST_EVENT = "RegistrationLookupGuest";
		public static string REGISTRATION_LOOKUP_FAIL_EVENT = "RegistrationLookupFail";

		/// <summary>
		/// The string value carries a MOT suffix that the field name does not, so searching the
		/// analytics data needs the value, not the field name.
		/// </summary>
		public static string VEHICLE_INSPECTION_REPORT_EVENT = "VehicleInspectionReportMOT";
		public static string VEHICLE_INSPECTION_REPORT_NCAP_EVENT = "VehicleInspectionReportNcap";
		public static string VEHICLE_INSPECTION_REPORT_VED_EVENT = "VehicleInspectionReportVedLicence";
		public static string FULL_VEHICLE_CHECK_REPORT_EVENT = "FullVehicleCheckReport";
		public static string MOT_HISTORY_REPORT_EVENT = "MotHistoryReport";
		public static string MOT_PASS_EVENT = "MotPass";
		public static string MOT_FAIL_EVENT = "MotFail";
		public static string MOT_RFR_EVENT = "MotRFR";
		public static string MOT_ADVISORIES_EVENT = "MotAdvisories";
		public static string MOT_NEXT_TEST_EVENT = "MotNextTest";
		public static string VED_TOP_UP_REPORT_EVENT = "VedTopUpReport";
		public static string VED_HISTORY_EVENT = "VedHistory";
		public static string VED_DETERMINATION_REPORT_EVENT = "VedDeterminationReport";
		public static string VED_RATE_EVENT = "VedRate";

		/// <summary>
		/// Clicked and sent are separate events, so the gap between the two counts shows shares
		/// that were opened but not completed.
		/// </summary>
		public static string SHARE_CLICKED_EVENT = "Share_Clicked";
		public static string SHARE_SENT_EVENT = "Share_Sent";

		/// <summary>
		/// The view, wait and next-toast names are each sent by a matching AnalyticsManager method.
		/// </summary>
		public static string PDF_VIEW_CLICKED_EVENT = "PDF_View_Clicked";
		public static string PDF_WAIT_CLICKED_EVENT = "PDF_Wait_Clicked";
		public static string PDF_NEXT_TOAST_EVENT = "PDF_NEXT_Toast";

		/// <summary>
		/// The download names record the click, the success, the error and the two completion
		/// toasts separately, one name each.
		/// </summary>
		public static string PDF_DOWNLOAD_CLICKED_EVENT = "PDF_Download_Clicked";
		public static string PDF_DOWNLOAD_COMPLETE_EVENT = "PDF_Download_Complete";
		public static string PDF_DOWNLOAD_ERROR_EVENT = "PDF_Download_Error";
		public static string PDF_DOWNLOADING_COMPLETE_TOAST_APP_EVENT = "PDF_Downloading_Complete_Toast_App";
		public static string PDF_DOWNLOADING_COMPLETE_TOAST_GUEST_EVENT = "PDF_Downloading_Complete_Toast_Guest";
		/// <summary>
		/// The field name says file open error but the value reads Downloading_Complete_File_Error;
		/// the value is what is sent.
		/// </summary>
		public static string PDF_DOWNLOADING_FILE_OPEN_ERROR_EVENT = "PDF_Downloading_Complete_File_Error";

		public static string PDF_COMPLETE_EVENT = "PDF_Complete";

		public static string VEHICLE_CHECK_EVENT = "VehicleCheck";

		public static string UK_ONLY_EVENT = "UKOnly";
		public static string INVALID_REG_EVENT = "InvalidReg";
		public static string PLATE_CHANGE_EVENT = "PlateChange";
		public static string NOT_VALID_REG_EVENT = "NotValidReg";
		public static string INVALID_VIN_EVENT = "InvalidVin";

		public static string AD_VIEW_EVENT = "AD_View";
		public static string AD_VIEW_BEGIN_EVENT = "AD_View_Begin";
		public static string AD_VIEW_FINISHED_EVENT = "AD_View_Finished";
		public static string AD_VIEW_CANCELLED_EVENT = "AD_View_Cancelled";
		/// <summary>
		/// AD_REASON sits next to AD_REASON_USER_CLOSED and AD_REASON_SERVER_CLOSED, which read as
		/// values rather than event names.
		/// </summary>
		public static string AD_REASON = "AD_Reason";
		public static string AD_REASON_USER_CLOSED = "User_Closed";
		public static string AD_REASON_SERVER_CLOSED = "Server_Closed";
		public static string EXTERNAL_LINK_CLICKED_EVENT = "External_Link_Clicked";
		public static string BUSINESS_CARE_CONTACT_EVENT = "BusinessCareContact";
		/// <summary>
		/// BUSINESS_CARE_TYPE_CALL and BUSINESS_CARE_TYPE_EMAIL read as the values kept next to
		/// BUSINESS_CARE_TYPE.
		/// </summary>
		public static string BUSINESS_CARE_TYPE = "BusinessCare_Type";
		public static string BUSINESS_CARE_TYPE_CALL = "Call";
		public static string BUSINESS_CARE_TYPE_EMAIL = "Email";
		#endregion

		#region Parameters
		/// <summary>
		/// These strings are keys for values attached to an event. Editing one changes the key that
		/// is sent, while code that uses the field compiles unchanged.
		/// </summary>
		public static string HUB_INFO_TEXT = "hubInfoText";
		public static string REGISTRATION_LOOKUP = "RegistrationLookup";
		public static string REGISTRATION_RESULT = "RegistrationResult";
		public static string ACTIVITY_LOG_TITLE = "ActivityLogTitle";
		public static string MOT_STATUS = "Status";
		public static string ADVISORIES_AMOUNT = "Advisories_Amount";
		public static string MOT_PASS_DAYS = "MOT_Pass_Days";
		public static string MOT_FAIL_DAYS = "MOT_Fail_Days";
		public static string VED_TAX_STATUS = "VED_Tax_Status";
		/// <summary>
		/// The field is VED_RATE but the value is "VEC_Rate"; the value is what is sent.
		/// </summary>
		public static string VED_RATE = "VEC_Rate";
		public static string IS_VIN = "Vehicle_Is_VIN";
		public static string ISO_COUNTRY_CODE = "CountryIso";
		#endregion
	}
}
