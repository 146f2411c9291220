/*
 * Shows a bar when the network connection is lost or poor, plus new-version and dev-mode
 * indicators. The constructor seeds both connection flags from the shared NetworkStability
 * monitor, subscribes to its change event, then loads the XAML and binds it to the control itself.
 * Each change event resets both flags, and setting either one recomputes IsShowing as their OR.
 * Tapping the new-version item logs an analytics event and opens VersionPage.
 */
using System;
using System.Collections.Generic;
using GalveTor.Services;
using GalveTor.Services.InternetConnectivity;
using Xamarin.Forms;

using PubSub;
using GalveTor;
using System.Runtime.CompilerServices;

namespace GalveTor.Controls
{

    public partial class StatusBar : StackLayout
    {

        /// <summary>
        /// Bindable flag, false by default and one-way, so the hosting page can drive it.
        /// </summary>
        public static readonly BindableProperty DisplayNewVersionProperty =
            BindableProperty.Create(nameof(DisplayNewVersion), typeof(bool),
            typeof(StatusBar), false, BindingMode.OneWay);
        public bool DisplayNewVersion
        {
            get => (bool)GetValue(DisplayNewVersionProperty);
            set => SetValue(DisplayNewVersionProperty, value);
        }


        public static readonly BindableProperty DisplayDevModeProperty =
            BindableProperty.Create(nameof(DisplayDevMode), typeof(bool),
            typeof(StatusBar), false, BindingMode.OneWay);
        public bool DisplayDevMode
        {
            get => (bool)GetValue(DisplayDevModeProperty);
            set => SetValue(DisplayDevModeProperty, value);
        }

        // The bar's background colour (VehicleDetailsPage sets it to the page colour).
        public static readonly BindableProperty StatusColourProperty =
            BindableProperty.Create(nameof(StatusColour), typeof(Color), typeof(StatusBar), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((StatusBar)bindable).BackgroundColor = (Color)newValue);
        public Color StatusColour
        {
            get => (Color)GetValue(StatusColourProperty);
            set => SetValue(StatusColourProperty, value);
        }

        bool _DisplayConnectionStatusError;
        public bool DisplayConnectionStatusError
        {
            get => _DisplayConnectionStatusError;
            set
            {
                SetField(ref _DisplayConnectionStatusError, value);

                // The two setters run one after the other, so the first may see the other flag's
                // old value; the final IsShowing is correct once both have run.
                IsShowing = _DisplayConnectionStatusError || DisplayConnectionStatusPoor;
            }
        }

        bool _DisplayConnectionStatusPoor;
        public bool DisplayConnectionStatusPoor
        {
            get => _DisplayConnectionStatusPoor;
            set
            {
                SetField(ref _DisplayConnectionStatusPoor, value);

                IsShowing = _DisplayConnectionStatusPoor || DisplayConnectionStatusError;
            }
        }

        bool _IsShowing;
        public bool IsShowing
        {
            get => _IsShowing;
            set => SetField(ref _IsShowing, value);
        }

        readonly Hub hub = Hub.Default;
        public StatusBar()
        {
            // Seeding before subscribing means the bar is right from the start, even if no change
            // event ever fires.
            DisplayConnectionStatusError = NetworkStability.Current.Status == NetworkStatus.None;
            DisplayConnectionStatusPoor = NetworkStability.Current.Status == NetworkStatus.Poor;
            // The shared monitor holds the bar only weakly, so the bar of a closed page can be
            // collected; the handler removes itself once its bar is gone.
            var bar = new WeakReference<StatusBar>(this);
            NetworkStabilityChangedEventHandler handler = null;
            handler = (sender, ev) =>
            {
                if (bar.TryGetTarget(out StatusBar target))
                    target.Current_NetworkStabilityChanged(sender, ev);
                else
                    NetworkStability.Current.NetworkStabilityChanged -= handler;
            };
            NetworkStability.Current.NetworkStabilityChanged += handler;

            InitializeComponent();

            // XAML bindings resolve against this control's own properties rather than an inherited
            // page context.
            BindingContext = this;
        }

        void Current_NetworkStabilityChanged(object sender, NetworkStabilityChangedEventArgs ev)
        {
            // A status of None gives Error true and Poor false; Poor gives the reverse; any other
            // status clears both, which hides the bar.
            DisplayConnectionStatusError = ev.Status == NetworkStatus.None;
            DisplayConnectionStatusPoor = ev.Status == NetworkStatus.Poor;
        }

        /// <summary>
        /// Event handlers may be async void; an exception thrown after the await cannot be caught
        /// by the caller.
        /// </summary>
        async void NewVersionTapped(object sender, EventArgs e)
        {
            AnalyticsManager.RegisterEvent(typeof(Utility), Constants.ANALYTIC_EVENT_SHOW_PAGE,
                            new Dictionary<string, string> { { "Page", "VersionPage" } });

            await Navigation.PushAsync(new VersionPage());
        }

        protected bool SetField<T>(ref T field, T value,
            [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising PropertyChanged, so repeated events with
            // the same status cause no UI update.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
