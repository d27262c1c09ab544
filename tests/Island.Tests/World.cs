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
			// The server's clock is the engine's: a start fixed at each reset plus engine time, so dates on both sides agree
			// however fast the frames run. The server reads it only while the engine waits for its answer.
			GameServer.State.Clock = () => start + (long)Time.realtimeSinceStartup;
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { System.IO.Directory.Delete(data, true); } catch (Exception) { } };
		}

		static long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public static void Reset() {
			start = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), GameServer.State.Clock());   // engine time starts again at 0
			// Saved PlayerPrefs and master data go apart from the start's (player/) and other test runs'.
			Environment.SetEnvironmentVariable("ISLAND_DATA_PATH", data);
			Island.API.ClearRequestQueue();
			EngineLoop.Reset();
			RoomServer.Reset();
			Island.Pool.UnloadAllAssetBundles();                           // no bundle download carries over, as at a new start:
			Island.Pool.AssetBundles.Clear();                              // nor its list, nor what it cached
			Island.Pool.commonCache.Clear();
			FreshNetworkManager();
			Island.Player.Host.RegisterAll();
		}

		// NetworkManager's static state outlives the engine's reset: the connection state it follows frame by frame stops,
		// objects the reset dropped without OnDestroy still listen to the room's events, and its object is gone. All are
		// made new, as a new start of the app would have them.
		static void FreshNetworkManager() {
			var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			typeof(NetworkManager).GetField("detailedState", statics).SetValue(null, ToReactivePropertyExtention.ToReactiveProperty(
				UniRx.Observable.Select(UniRx.Observable.EveryUpdate(), _ => PhotonNetwork.connectionStateDetailed), PhotonNetwork.connectionStateDetailed));
			var events = new UniRx.Subject<ReceiveRaiseEventParam>();
			typeof(NetworkManager).GetField("onEventCall", statics).SetValue(null, events);
			typeof(NetworkManager).GetProperty("OnEventCall").SetValue(null, UniRx.Observable.AsObservable(events));
			if (UnityEngine.Object.FindObjectOfType<NetworkManager>() == null) new GameObject("NetworkManager").AddComponent<NetworkManager>();
			if (PhotonNetwork.OnEventCall != null)
				PhotonNetwork.OnEventCall = (EventCallback)Delegate.Combine(Array.FindAll(PhotonNetwork.OnEventCall.GetInvocationList(),
					d => !(d.Target is UnityEngine.Object) || (UnityEngine.Object)d.Target != null));
			// The screen stack is static too: a transition cut off by the reset never finishes, so a new start has none.
			Island.UI.Fragments.ClearStack();
			((global::ReactiveProperty<bool>)typeof(Island.UI.Fragments).GetField("isRunning", statics).GetValue(null)).Value = false;
			Island.UI.Base.WorldMapManager.swWorldMap = false;              // nor is the world map open
			// Nor does it have touch listeners: those of the objects torn down go.
			foreach (var f in typeof(EasyTouch).GetFields(statics))
				if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
			// Nor the guide's tips cached in the scenes torn down.
			Island.Tutorial.CTips.Instance.ClearCache();
		}

		/// <summary>What the download scene gets (LoadAssets): the master data, the bundle list and the bundles cached at the start.</summary>
		public static void Download() {
			bool done = false;
			SingletonMonobehaviour.Instance.StartCoroutine(Then(Island.LoadAssets.Download(), () => done = true));
			Xunit.Assert.True(EngineLoop.RunUntil(() => done, 300));
		}

		/// <summary>A launch of the installed game as a player has it: the start, the download, the title and a tap on it,
		/// then frames until the scene the title leads to is loaded.</summary>
		public static void ThroughTitle(string scene) {
			PlayerPrefs.SetInt(Island.GameManager.InstalledKey, 1);
			Application.LoadLevel("Starting");
			Xunit.Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Top", 600));
			Xunit.Assert.True(EngineLoop.RunUntil(() => server.Received.Exists(r => r.Path == "Top/index"), 30));
			EngineLoop.Run(30);
			UICamera.SimulateClick(GameObject.Find("UI Root/Camera/Container"));
			Xunit.Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == scene, 60), "scene " + Application.loadedLevelName);
		}

		static System.Collections.IEnumerator Then(System.Collections.IEnumerator e, Action done) { yield return e; done(); }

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
