/*
 * Sends fixed analytics events with no parameters. Each static method looks up the platform
 * IAnalytics implementation through Xamarin.Forms DependencyService at call time and passes one
 * event name from AnalyticsConstants to TrackEvent. No state is kept between calls, and the
 * methods can be called in any order.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Version.Plugin;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor
{
	public class AnalyticsManager
	{
		private static AnalyticsManager instance = null;

		/// <summary>
		/// The constructor is private, so the class is not created from outside and callers use the
		/// static methods directly.
		/// </summary>
		private AnalyticsManager()
		{
			
		}

		public static void SendEarlyHoursAlertEvent()
		{
			// The service is looked up again on every call rather than cached. It therefore
			// depends on a platform registration being in place at the time of the call.
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.EARLY_HOURS_EVENT);
		}

		public static void SendShareClickedEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.SHARE_CLICKED_EVENT);
		}

		public static void SendShareSentEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.SHARE_SENT_EVENT);
		}

		public static void SendPDFViewClickedEvent()
        {
            IAnalytics analytics = DependencyService.Get<IAnalytics>();
            analytics.TrackEvent(AnalyticsConstants.PDF_VIEW_CLICKED_EVENT);
        }

		public static void SendPDFWaitClickedEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_WAIT_CLICKED_EVENT);
		}

		public static void SendPDFNextToastEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_NEXT_TOAST_EVENT);
		}

		public static void SendPDFDownloadClickedEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOAD_CLICKED_EVENT);
		}

		public static void SendPDFDownloadCompleteEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOAD_COMPLETE_EVENT);
		}

		public static void SendPDFDownloadErrorEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOAD_ERROR_EVENT);
		}

		/// <summary>
		/// The app and guest completion toasts are reported under separate event names.
		/// </summary>
		public static void SendPDFDownloadingCompleteToastAppEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOADING_COMPLETE_TOAST_APP_EVENT);
		}

		public static void SendPDFDownloadingCompleteToastGuestEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOADING_COMPLETE_TOAST_GUEST_EVENT);
		}

		/// <summary>
		/// Unlike its neighbours this method has no Event suffix, but it works the same way,
		/// sending PDF_DOWNLOADING_FILE_OPEN_ERROR_EVENT.
		/// </summary>
		public static void SendPDFDownloadingFileOpenError()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_DOWNLOADING_FILE_OPEN_ERROR_EVENT);
		}

		public static void SendPDFCompleteEvent()
		{
			IAnalytics analytics = DependencyService.Get<IAnalytics>();
			analytics.TrackEvent(AnalyticsConstants.PDF_COMPLETE_EVENT);
		}
    }
}
