namespace Island.Tutorial
{
	/// <summary>
	/// Camera shake settings of TutorialQuestCameraWork.ChangeJitterSetting: Off stops it, Dead
	/// leaves it on as it is.
	/// </summary>
	public enum JiiterMode
	{
		Off = 0,
		Setting1 = 1,
		Setting2 = 2,
		Dead = 3,
	}
}
