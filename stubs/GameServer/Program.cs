// Game-server stand-in's start: port from the first argument or ISLAND_SERVER_PORT (default 8080); "new" as second argument starts a fresh install.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ISLAND_SERVER_PORT");
			var server = new Server();
			if (args.Length > 1 && args[1] == "new") server.State = State.NewInstall(server.Master);
			server.Start(string.IsNullOrEmpty(setting) ? 8080 : int.Parse(setting));
			Console.WriteLine("game-server stand-in on http://127.0.0.1:" + server.Port + "/ (use it as http_proxy)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
