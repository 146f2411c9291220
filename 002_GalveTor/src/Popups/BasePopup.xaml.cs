/*
 * Base class for the app's popups. It closes the current popup, with animation only on iOS, and
 * gives subclasses change-notifying property setters that the XAML bindings rely on. It also
 * derives popup width and height from the device's screen. Size getters compute from the current
 * display each time they are read and fall back to 600 if the display lookup throws.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor.Popups
{
    public class BasePopup : PopupPage
    {

        public virtual void OnClose(object sender, EventArgs e)
        {
            if(Device.RuntimePlatform == Device.iOS)
            {
                // PopAsync is not awaited, so code after OnClose runs before the pop finishes.
                PopupNavigation.Instance.PopAsync(true);
            }
            else
            {
                PopupNavigation.Instance.PopAsync(false);
            }
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false and raise no PropertyChanged, so bindings see no update.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetFieldIgnoreEquals<T>(ref T field, T value, [CallerMemberName] string propertyName = null) // used when new reference is required for bound object
        {
            // Always notifies, even for an equal value, forcing bindings to re-read.
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }


        private double _PopupWidth;

        public double PopupWidth
        {
            get
            {
                try
                {
                    //adapt for hires screens that iPhones have and protect against the function failing
                    var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                    // MainDisplayInfo reports pixels, and dividing by density gives
                    // device-independent units for layout.
                    var width = mainDisplayInfo.Width;
                    var density = mainDisplayInfo.Density;

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (width <= 750) // iPhone SE and iPhone 8 and below
                        {
                            // 750 px at density 2 gives 375 units × 0.85 = 318.75.
                            return (width / density) / 100 * 85;
                        }
                        else //all other phones
                        {
                            // 1080 px at density 3 gives 360 units × 0.75 = 270.
                            return (width / density) / 100 * 75;
                        }
                    }
                    else if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return (width / density) / 100 * 50; //50% of width
                    }
                    else
                    {
                        return (width / density) / 100 * 85; //85% of screen for all other devices
                    }
                }
                catch (Exception ex)
                {
                    // If the display lookup throws, a fixed 600 is used. The setter's backing
                    // field is never read by this getter.
                    return 600; //default too
                }
            }
            set => SetField(ref _PopupWidth, value);
        }

        private double _PopupHeight;

        public double PopupHeight
        {
            get
            {
                try
                {
                    var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                    var height = mainDisplayInfo.Height;
                    var density = mainDisplayInfo.Density;

                    // 1334 px at density 2 gives 667 units × 0.75 = 500.25.
                    return (height / density) / 100 * 75;
                }
                catch (Exception ex)
                {
                    return 600; //default too
                }
            }
            set => SetField(ref _PopupHeight, value);
        }

    }
}
