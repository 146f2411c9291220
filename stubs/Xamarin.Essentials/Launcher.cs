// Stands in for Xamarin.Essentials.Launcher: there is no other app on the console, so "opening" an address
// writes it to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null && uri.IsAbsoluteUri);

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[open] " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }
}
