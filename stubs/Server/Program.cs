// Stand-in backend replacement: a small working replacement of the app's backend server (the endpoints
// that SimpleService calls), bound to 127.0.0.1 only. Vehicle lookups are computed from data/vehicles.json,
// the start-up reply from data/settings.json; users, sessions, garages, photos and statistics are kept on disk.
// Start: dotnet run --project stubs/Server -- --port 5080 [--state DIR] [--data DIR]
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GalveTor.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string state = null, data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--urls") port = new Uri(args[i + 1].Split(';')[0]).Port;
                if (args[i] == "--state") state = args[i + 1];
                if (args[i] == "--data") data = args[i + 1];
            }
            using var server = GalveTorServer.Start(port, state, data, logRequests: true);
            Console.WriteLine($"GalveTor stand-in server listening on {server.BaseUrl} (state: {server.StateDir})");
            server.App.WaitForShutdown();
        }
    }

    /// <summary>A started server: its base URL (set it as the app's stored base URL) and its state folder.</summary>
    public sealed class RunningServer : IDisposable
    {
        public WebApplication App { get; init; }
        public string BaseUrl { get; init; }
        public string StateDir { get; init; }
        public void Dispose() { App.StopAsync().GetAwaiter().GetResult(); ((IDisposable)App).Dispose(); }
    }

    public static class GalveTorServer
    {
        /// <summary>
        /// Starts the server on 127.0.0.1:port (0 picks a free port; read BaseUrl). stateDir defaults to
        /// a folder under the OS temp dir; dataDir to the data files copied beside this assembly.
        /// </summary>
        public static RunningServer Start(int port, string stateDir = null, string dataDir = null, bool logRequests = false)
        {
            dataDir ??= Path.Combine(AppContext.BaseDirectory, "GalveTorServerData");
            stateDir ??= Path.Combine(Path.GetTempPath(), "galvetor-server-state");
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var api = new Api(new Store(stateDir), VehicleData.Load(Path.Combine(dataDir, "vehicles.json")), Path.Combine(dataDir, "settings.json"));
            app.Use(async (ctx, next) =>
            {
                // SendLogFile asks for "//rest/clientLogs"; a base URL with a trailing "/" does the same for every path.
                while (ctx.Request.Path.Value?.StartsWith("//") == true) ctx.Request.Path = ctx.Request.Path.Value.Substring(1);
                await next();
                if (logRequests) Console.WriteLine($"[server] {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
            });
            app.UseRouting();
            api.Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().Replace("localhost", "127.0.0.1");
            return new RunningServer { App = app, BaseUrl = url.TrimEnd('/'), StateDir = stateDir };
        }
    }
}
