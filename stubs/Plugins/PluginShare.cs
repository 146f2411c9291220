// Stands in for Plugin.Share (CrossShare): what is shared is written to the console (no share sheet here).
using System;
using System.Threading.Tasks;

namespace Plugin.Share
{
    public interface IShare
    {
        Task<bool> Share(string text, string title);
    }

    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();
    }

    class ShareImplementation : IShare
    {
        public Task<bool> Share(string text, string title)
        {
            Console.WriteLine("[share] title:" + title + Environment.NewLine + text);
            return Task.FromResult(true);
        }
    }
}
