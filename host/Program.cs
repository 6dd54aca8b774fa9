/*
 * Reads option pairs from the command line, then prepares the host with the server address and
 * preferences path, adds console logging, loads the splash scene and runs it, for N seconds or
 * with no limit.
 */
using System;
using System.IO;
using Talletra.Logging;

namespace GolfMini.Host
{
    /// <summary>
    /// Starts the game: dotnet run --project host -- [--server 127.0.0.1:5080] [--server-cert server.pem] [--prefs prefs.json] [--seconds N]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = "127.0.0.1:5080", prefs = Path.Combine(Path.GetTempPath(), "golfmini-prefs.json");
            double seconds = double.PositiveInfinity;
            // Options come in name-value pairs; a last option without a value is ignored, and an
            // unknown name returns exit code 2 before anything starts.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": server = args[i + 1]; break;
                    case "--server-cert": BestHTTP.StandIn.Tls.TrustedCertificate = System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(File.ReadAllText(args[i + 1])); break;
                    case "--prefs": prefs = args[i + 1]; break;
                    // Invariant culture, so "2.5" means two and a half seconds in any locale.
                    case "--seconds": seconds = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            HostStart.Prepare(server, prefs);
            Logger.Config.AddRepository(new ConsoleLogRepository());
            HostStart.LoadSplash();
            HostStart.Run(double.IsInfinity(seconds) ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds));
            return 0;
        }
    }
}
