namespace Island.Player {
	/// <summary>
	/// The host's part: registers the objects that the game's scenes and prefabs would hold, area by area
	/// (each area's file implements its partial method).
	/// </summary>
	public static partial class Host {
		public static void RegisterAll() {
			// The UUID the device keeps in its Android preferences, which the game reads through the activity.
			typeof(OSInfo).GetField("uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(Singleton<OSInfo>.Instance, UnityEngine.SystemInfo.deviceUniqueIdentifier);
			RegisterCommon();
			RegisterStart();
			RegisterAccount();
			RegisterCamp();
			RegisterQuest();
			RegisterTutorial();
			RegisterTutorialQuest();
			RegisterTools();
		}

		static partial void RegisterCommon();
		static partial void RegisterStart();
		static partial void RegisterAccount();
		static partial void RegisterCamp();
		static partial void RegisterQuest();
		static partial void RegisterTutorial();
		static partial void RegisterTutorialQuest();
		static partial void RegisterTools();
	}
}
