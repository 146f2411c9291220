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
            Console.WriteLine(host.Start(args));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine(host.Execute(line));
                if (!host.IsRunning) break;
            }
            host.Stop();
            return 0;
        }
    }
}
