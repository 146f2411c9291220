/*
 * Holds shared settings and error texts for the purchase client, plus an extension that flattens
 * an exception chain into one string for logging.
 */
using System;

namespace Calrira.Common
{
    internal class Constants
    {

        
        /// <summary>
        ///  Base Url for Calrira Connected Service Purchase endpoints
        /// </summary>
        public static string CalriraServerBaseUrl { get { return "https://api.live.purchase-service.example/api/bcs"; } }

        /// <summary>
        /// Counts total sends, not extra tries: Post in BCSApiClient loops while ++attempt &lt; 2,
        /// so a transient error leads to at most two sends, each followed by a wait taken from
        /// retryWaitPeriods.
        /// </summary>
        public static int NETWORK_RETRIES_MAX { get { return 2; } }

        public static int NETWORK_RETRIES_DELAY_MS { get { return 200; } }

        /// <summary>
        /// Applied to the HTTP client's Timeout by the BCSApiClient constructor.
        /// </summary>
        public static int NETWORK_TIMEOUT_SECONDS { get { return 30; } }

        public static string PURCHASE_PRODUCT_GENERAL_ERROR = "Failed to initiate purchase";
        public static string RESTORE_PURCHASES_GENERAL_ERROR = "Failed restoring purchases";
        public static string PURCHASEABLE_PRODUCTS_GENERAL_ERROR = "Failed to get purchasable product information";
        public static string PENDING_PURCHASE_GENERAL_ERROR = "Failed to get pending purchases";
        public static string PENDING_PURCHASE_TERMINATION_ERROR = "Failed to terminate pending purchases";
        public static string START_GENERAL_ERROR = "Failed starting calrira";
        public static string REFRESH_PURCHASE_TOKENS_GENERAL_ERROR = "Failed to refresh purchase tokens";
        public static string PURCHASES_GENERAL_ERROR = "Failed getting purchases from cache";
        public static string GOOGLE_PLAY_CONNECTION_ERROR = "Failed to connect to Google Play";

        public static string STORAGE_TOKEN_UNIQUE_INSTALL_ID = "INSTALL_ID";
    }

    static class ExceptionExtensions
    {
        /// <summary>
        /// Walks InnerException until it is null, numbering each level from 0: an exception
        /// wrapping one inner exception yields blocks headed 'Exception 0' and 'Exception 1', each
        /// with its type, message and stack trace.
        /// </summary>
        public static string DumpException(this Exception e)
        {
            int level = 0;
            string s = string.Format("\nException {0}: Type:{1}, Message:{2}, StackTrace:{3}", level++, e.GetType(), e.Message, e.StackTrace);
            for (var innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                s += string.Format("\n\nException {0}: Type:{1}, Message:{2}, StackTrace:{3}", level++, innerException.GetType(), innerException.Message, innerException.StackTrace);
            }
            return s;
        }
    }
}
