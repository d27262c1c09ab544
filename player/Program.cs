using System.Collections.Generic;
using UnityEngine;

namespace Island.Player {
	/// <summary>
	/// The start: loads the first scene, Starting, and runs the frame loop (the game's log goes to standard output)
	/// until the game leaves the start (Starting and the download scene it opens), quits, or reaches the frame cap.
	/// Popups of the first launch are answered as a player would, a second after they show.
	/// </summary>
	public static class Program {
		public static int Main(string[] args) {
			int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 30 * 120;
			Host.RegisterAll();
			Application.LoadLevel("Starting");
			var seen = new Dictionary<Component, int>();
			bool left = EngineLoop.RunUntil(() => {
				Answer(seen);
				return Application.loadedLevelName != "Starting" && Application.loadedLevelName != "StartingDownload";
			}, maxFrames);
			if (!EngineLoop.HasQuit) PlayerPrefs.Save();
			Debug.Log(string.Format("[player] frame {0}: {1}", Time.frameCount,
				EngineLoop.HasQuit ? "the game quit" : left ? "scene changed to " + Application.loadedLevelName : "frame cap reached"));
			return left || EngineLoop.HasQuit ? 0 : 1;
		}

		/// <summary>Taps "agree" on the terms popup and "normal" on the graphics popup once each has shown for a second.</summary>
		static void Answer(Dictionary<Component, int> seen) {
			foreach (var p in Object.FindObjectsOfType<Island.UI.UseGuidePopup>())
				if (p.IsShow && Due(seen, p)) Tap(p.transform.Find("Positive").gameObject);
			foreach (var p in Object.FindObjectsOfType<Island.UI.TextPopup>())
				if (p.IsShow && Due(seen, p)) Tap(p.popup.negativeButton.gameObject);
		}

		static bool Due(Dictionary<Component, int> seen, Component popup) {
			int first;
			if (!seen.TryGetValue(popup, out first)) seen[popup] = first = Time.frameCount;
			return Time.frameCount - first == 30;
		}

		static void Tap(GameObject button) {
			Debug.Log("[player] tap " + button.GetComponentInChildren<UILabel>().text);
			UICamera.SimulateClick(button);
		}
	}
}
