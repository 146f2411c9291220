/*
 * Asks the user for location permission. On iOS the current status is checked first, and
 * explanatory alerts may end the flow early. Android goes straight on to the request. Every path
 * that doesn't return early ends in a single location permission request.
 */
using Ninject;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalveTor.Services 
{
    public class PermissionService
    {
        /// <summary>
        /// Resolves IFeatureService from the Ninject kernel on each call instead of holding one
        /// instance.
        /// </summary>
        private static IFeatureService getFeatureService()
        {
            return NinjectKernel.Instance.kernel.Get<IFeatureService>();
        }
        //For now this only deals with GPS permissions!!!
        private static object _this = typeof(PermissionService);
        /// <summary>
        /// Being async void, this cannot be awaited, so callers get no signal when the dialogs and
        /// request finish.
        /// </summary>
        public static async void RequestGPSPermissions(ContentPage page)
        {
            PermissionStatus status = PermissionStatus.Unknown;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                    // When permission is already granted the method always returns without
                    // requesting. It only offers the settings prompt.
                    if (status.Equals(PermissionStatus.Granted))
                    {
                        if (await page.DisplayAlert("GPS Permission", "Your GPS permission is already granted. Do you wish to review the settings?", "Review Settings", "Cancel"))
                        {
                            await launchiOSSettings(page);
                        }
                        return;
                    }
                    else if (status.Equals(PermissionStatus.Denied) ||
                        status.Equals(PermissionStatus.Restricted) ||
                        status.Equals(PermissionStatus.Disabled))
                    {
                        // Denied, restricted or disabled statuses continue to the request only
                        // when the user taps "Settings..." in the prompt.
                        if (!await launchiOSSettings(page))
                        {
                            return;
                        }

                    }
                    else if (status == PermissionStatus.Unknown && !await page.DisplayAlert("Important", "For GPS to work whilst the app is running in the background please choose 'Always Allow' on the next dialog. If you cancel the next permission dialog you will have to manually enable GPS from Apple Settings", "Ok", "Cancel"))
                    {
                        return;
                    }
                    break;
                case Device.Android:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    break;
            }

            await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });

        }
        /// <summary>
        /// Resolves to true when the user taps "Settings..." and false on Cancel.
        /// RequestGPSPermissions uses this to decide whether to go on.
        /// </summary>
        public static async Task<bool> launchiOSSettings(ContentPage page)
        {
            return await page.DisplayAlert("Important", "Please choose 'Location' then 'Always' from Apple Settings..", "Settings...", "Cancel");
        }

    }


}
