/*
 * Utility helpers used around the app. One group works on values: null-tolerant length and year
 * parsing, a minimum over longs, nullable dates as ticks, email shape checks, and UK number plate
 * spacing. Another opens a URL in the browser, offering to copy it to the clipboard if launching
 * fails. DisplayPage and DisplayPopup each guard navigation with their own one-slot semaphore so
 * that the same page or popup type is not stacked twice. CalcMotDueDate picks an MOT due date from
 * stored, estimated and recorded expiry dates.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using GalveTor.Services;

namespace GalveTor
{
    public static class Utility
    {
        public static int GetLengthSafely(string s)
        {
            if (s == null)
            {
                return 0;
            }

            return s.Length;
        }

        /// <summary>
        /// Null or unparseable input yields long.MaxValue. The reset inside the failure branch is
        /// needed because TryParse sets result to 0 when it fails, which would otherwise overwrite
        /// the initial MaxValue.
        /// </summary>
        public static long SafeParseYear(string year)
        {
            var result = long.MaxValue;
            if (year != null)
            {
                if (!long.TryParse(year, out result))
                {
                    result = long.MaxValue;
                }
            }

            return result;
        }

        /// <summary>
        /// An empty array returns long.MaxValue. SafeParseYear and AsLong also return MaxValue for
        /// missing input, so their results can be fed here without a missing value being picked
        /// over a real one.
        /// </summary>
        public static long Min(long[] longs)
        {
            var min = long.MaxValue;
            foreach (long l in longs)
            {
                if (l < min)
                {
                    min = l;
                }
            }

            return min;
        }

        public static long AsLong(DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return long.MaxValue;
            }

            return dt.Value.Ticks;
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                return Regex.IsMatch(email,
                    @"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$",
                    RegexOptions.IgnoreCase);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// A null URL does nothing at all, not even the analytics event or the log entry.
        /// </summary>
        public static async Task ViewURL(string url, bool displayToast = false)
        {
            if (url != null)
            {
                AnalyticsManager.RegisterEvent(typeof(Utility), Constants.ANALYTIC_EVENT_VIEW_URL,
                    new System.Collections.Generic.Dictionary<string, string> {{"URL", url}});
                Logger.Log(url);

                // The method shows no toast itself. When displayToast is set, it only waits half a
                // second before launching.
                if (displayToast)
                {
                    await Task.Delay(500);
                }

                try
                {
                    // new Uri throws on a malformed string, so a bad URL reaches the catch block
                    // and gets the same copy prompt as a browser that cannot open it.
                    if (await Launcher.CanOpenAsync(new Uri(url)))
                    {
                        await Launcher.OpenAsync(new Uri(url));
                    }
                    else if (GalveTorApp.GetCurrentPage() != null)
                    {
                        // The prompt is posted to the main thread and not awaited, so ViewURL
                        // returns before the user answers. The URL is copied only when the popup
                        // returns true.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
                                "Web browser unable to launch.  Use the button to copy the URL and then paste in to a browser",
                                "Copy URL", "Cancel"))
                            {
                                Clipboard.SetTextAsync(url);
                            }
                        });
                    }
                }
                catch (Exception)
                {
                    if (GalveTorApp.GetCurrentPage() != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor",
                                "Web browser unable to launch.  Use the button to copy the URL and then paste in to a browser",
                                "Copy URL", "Cancel"))
                            {
                                Clipboard.SetTextAsync(url);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Allows one DisplayPage call at a time, so the duplicate check and the page creation for
        /// one call finish before the next call checks the stack.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim DisplayPageSemaphore = new System.Threading.SemaphoreSlim(1,1);

        // Useful when the flow through a feature is going to be based on a tree of pages.  This prevents the same page from being multiple times endless
        // as the parent pages each initiate the creation of a new child which then itself creates a new child of the same parent once again.
        internal static async Task DisplayPage(Xamarin.Forms.Page callingPage, Type targetPageType,
            string showPageEventAnalytic, Func<Task> createPageAction)
        {
            await DisplayPageSemaphore.WaitAsync();

            // A null callingPage or Navigation leaves the stack null, and the call is skipped
            // below.
            var callingNav = callingPage?.Navigation;
            var stack = callingNav?.NavigationStack;

            try
            {
                var topPage = Application.Current.MainPage.GetType();
                var eq1 = targetPageType.Equals(topPage);

                var eq2 = stack != null && stack.Count > 0 && stack[stack.Count - 1].GetType().Equals(targetPageType);
                // The call is skipped in three cases: the target type is the application's
                // MainPage type, the stack is null, or the last page on the caller's navigation
                // stack already has the target type. The semaphore is still released by the
                // finally block after this early return.
                if (eq1 || stack == null || eq2)
                {
                    Logger.Log(typeof(Utility),
                        $"DisplayPage type:{targetPageType.Name} ignored - already present on stack or stack null:{stack == null}");
                    return;
                }

                AnalyticsManager.RegisterEvent(typeof(Utility), Constants.ANALYTIC_EVENT_SHOW_PAGE,
                    new System.Collections.Generic.Dictionary<string, string> {{"Page", showPageEventAnalytic}});
                // Awaited inside the lock, so any navigation the action performs is on the stack
                // before another caller can check it.
                await createPageAction.Invoke();
            }
            catch (Exception e)
            {
                // Exceptions are logged to analytics with stack details and then swallowed. A
                // StackSize of -1 means the stack was null.
                var stackSize = -1;
                if (stack != null)
                {
                    stackSize = stack.Count;
                }

                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_NAVIGATION, typeof(Utility), e,
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"StackIsNull", (stack == null).ToString()},
                        {"StackSize", stackSize.ToString()},
                        {"Source", callingPage.GetType().Name},
                        {"TargetPageType", targetPageType.Name}
                    });
            }

            finally
            {
                DisplayPageSemaphore.Release();
            }
        }

        /// <summary>
        /// Serializes DisplayPopup calls. It is separate from DisplayPageSemaphore, so a page
        /// display and a popup display can run at the same time.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim DisplayPoupSemaphore = new System.Threading.SemaphoreSlim(1,1);

        // Useful when the flow through a feature is going to be based on a tree of pages.  This prevents the same popup from being multiple times endless
        // as the parent pages each initiate the creation of a new child which then itself creates a new child of the same parent once again.
        internal static async Task DisplayPopup(PopupPage popupToDisplay, Type targetPopupType,
            string showPopupEventAnalytic, Func<Task> createPageAction)
        {
            await DisplayPoupSemaphore.WaitAsync();

            var stack = PopupNavigation.Instance.PopupStack;

            try
            {
                var proceed = true;
                // An empty popup stack always proceeds. Otherwise the call is skipped only when
                // the topmost popup has exactly the target type.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    var topPage = PopupNavigation.Instance.PopupStack.Last().GetType();
                    var topPopupIsTarget = stack?.LastOrDefault()?.GetType()
                        .Equals(targetPopupType);

                    if (stack == null || topPopupIsTarget.GetValueOrDefault())
                    {
                        Logger.Log(typeof(Utility),
                            $"DisplayPopup type:{targetPopupType.Name} ignored - already present on stack or stack null:{stack == null}");
                        proceed = false;
                    }
                }

                if (proceed)
                {
                    AnalyticsManager.RegisterEvent(typeof(Utility), Constants.ANALYTIC_EVENT_SHOW_POPUP,
                        new System.Collections.Generic.Dictionary<string, string>
                            {{"Popup", showPopupEventAnalytic}});

                    // The action is queued on the main thread and not awaited. The semaphore is
                    // released once it is queued, not after the popup is shown, and exceptions
                    // thrown inside it do not reach the catch below.
                    Device.BeginInvokeOnMainThread(async () => { await createPageAction.Invoke(); });
                }
            }
            catch (Exception e)
            {
                var stackSize = -1;
                if (stack != null)
                {
                    stackSize = stack.Count;
                }

                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_NAVIGATION, typeof(Utility), e,
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"StackIsNull", (stack == null).ToString()},
                        {"StackSize", stackSize.ToString()},
                        {"Source", popupToDisplay.GetType().Name},
                        {"TargetPopupType", targetPopupType.Name}
                    });
            }
            finally
            {
                DisplayPoupSemaphore.Release();
            }
        }

        /// <summary>
        /// Precedence: a stored CalculatedMot date is returned at once. Otherwise an estimate is
        /// built from the registration date, and any recorded expiry dates then replace that
        /// estimate.
        /// </summary>
        public static DateTime? CalcMotDueDate(VelmeVikModel _vdm)
        {
            DateTime? MOTExpiryDate = null;
            DateTime? MOTExpiryDateDVSA = null;
            DateTime? motCalculatedDate = null;

            if (_vdm.CalculatedMot != null && _vdm.CalculatedMot.MotDate != null)
                return _vdm.CalculatedMot.MotDate;

            else if (int.TryParse(_vdm.VehicleDetails.Year, out var carYear))
            {
                // deduce MOT value from the registration and year
                // deal with year of vehicle being wrong
                var yearDif = DateTime.Now.Year - carYear;

                // Add 3 years car was out
                var insDate = _vdm.VehicleDetails.DateOfRegistration.AddYears(3);
                // to get 1 less that full 3 years for the mot date
                DateTime regDateMax = insDate.AddDays(-1);

                // The estimate applies only while today is before the day ahead of the third
                // registration anniversary and the stated year is at most 3 years back. For
                // example, a registration on 10 June 2022 gives 9 June 2025.
                if (DateTime.Compare(DateTime.Today, regDateMax) < 0 && yearDif <= 3)
                {
                    motCalculatedDate = regDateMax;
                    // Heavier vehicles over 3500 whose type approval contains N, M2 or M3 instead
                    // get the last day of the registration month one year on. For example, a
                    // registration on 15 March 2023 gives 31 March 2024. The "NOT AVAILABLE" check
                    // comes first because that text itself contains an N.
                    if (_vdm.VehicleDetails.RevenueWeight > 3500
                        && !_vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("NOT AVAILABLE"))
                        if (_vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("N")
                            || _vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("M2")
                            || _vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("M3"))

                            //cars over 3.5 tons need one year mot from reg date
                            motCalculatedDate = new DateTime(
                                _vdm.VehicleDetails.DateOfRegistration.Date.AddYears(1).Year,
                                _vdm.VehicleDetails.DateOfRegistration.Date.Month,
                                DateTime.DaysInMonth(_vdm.VehicleDetails.DateOfRegistration.Date.AddYears(1).Year,
                                    _vdm.VehicleDetails.DateOfRegistration.Date.Month));
                }
            }

            if (_vdm.VehicleDetails.MotExpiryDate.HasValue
                && _vdm.VehicleDetails.MotExpiryDate != null)
                MOTExpiryDate = _vdm.VehicleDetails.MotExpiryDate;

            if (_vdm.VehicleDetails.MotExpiryDateDvsa.HasValue
                && _vdm.VehicleDetails.MotExpiryDateDvsa != null)
                MOTExpiryDateDVSA = _vdm.VehicleDetails.MotExpiryDateDvsa;

            // When both recorded expiry dates exist, the later one wins. If only one exists, it is
            // used. In every one of these cases the estimate above is discarded.
            if (MOTExpiryDate != null && MOTExpiryDateDVSA != null)
            {
                motCalculatedDate = new DateTime(Math.Max(MOTExpiryDate.Value.Ticks, MOTExpiryDateDVSA.Value.Ticks));
            }
            else
            {
                // date variables can be null
                if (MOTExpiryDateDVSA != null)
                    motCalculatedDate = MOTExpiryDateDVSA;

                if (MOTExpiryDate != null)
                    motCalculatedDate = MOTExpiryDate;
            }

            return motCalculatedDate;
        }

        /// <summary>
        /// The patterns are tried in order and the first match wins, so overlaps resolve to the
        /// earlier style. The patterns are case-sensitive, so lowercase input is returned
        /// unchanged. Input that matches no pattern is also returned as given.
        /// </summary>
        public static string FormatUKNumberPlate(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            // Reference: https://en.wikipedia.org/wiki/Vehicle_registration_plates_of_the_United_Kingdom

            if (Regex.IsMatch(input, "^[A-Z]{1,3}[0-9]{1,3}[A-Z]?$"))
            {
                return FormatSuffixStyle(input);
            }

            // One letter, 1–3 digits, then letters. For example, "A123BCD" becomes "A123 BCD".
            if (Regex.IsMatch(input, "^[A-Z][0-9]{1,3}[A-Z]{1,3}$"))
            {
                return FormatPrefixStyle(input);
            }

            // Two letters, two digits, then letters. For example, "AB12CDE" becomes "AB12 CDE".
            // This input fails both earlier patterns, because three letters follow the digits and
            // the second character is not a digit.
            if (Regex.IsMatch(input, "^[A-Z]{2}[0-9]{2}[A-Z]{1,3}$"))
            {
                return FormatCurrentStyle(input);
            }

            // Only inputs with four digits reach this check, because shorter ones already matched
            // the suffix pattern. For example, "ABZ1234" becomes "ABZ 1234".
            if (Regex.IsMatch(input, "^[A-Z][A-Z]{1,2}[0-9]{1,4}$"))
            {
                return FormatNorthernIrelandStyle(input);
            }

            if (Regex.IsMatch(input, "^[0-9]{3}[A-Z][0-9]{3}$"))
            {
                return FormatDiplomaticStyle(input);
            }

            // This catches what the earlier patterns do not. For example, "1234AB" becomes "1234
            // AB", and "A1234" becomes "A 1234".
            if (Regex.IsMatch(input, "^[0-9]{1,4}[A-Z]{1,3}$") || Regex.IsMatch(input, "^[A-Z]{1,3}[0-9]{1,4}$"))
            {
                return FormatDatelessStyle(input);
            }

            return input;
        }

        private static string FormatSuffixStyle(string input)
        {
            // The first-digit index is 0 or -1 only for input outside the suffix pattern. Such
            // input is returned unchanged.
            var numberRange = "0123456789".ToCharArray();

            var firstNumber = input.IndexOfAny(numberRange);

            if (firstNumber == -1 || firstNumber == 0)
            {
                return input;
            }

            var part1 = input.Substring(0, firstNumber);
            var part2 = input.Substring(firstNumber);

            return part1 + " " + part2;
        }

        private static string FormatPrefixStyle(string input)
        {
            var letterRange = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

            // The search starts at index 1 so that the leading prefix letter is skipped and the
            // space goes before the trailing letters.
            var firstLetter = input.IndexOfAny(letterRange, 1);
            if (firstLetter == -1)
            {
                return input;
            }

            var part1 = input.Substring(0, firstLetter);
            var part2 = input.Substring(firstLetter);

            return part1 + " " + part2;
        }

        private static string FormatCurrentStyle(string input)
        {
            // The split positions are fixed because the current-style pattern guarantees two
            // letters, then two digits, then the rest.
            var part1 = input.Substring(0, 2);
            var part2 = input.Substring(2, 2);
            var part3 = input.Substring(4);

            return part1 + part2 + " " + part3;
        }

        private static string FormatNorthernIrelandStyle(string input)
        {
            var numberRange = "0123456789".ToCharArray();
            var firstNumber = input.IndexOfAny(numberRange);

            if (firstNumber == -1 || firstNumber < 1 || firstNumber > 3)
            {
                return input;
            }

            var part1 = input.Substring(0, firstNumber);
            var part2 = input.Substring(firstNumber);

            return part1 + " " + part2;
        }

        private static string FormatDatelessStyle(string input)
        {
            var letterRange = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            var numberRange = "0123456789".ToCharArray();

            var firstLetter = input.IndexOfAny(letterRange);
            var firstNumber = input.IndexOfAny(numberRange);

            if (firstLetter == -1 || firstNumber == -1)
            {
                return input;
            }

            // The space goes at whichever boundary follows the leading group: before the first
            // letter when the plate starts with digits, or before the first digit when it starts
            // with letters.
            if (firstNumber < firstLetter)
            {
                return input.Substring(0, firstLetter) + " " + input.Substring(firstLetter);
            }
            else
            {
                return input.Substring(0, firstNumber) + " " + input.Substring(firstNumber);
            }
        }

        private static string FormatDiplomaticStyle(string input)
        {
            // For example, "123X456" becomes "123 X 456".
            var part1 = input.Substring(0, 3);
            var part2 = input.Substring(3, 1);
            var part3 = input.Substring(4);

            return part1 + " " + part2 + " " + part3;
        }
    }
}
