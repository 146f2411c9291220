// Stands in for Xamarin.Essentials.Clipboard: the clipboard is held in memory and each copy is written to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string text)
        {
            Clipboard.text = text;
            Console.WriteLine("[clipboard] " + text);
            return Task.CompletedTask;
        }
    }
}
