// Stands in for Xamarin.Essentials.Share, ShareTextRequest, ShareFileRequest and ShareFile: what the app
// shares is written to the console (there is no share sheet).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Each request completes at once after one console line; the file line reads the file's size
    /// from disk, so that file must exist.
    /// </summary>
    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("[share] title:" + request.Title + " subject:" + request.Subject + " uri:" + request.Uri + Environment.NewLine + request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            var file = request.File;
            Console.WriteLine("[share] title:" + request.Title + " file:" + file.FullPath + " (" + file.ContentType + ", " + new FileInfo(file.FullPath).Length + " bytes)");
            return Task.CompletedTask;
        }
    }
}
