// The host's common part: the persistent managers' and the popups' prefabs, and the UI root that every scene holds.
using System;
using UnityEngine;

namespace Island.Player {
	public static partial class Host {
		/// <summary>The object at path ("A/B/C") under root, made where missing, with the components given.</summary>
		public static GameObject Child(GameObject root, string path, params Type[] components) {
			var t = root.transform;
			foreach (var name in path.Split('/')) {
				var c = t.Find(name);
				if (c == null) { c = new GameObject(name).transform; c.parent = t; }
				t = c;
			}
			foreach (var type in components) if (t.gameObject.GetComponent(type) == null) t.gameObject.AddComponent(type);
			return t.gameObject;
		}

		public static T Get<T>(GameObject root, string path) where T : Component {
			return Child(root, path, typeof(T)).GetComponent<T>();
		}

		/// <summary>A prefab at a Resources path, built when first loaded.</summary>
		public static void Prefab(string path, Func<GameObject> build) {
			EngineLoop.RegisterResource(path, () => EngineLoop.Prefab(build));
		}

		/// <summary>
		/// "UI Root" (UIRoot, UIManager) with its "Camera" (Camera, UICamera), as every scene has it; the orientation
		/// observer (kept across scenes) is made with the first one.
		/// </summary>
		public static GameObject UIScene() {
			if (OrientationObserver.Instance == null && UnityEngine.Object.FindObjectOfType<OrientationObserver>() == null)
				new GameObject("OrientationObserver", typeof(OrientationObserver));
			var root = new GameObject("UI Root", typeof(UIRoot), typeof(Island.UI.UIManager));
			Child(root, "Camera", typeof(Camera), typeof(UICamera));
			return root;
		}

		static partial void RegisterCommon() {
			// Sounds and pictures of the bundles: blank, one a path.
			EngineLoop.RegisterBundleAsset("Sounds/", path => new AudioClip { name = path.Substring(7), length = 1f });
			EngineLoop.RegisterBundleAsset("Images/", path => new Texture2D(1, 1));
			Prefab("Prefabs/Common/TransitionManager", () => {
				var g = new GameObject("TransitionManager");
				Get<SpriteRenderer>(g, "Black").sharedMaterial = new Material((Shader)null) { color = new Color(0, 0, 0, 0) };
				g.AddComponent<TransitionManager>();
				return g;
			});
			Prefab("Prefabs/UI/BlackBg", () => {
				var g = new GameObject("BlackBg", typeof(UIPanel), typeof(TweenAlpha));
				Child(g, "Texture", typeof(UITexture), typeof(UIEventListener));
				g.AddComponent<Island.UI.BlackBg>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/ContainerPopup", () => {
				var g = new GameObject("ContainerPopup", typeof(UIPanel));
				Child(g, "Frame/Title/Label", typeof(UILabel));
				Child(g, "Frame/Close", typeof(Island.UIButton));
				Child(g, "Frame/Container", typeof(UIWidget));
				foreach (var side in new[] { "Frame/Positive", "Frame/Negative" }) {
					Child(g, side, typeof(UIAnchor), typeof(Island.UIButton));
					Child(g, side + "/Label", typeof(UILabel));
				}
				Child(g, "Frame/Positive/Diamond/Label", typeof(UILabel));
				g.AddComponent<Island.UI.ContainerPopup>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/TextPopup", () => {
				var g = new GameObject("TextPopup", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel));
				g.AddComponent<Island.UI.TextPopup>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/UseGuidePopup", () => {
				var g = new GameObject("UseGuidePopup", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel));
				foreach (var side in new[] { "Positive", "Negative" }) {
					Child(g, side, typeof(Island.UIButton));
					Child(g, side + "/Label", typeof(UILabel));
				}
				var guide = Get<UILabel>(g, "Guide/Label");
				g.AddComponent<Island.UI.UseGuidePopup>().lbGuideButton = guide;
				return g;
			});
		}
	}
}
