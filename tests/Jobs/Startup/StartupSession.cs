using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GalveTor.Server;

namespace GalveTor.Tests.Jobs.Startup
{
    // Start-up jobs need a fresh process each time (the app keeps its start-up state in statics), so this runs
    // the console host program itself (AndroidHost, beside the tests) against a server replacement started here,
    // optionally with edited start-up settings. Run returns the screen after the start and after each command.
    public sealed class StartupSession : IDisposable
    {
        public RunningServer Server { get; }
        public string Data { get; }

        public StartupSession(Action<JsonObject> editSettings = null)
        {
            var root = Path.Combine(Path.GetTempPath(), "galvetor-tests", Guid.NewGuid().ToString("N"));
            Data = Path.Combine(root, "app");
            string serverData = null;
            if (editSettings != null)
            {
                serverData = Directory.CreateDirectory(Path.Combine(root, "serverdata")).FullName;
                foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "GalveTorServerData")))
                    File.Copy(f, Path.Combine(serverData, Path.GetFileName(f)));
                var file = Path.Combine(serverData, "settings.json");
                var settings = JsonNode.Parse(File.ReadAllText(file)).AsObject();
                editSettings(settings);
                File.WriteAllText(file, settings.ToJsonString());
            }
            Server = GalveTorServer.Start(0, Path.Combine(root, "server"), serverData);
        }

        public string[] Run(string[] commands, params string[] extraArgs)
        {
            // The host's own build output (its dependencies differ from the tests' ones).
            var exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "AndroidHost", "debug", "AndroidHost"));
            var psi = new ProcessStartInfo(exe)
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var a in new[] { "--data", Data, "--set", Constants.STORAGE_KEY_FOR_BASE_URL + "=" + Server.BaseUrl }.Concat(extraArgs))
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var output = p.StandardOutput.ReadToEndAsync();
            foreach (var c in commands.Append("quit")) p.StandardInput.WriteLine(c);
            p.StandardInput.Close();
            if (!p.WaitForExit(180000)) { p.Kill(); throw new TimeoutException("the host did not finish"); }
            return output.Result.Split("\n> ");
        }

        /// <summary>A value in the app's local storage (its preferences file).</summary>
        public string Stored(string key)
        {
            var file = Path.Combine(Data, "shared_prefs", "GalveTor.json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))?[key]?.ToString() : null;
        }

        public string Logcat => File.ReadAllText(Path.Combine(Data, "logcat.txt"));

        public void Dispose() => Server.Dispose();
    }
}
