namespace Island.Player {
	/// <summary>
	/// The host's part: registers the objects that the game's scenes and prefabs would hold, area by area
	/// (each area's file implements its partial method).
	/// </summary>
	public static partial class Host {
		public static void RegisterAll() {
			RegisterCommon();
			RegisterStart();
			RegisterAccount();
			RegisterCamp();
			RegisterQuest();
			RegisterTutorial();
			RegisterTutorialQuest();
		}

		static partial void RegisterCommon();
		static partial void RegisterStart();
		static partial void RegisterAccount();
		static partial void RegisterCamp();
		static partial void RegisterQuest();
		static partial void RegisterTutorial();
		static partial void RegisterTutorialQuest();
	}
}
