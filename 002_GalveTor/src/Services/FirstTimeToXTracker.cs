/*
 * Sends an analytics event the first time each named action happens, tagged with how long after
 * first launch it happened. A per-action boolean in local storage records that the event was sent,
 * so later calls for that action do nothing. Elapsed time is computed from a stored first-launch
 * value and mapped by GetBucket to one of the fixed labels below. The storage service is resolved
 * from the Ninject kernel when the tracker is constructed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ninject;

namespace GalveTor.Services
{
    public class FirstTimeToXTracker
    {
        private ILocalStorageService localStorageService;

        /// <summary>
        /// These labels become part of the analytics "Action" value, appended after the action
        /// name.
        /// </summary>
        private const string WITHIN_FIRST_HOUR = "Within First Hour";
        private const string ONE_TO_SIX_HOURS = "1 to 6 Hours";
        private const string SIX_TO_TWENTY_FOUR_HOURS = "6 to 24 Hours";
        private const string ONE_TO_TWO_DAYS = "1 to 2 Days";
        private const string THREE_TO_FIVE_DAYS = "3 to 5 Days";
        private const string SIX_TO_SEVEN_DAYS = "6 to 7 Days";
        private const string ONE_TO_TWO_WEEKS = "1 to 2 Weeks";
        private const string THREE_TO_FOUR_WEEKS = "3 to 4 Weeks";
        private const string FIVE_TO_EIGHT_WEEKS = "5 to 8 Weeks";
        private const string ONE_TO_THREE_MONTHS = "1 to 3 Months";
        private const string FOUR_TO_SIX_MONTHS = "4 to 6 Months";
        private const string SEVEN_TO_TWELVE_MONTHS = "7 to 12 Months";
        private const string OVER_A_YEAR = "Over a Year";

        public FirstTimeToXTracker()
        {
            localStorageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
        }

        public void RegisterEvent(string eventName, String action, [CallerMemberName] string memberName = "")
        {
            // The flag key is the prefix plus the action, so each action gets its own once-only
            // flag.
            bool? alreadyRegisteredEvent = localStorageService.getValueAsBoolean(Constants.STORAGE_KEY_FIRST_TO_X_PREFIX + action, false);

            // A missing flag (null) and a stored false both mean the event has not been sent yet.
            if (!alreadyRegisteredEvent.HasValue || (alreadyRegisteredEvent.HasValue && !alreadyRegisteredEvent.Value))
            {
                TimeSpan timeSinceFirstInstalled = GetTimeSinceFirstInstall();
                string bucket = GetBucket(timeSinceFirstInstalled);

                // For example, action "Save" three hours after first launch gives "Save - 1 to 6
                // Hours".
                string actionPlusBucket = action + " - " + bucket;

                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("Action", actionPlusBucket);
                AnalyticsManager.RegisterEvent(this, eventName, dictionary);
                // The flag is stored only after the analytics call returns. If that call throws,
                // the flag is not set and the next call tries again.
                localStorageService.storeBoolean(Constants.STORAGE_KEY_FIRST_TO_X_PREFIX + action, true);
            }
        }

        /// <summary>
        /// Thresholds are tested in ascending order and the first match wins; each upper bound is
        /// exclusive. For example, 36 hours is 1.5 TotalDays and gives "1 to 2 Days", while exactly
        /// 7 days skips "&lt; 7" and gives "1 to 2 Weeks". Any negative span, including
        /// TimeSpan.MinValue, gives "Within First Hour".
        /// </summary>
        private string GetBucket(TimeSpan timeSinceFirstInstalled)
        {
            if (timeSinceFirstInstalled.TotalHours < 1) {
                return WITHIN_FIRST_HOUR;
            } 
            else if (timeSinceFirstInstalled.TotalHours < 6) {
                return ONE_TO_SIX_HOURS;
            } else if (timeSinceFirstInstalled.TotalDays < 1) {
                return SIX_TO_TWENTY_FOUR_HOURS;
            } else if (timeSinceFirstInstalled.TotalDays < 2) {
                return ONE_TO_TWO_DAYS;
            } else if (timeSinceFirstInstalled.TotalDays < 5) {
                return THREE_TO_FIVE_DAYS;
            } else if (timeSinceFirstInstalled.TotalDays < 7) {
                return SIX_TO_SEVEN_DAYS;
            } else if (timeSinceFirstInstalled.TotalDays < 14) {
                return ONE_TO_TWO_WEEKS;
            } else if (timeSinceFirstInstalled.TotalDays < 28) {
                return THREE_TO_FOUR_WEEKS;
            } else if (timeSinceFirstInstalled.TotalDays < 56) {
                return FIVE_TO_EIGHT_WEEKS;
            } else if (timeSinceFirstInstalled.TotalDays < 90) {
                return ONE_TO_THREE_MONTHS;
            } else if (timeSinceFirstInstalled.TotalDays < 180) {
                return FOUR_TO_SIX_MONTHS;
            } else if (timeSinceFirstInstalled.TotalDays < 365) {
                return SEVEN_TO_TWELVE_MONTHS;
            } else {
                return OVER_A_YEAR;
            } 
        }

        private TimeSpan GetTimeSinceFirstInstall()
        {
            // With no stored first-launch value, the method falls through and returns
            // TimeSpan.MinValue.
            string firstLaunchedTimeString = localStorageService.getValueAsString(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING, null);
            if (firstLaunchedTimeString != null)
            {
                long firstLauncedTimeInDotNetTicks;
                bool success = Int64.TryParse(firstLaunchedTimeString, out firstLauncedTimeInDotNetTicks);

                if(success) 
                {
                    long firstLaunchedTimeInMillisecondsEpoch = firstLauncedTimeInDotNetTicks;
                    // "Now" is DateTime ticks divided by TicksPerMillisecond, i.e. milliseconds
                    // since 0001-01-01 UTC. The stored number is subtracted as-is, so it must be
                    // in that same unit for the span to mean elapsed time.
                    long nowInMillisecondsEpoch = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
                    long diffInMs = nowInMillisecondsEpoch - firstLaunchedTimeInMillisecondsEpoch;
                    TimeSpan timeSinceFirstInstalled = TimeSpan.FromMilliseconds(diffInMs);

                    return timeSinceFirstInstalled;
                }
            }

            // Used for both a missing and an unparseable value, which GetBucket reports as "Within
            // First Hour".
            return TimeSpan.MinValue;
        }
    }
}
