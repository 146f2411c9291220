// The console start of the Android head: passes the arguments to Host, then reads one command per line
// from standard input and prints the screen after each (see Host for the commands).
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host();
            var screen = Console.Out;   // the app's own output goes to the log (Host.LogcatPath)
            screen.WriteLine(host.Start(args));
            screen.WriteLine("(app output: " + host.LogcatPath + ")");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                screen.WriteLine();
                screen.WriteLine("> " + line.Trim());
                screen.WriteLine(host.Execute(line));
                if (!host.IsRunning) break;
            }
            host.Stop();
            return 0;
        }
    }
}
