using System;
using UnityEngine;

namespace Island.Tests {
	/// <summary>
	/// A fresh world for one test: the engine, the room server and (when asked) the game-server stand-in, reached
	/// through the proxy setting as the game reaches it.
	/// </summary>
	public static class World {
		static GameServer.Server server;
		static readonly string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "island-tests-" + Environment.ProcessId);

		static World() {
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { System.IO.Directory.Delete(data, true); } catch (Exception) { } };
		}

		public static void Reset() {
			// Saved PlayerPrefs and master data go apart from the start's (player/) and other test runs'.
			Environment.SetEnvironmentVariable("ISLAND_DATA_PATH", data);
			Island.API.ClearRequestQueue();
			EngineLoop.Reset();
			RoomServer.Reset();
			Island.Player.Host.RegisterAll();
		}

		/// <summary>Starts the server once, gives it a fresh state and points http_proxy at it.</summary>
		public static GameServer.Server Server(GameServer.State state = null) {
			if (server == null) {
				server = new GameServer.Server();
				server.Log = _ => { };
				server.Start(0);
			}
			server.State = state ?? new GameServer.Server().State;
			server.Received.Clear();
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
			return server;
		}
	}
}
