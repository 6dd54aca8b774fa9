// Stand-in for the game's server: starts GameServerStandIn on http://127.0.0.1:<port> (--port N, default 5080).
namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int i = Array.IndexOf(args, "--port");
			int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 5080;
			using var server = GameServerStandIn.Start(port);
			server.Settings.LogToConsole = true;
			Console.WriteLine("Game server stand-in listening on http://" + server.Endpoint + " (Ctrl+C to stop)");
			server.WaitForShutdown();
		}
	}
}
