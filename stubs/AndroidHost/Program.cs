// Stands in for Android starting the app: the device's main thread, services and screen are
// installed, then the app is started on the main thread and the screen is shown on the console.
using System;
using System.IO;
using System.Threading.Tasks;

namespace AndroidHost
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AndroidHost <app data folder> [server url]");
                return 1;
            }
            var host = Host.Install(Path.GetFullPath(args[0]), typeof(Program).Assembly);
            await host.RunConsole(Console.In, Console.Out);
            return 0;
        }
    }
}
