/*
 * Popup for Android reminder settings that binds to itself and reloads the shared reminder
 * properties each time it appears.
 */
using Rg.Plugins.Popup.Animations;
using System;
using GalveTor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor.Popups
{
    public partial class AndroidReminderSettingsPopup : BasePopup
    {
        public AndroidReminderSettingsPopup()
        {
            InitializeComponent();

            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing is async void, so the popup is already showing while this refresh is
            // still running.
            await AndroidReminderSettings.RefreshAndroidReminderProperties();
        }
    }
}
