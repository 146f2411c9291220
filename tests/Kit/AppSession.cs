using System;
using System.IO;
using GalveTor.Server;

namespace GalveTor.Tests.Kit
{
    // Starts the backend replacement on a free loopback port and the program the way the console host does,
    // with the app's stored base URL pointing at that server. One session at a time (tests run one by one).
    public sealed class AppSession : IDisposable
    {
        public RunningServer Server { get; }
        public AndroidHost.Host Host { get; } = new AndroidHost.Host();
        public string Data { get; }
        public string Screen { get; private set; }

        public AppSession(params string[] extraArgs)
        {
            var root = Path.Combine(Path.GetTempPath(), "galvetor-tests", Guid.NewGuid().ToString("N"));
            Data = Path.Combine(root, "app");
            Server = GalveTorServer.Start(0, Path.Combine(root, "server"));
            var args = new System.Collections.Generic.List<string> { "--data", Data, "--set", Constants.STORAGE_KEY_FOR_BASE_URL + "=" + Server.BaseUrl };
            args.AddRange(extraArgs);
            Screen = Host.Start(args.ToArray());
        }

        // Runs one host command (tap, type, back, push, photo, intent, screen) and returns the screen after it.
        public string Do(string command) => Screen = Host.Execute(command);

        public void Dispose()
        {
            Host.Stop();
            Server.Dispose();
        }
    }
}
