// Stand-in for the phone's Android head (MainActivity): starts the stand-in server and the app, then reads commands from standard input.
using System;
using System.Text;

namespace RalteLix.StandIn.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;

            // ---- The one place that names the server and the app ----------------------------------
            // The server runs in this process on 127.0.0.1; the app reads its URL from RALTELIX_API_BASE.
            using var server = RalteLix.Server.StandInServer.Start();
            Environment.SetEnvironmentVariable("RALTELIX_API_BASE", server.BaseUrl);
            using var session = new HostSession(() => new RalteLix.App(null));
            // ---------------------------------------------------------------------------------------

            try
            {
                Console.Write(session.Start());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[crash] the app did not start: " + e);
                return 1;
            }
            string line;
            while (!session.Closed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine();
                Console.WriteLine("> " + line.Trim());
                Console.Write(session.Run(line));
            }
            return 0;
        }
    }
}
