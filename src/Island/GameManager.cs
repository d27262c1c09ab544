using UnityEngine;
using UniRx;
using Island.Model;

namespace Island
{
	/// <summary>
	/// The app-wide manager, made on first use and kept across scenes. It starts the persistent
	/// game objects (tutorial controller, guide explanations, billing, local push, remote push),
	/// holds app state and wraps the native push, LINE and ad plug-ins.
	/// </summary>
	public partial class GameManager : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs flag that the first download has finished.
		/// </summary>
		public const string InstalledKey = "Installed";
		const string GuideScenarioKey = "GuideScenarioFlag";

		static GameManager instance;
		static string guideScenario;

		public static GameManager Instance
		{
			get
			{
				if (instance == null) {
					new GameObject("GameManager").AddComponent<GameManager>();
				}
				return instance;
			}
		}

		public static TutorialState TutorialStateNo = TutorialState.None;
		public static bool IsDebug;

		/// <summary>
		/// True when an earlier start got through the first download (read once at start).
		/// </summary>
		public static bool Installed { get { return Instance.installed; } }

		/// <summary>
		/// Screen size at start, before any resolution change.
		/// </summary>
		public static Vector2 OriginalScreenSize { get { return Instance.originalScreenSize; } }

		/// <summary>
		/// Comma list of guide scenarios already read, kept in PlayerPrefs.
		/// </summary>
		public static string fGuideScenario
		{
			get { return guideScenario ?? (guideScenario = PlayerPrefs.GetString(GuideScenarioKey, string.Empty)); }
			set { guideScenario = value; }
		}

		bool installed;
		Vector2 originalScreenSize;

		/// <summary>
		/// While true, coming back to the app refreshes coins and diamonds from the server; a
		/// purchase turns it off until the store has answered.
		/// </summary>
		public bool EnableSyncUserData { get; set; }

		public LocalPushPlugin LocalPush { get; private set; }
		public RemotePushNotification RemotePush { get; private set; }
		public LinePluginWrapper LinePlugin { get; private set; }
		public AdWordsPlugin AdWords { get; private set; }

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			installed = PlayerPrefs.GetInt(InstalledKey, 0) == 1;
			originalScreenSize = new Vector2(Screen.width, Screen.height);
			EnableSyncUserData = true;

			LocalPush = new LocalPushPlugin();
			LinePlugin = new LinePluginWrapper();
			AdWords = new AdWordsPlugin();
			RemotePush = gameObject.AddComponent<RemotePushNotification>();
			StartPersistentObjects();
		}

		partial void StartPersistentObjects();

		void OnApplicationPause(bool paused)
		{
			if (!paused && EnableSyncUserData && TutorialStateNo == TutorialState.None && Timer.Ready) {
				API.GetUserData().Subscribe(r => User.Instance.Update(r.GetJson()["user_data"]));
			}
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
