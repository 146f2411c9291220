/*
 * Handles the garage page's sort menu, search bar focus, list swipe events and the auto-backup
 * banner. The sort handler stores the chosen option through UserSettingsService, but only for
 * premium users, and then calls ApplySortToVehicles. The swipe handlers set IsSwiping and change
 * the custom reminder column width, list corner radius and swipe background; the reset handler
 * restores the corner and colour. CheckAutoBackupStatus checks settings, a startup response and
 * three stored timestamps, then shows a stale-backup warning, a log-in prompt or nothing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Models;
using GalveTor.Services;
using PubSub;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Plugin.Media;
using NodaTime;
using NodaTime.Extensions;
using Ninject;

namespace GalveTor
{
    public partial class GaragePage : BaseContentPage
    {
        public async void HandleSortClicked(object sender, EventArgs e)
        {
            await HideNavigationDrawer();

            // REMOVE_SORT is passed as the destructive option only when a sort is already stored;
            // with NO_SORT a null is passed, so the sheet offers no remove choice.
            string selection = await DisplayActionSheet("Sort vehicles by...", "Cancel",
            UserSettingsService.Instance.UserSettings.GarageSort == UserSettingsModel.GarageSortEnum.NO_SORT ? null : REMOVE_SORT,
            REGISTRATION, NICKNAME, MAKE, YEAR_OLDEST_FIRST, YEAR_YOUNGEST_FIRST, REMINDERS_DUE, MOT_DUE, MOT_EXPIRED_FIRST, SORN_FIRST);

            // A null or Cancel result leaves the settings untouched and logs no analytics event.
            if (selection == null || "Cancel".Equals(selection))
            {
                //do nothing..user chickened out!
                return;
            }

            // The event is logged before the premium check, so choices by non-premium users are
            // recorded even though nothing is stored for them.
            AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_SETTING_CHANGED, new Dictionary<string, string> {
                { "Why", "Sort:" + selection }
            });

            if (!(await HasPremium()))
            {
                // Non-premium users only see the premium details, and the stored sort stays as it
                // was.
                await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_MENU_SORT);
            }
            else
            {
                if (REMOVE_SORT.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.NO_SORT);
                    return;
                }

                if (REGISTRATION.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.REGISTRATION_A_Z);
                }

                if (NICKNAME.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.NICKNAME_A_Z);
                }

                if (MAKE.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.MAKE_A_Z);
                }

                if (YEAR_OLDEST_FIRST.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.YEAR_OLDEST_FIRST);
                }

                if (YEAR_YOUNGEST_FIRST.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.YEAR_YOUNGEST_FIRST);

                }

                if (REMINDERS_DUE.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.REMINDERS_DUE);
                }

                if (MOT_DUE.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.MOT_DUE);
                }

                if (MOT_EXPIRED_FIRST.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.MOT_EXPIRED_FIRST);
                }

                if (SORN_FIRST.Equals(selection))
                {
                    UserSettingsService.Instance.SetGarageSort(UserSettingsModel.GarageSortEnum.SORN_FIRST);
                }

                // Called once after the chain of checks, so whichever sort was stored above is
                // applied to the list here.
                ApplySortToVehicles();
            }
        }

        private async void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            // The refocus workaround runs only on Android; on other platforms the handler just
            // clears FocusFix.
            if (Device.RuntimePlatform.Equals("Android"))
            {
                if (!FocusFix)
                {
                    //https://github.com/xamarin/Xamarin.Forms/issues/3214
                    await Task.Delay(250);
                    // The 250 ms wait lets the unfocus finish before focus is requested back on
                    // the UI thread. The lambda sets FocusFix, so the unfocus that follows this
                    // refocus skips the workaround and the bar is not pulled back again.
                    Device.BeginInvokeOnMainThread(() => {
                        GarageSearchBar.Focus();
                        FocusFix = true;
                    });
                }
            }
            // Cleared on every call, so a set FocusFix skips the refocus for one Unfocused event
            // only.
            FocusFix = false;

        }

        /// <summary>
        /// IsSwiping is set before the null checks, so it stays true even when the event has no
        /// usable item data.
        /// </summary>
        private void ListViewSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            //prevent the context buttons being clicked as they slide into view...its a divide by zero error in the component spread about 4 classes...wouldnt it be luvverly if it was observeable and bindable!
            IsSwiping = true;
            if (e == null)
            {
                return;
            }

            var viewModel = e.ItemData as VelmeVikModel;

            if (viewModel == null)
            {
                return;
            }

            // When none of the eight custom reminder dates is set, the reminder column collapses
            // to zero width on every device.
            if (viewModel.PVD.CustomReminderData.CustomReminderDueDate1 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate2 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate3 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate4 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate5 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate6 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate7 == null &&
                viewModel.PVD.CustomReminderData.CustomReminderDueDate8 == null)
            {
                CustomReminderColumnWidth = 0;
            }
            else
            {
                DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
                // MainDisplayInfo.Width is in pixels rather than device-independent units, so the
                // 750 threshold compares raw screen pixels.
                double width = displayInfo.Width;

                if (Device.Idiom == TargetIdiom.Phone) //samsung s8+
                {
                    // A phone 720 px wide gets a 27-wide column, radius 0 and a white background;
                    // a phone 750 px or wider falls through unchanged, keeping the earlier width,
                    // radius and colour.
                    if (width < 750)
                    {
                        CustomReminderColumnWidth = 27;
                        ListViewCornerRadius = 0;
                        SwipeBackgroundColour = Color.White;
                    }

                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Tablets never show the reminder column, even when reminder dates are set.
                    CustomReminderColumnWidth = 0;
                }
                else
                {
                    // Any idiom other than phone or tablet gets the same layout as a narrow phone.
                    CustomReminderColumnWidth = 27;
                    ListViewCornerRadius = 0;
                    SwipeBackgroundColour = Color.White;
                }
               
            }
        }

        /// <summary>
        /// Runs during a swipe; any direction other than Left sets SwipeOffset to 182.
        /// </summary>
        private void ListViewSwiping(object sender, SwipingEventArgs e)
        {
            //prevent the context buttons being clicked as they slide into view...its a divide by zero error in the component spread about 4 classes...wouldnt it be luvverly if it was observeable and bindable!
            IsSwiping = true;
            if (!e.SwipeDirection.Equals(Syncfusion.ListView.XForms.SwipeDirection.Left))
            {
                GarageList.SwipeOffset = 182; //help the swipe glitch on android as well
            }
        }

        /// <summary>
        /// Undoes the swipe state: IsSwiping goes false, and the corner radius and background
        /// return to 10 and the hex colour after SwipeStarted may have changed them.
        /// </summary>
        private void ListViewSwipeReset(object sender, ResetSwipeEventArgs e)
        {

            IsSwiping = false;
            ListViewCornerRadius = 10;
            SwipeBackgroundColour = Color.FromHex("#edeff0");

        }

        async void ViewPremFeaturesClicked(object sender, EventArgs e)
        {
            await DisplayPremiumDetails(Constants.ANALYTIC_EVENT_DISPLAY_PREMIUM_DETAILS_GARAGE_VIEW_PREMIUM);
        }

        public async Task CheckAutoBackupStatus()
        {
            // The banner is hidden first, so every early return below leaves it hidden.
            AutoBackupMessageVisible = false;

            // Only Item1 of the tuple returned by BackupRequired is used here.
            if (!VelmeVikService.Instance.BackupRequired().Item1)
            {
                return;
            }

            if (VelmeVikService.Instance.HasBackedUpToday())
            {
                return;
            }

            if (!UserSettingsService.Instance.UserSettings.GarageAutoBackup)
            {
                return;
            }


            // A null or failed startup response, or one with GarageAutoBackupEnabled false, also
            // ends with no banner.
            StartupResponse SR = await simpleService.GetStartupResponse(false, false);

            if (SR == null || !SR.Success || !SR.GarageAutoBackupEnabled)
            {
                return;
            }

            bool backupIsNull = false;
            DateTime backupTime;
            // A missing or unparsable value leaves backupTime at DateTime.MinValue, which is
            // earlier than any parsed time.
            if (!DateTime.TryParse(localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_BACKUP_TIME, ""), out backupTime))
            {
                backupIsNull = true;
            }

            DateTime garageSaveTime;
            // The parse result is ignored; a missing save time becomes MinValue and so never
            // blocks the staleness test.
            DateTime.TryParse(localStorageService.getValueAsString(Constants.STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME, ""), out garageSaveTime);

            bool garageRefreshIsNull = false;
            DateTime garageTime;
            if (!DateTime.TryParse(localStorageService.getValueAsString(Constants.LAST_GARAGE_REFRESH, ""), out garageTime))
            {
                garageRefreshIsNull = true;
            }

            // With neither a backup time nor a refresh time there is nothing to compare.
            if (backupIsNull && garageRefreshIsNull)
            {
                return;
            }

            var isPremium = await HasPremium();
            var isLoggedOn = NinjectKernel.Instance.kernel.Get<AuthService>().IsLoggedIn();
            // The backup counts as stale when both the last backup and the last save come before
            // the last refresh. For example, backup 09:00, save 10:00 and refresh 11:00 give true,
            // while a save at 12:00 gives false. With no refresh time, garageTime is MinValue and
            // the result is always false.
            var backupIsBeforeLastGarageDownload = (backupTime < garageTime && garageSaveTime < garageTime);

            // Premium, logged-in users whose backup is not stale match no branch, so the banner
            // stays hidden from the first step.
            if (isLoggedOn && isPremium && backupIsBeforeLastGarageDownload)
            {
                AutoBackupMessageBackgroundColor = (Color)Application.Current.Resources["StatusAmber"];
                AutoBackupMessageText = "Last garage backup is over 24-hrs";
                AutoBackupMessageVisible = true;
            }
            else if (!isPremium)
            {
                AutoBackupMessageVisible = false;
            }
            else if (!isLoggedOn)
            {
                // Reached only by premium users who are logged out, whatever the timestamps say.
                AutoBackupMessageBackgroundColor = (Color)Application.Current.Resources["StatusAmber"];
                AutoBackupMessageText = "Please log in to enable auto backup";
                AutoBackupMessageVisible = true;
            }

        }
    }
}
