// The host's start part: what the scenes Starting, StartingDownload and Top hold.
using UnityEngine;

namespace Island.Player {
	public static partial class Host {
		static partial void RegisterStart() {
			// The push plugin gets its device token first, before any of the scenes below is
			// registered.
			SydaBex.RemotePushNotificationPlugin.SetDeviceToken("host-device-token");
			EngineLoop.RegisterScene("Starting", () => {
				var ui = UIScene();
				Child(ui, "Camera/WebViewBlock").AddComponent<Island.UI.WebViewBlock>();
				var guide = Child(ui, "Camera/Guide");
				var go = new GameObject("StartingManager");
				// The manager object stays inactive while its component is added and its fields
				// are filled, because Unity runs Awake and OnEnable only when the object is
				// switched on below, so those callbacks already see the guide and its labels.
				go.SetActive(false);
				var m = go.AddComponent<StartingManager>();
				m.m_objGuide = guide;
				m.m_lblTitle = Get<UILabel>(guide, "Title");
				m.m_lblBody = Get<UILabel>(guide, "Body");
				go.SetActive(true);
			});
			EngineLoop.RegisterScene("StartingDownload", () => {
				var ui = UIScene();
				var go = new GameObject("StartingDownloadManager");
				go.SetActive(false);
				var m = go.AddComponent<StartingDownloadManager>();
				m.m_objLoadScreen = Child(ui, "Camera/LoadScreen");
				m.m_uiManager = ui.GetComponent<Island.UI.UIManager>();
				go.SetActive(true);
			});
			EngineLoop.RegisterScene("Top", () => {
				var ui = UIScene();
				Child(ui, "Camera/Container", typeof(Island.UIButton));
				Child(ui, "Camera/Container/Title");
				Child(ui, "Camera/AppVersion", typeof(UILabel));
				Child(ui, "Camera/CacheClear", typeof(Island.UIButton));
				// Login is made after the container, title, version label and cache button, so
				// those parts already exist when it is added.
				new GameObject("Login", typeof(Island.Top.Login));
			});
		}
	}
}
