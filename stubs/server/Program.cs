// Stand-in for the game's server: starts GameServerStandIn on https://127.0.0.1:<port> (--port N, default 5080)
// with a self-signed certificate made at start, written as PEM to --cert FILE for the client to trust.
namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int i = Array.IndexOf(args, "--port");
			int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 5080;
			int c = Array.IndexOf(args, "--cert");
			using var server = GameServerStandIn.Start(port);
			if (c >= 0 && c + 1 < args.Length)
				File.WriteAllText(args[c + 1], server.Certificate.ExportCertificatePem());
			server.Settings.LogToConsole = true;
			Console.WriteLine("Game server stand-in listening on https://" + server.Endpoint + " (Ctrl+C to stop)");
			server.WaitForShutdown();
		}
	}
}
