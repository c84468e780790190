// Stand-in for the survey server (not available here): serves sign-in, sync data and uploads for
// the app's service clients on 127.0.0.1, from and into a data folder.
// Usage: SurveyServer <port> <data folder>
namespace SurveyServer
{
    using System;
    using System.Globalization;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out var port))
            {
                Console.Error.WriteLine("Usage: SurveyServer <port> <data folder>");
                return 2;
            }

            using (var server = new SurveyServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Survey server listening on " + server.BaseUrl + " with data folder " + server.DataFolder);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }

            return 0;
        }
    }
}
