using System.Diagnostics;
using System.IO;
using GalveTor.Tests.Kit;

namespace GalveTor.Tests.Jobs.Garage
{
    // Helpers for the garage jobs: add a searched vehicle by tapping its plate, and start the host again
    // as a new process on the same data folder (a restart of the phone app).
    internal static class GarageKit
    {
        // Search, open the MOT History tab, tap the plate (adds the vehicle to the garage), go back home.
        public static string AddByPlateTap(AppSession app, string reg, string plate)
        {
            if (app.Screen.Contains("purchase interrupted")) app.Do("tap OK");
            app.Do("type VehicleRegText " + reg);
            app.Do("tap SearchButton");
            app.Do("tap MOT History");
            var screen = app.Do("tap " + plate);
            for (int i = 0; i < 3 && !app.Do("back").Contains("=== HomePage ==="); i++) { }
            return screen;
        }

        // Stops the in-process host and runs the host program again on the same data and server; returns its output.
        public static string Restart(AppSession app, params string[] commands)
        {
            app.Host.Stop();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // The host's own build folder (the tests' folder holds other versions of its dependencies).
            var dir = Path.GetDirectoryName(typeof(AndroidHost.Host).Assembly.Location);
            var host = Path.GetFullPath(Path.Combine(dir, "..", "..", "AndroidHost", Path.GetFileName(dir), "AndroidHost.dll"));
            foreach (var a in new[] { File.Exists(host) ? host : typeof(AndroidHost.Host).Assembly.Location, "--data", app.Data, "--set", Constants.STORAGE_KEY_FOR_BASE_URL + "=" + app.Server.BaseUrl })
                start.ArgumentList.Add(a);
            using var p = Process.Start(start);
            foreach (var c in commands) p.StandardInput.WriteLine(c);
            p.StandardInput.WriteLine("quit");
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(60000);
            return output;
        }
    }
}
