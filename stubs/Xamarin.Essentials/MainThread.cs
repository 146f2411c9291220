// Stands in for Xamarin.Essentials.MainThread: the app's main thread is the one Xamarin.Forms dispatches to
// (Device.PlatformServices, set up by the Android stand-in's Forms.Init).
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
