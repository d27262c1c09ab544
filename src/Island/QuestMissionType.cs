namespace Island
{
	/// <summary>
	/// Clear condition of a quest stage (server clear_type).
	/// </summary>
	public enum QuestMissionType
	{
		GatherItem = 1,
		GoalGate = 2,
		TutorialQuestX = 99,
	}
}
