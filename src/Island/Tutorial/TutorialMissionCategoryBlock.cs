using Island.UI.Base;

namespace Island.Tutorial
{
	/// <summary>
	/// The dream note's category page as the tutorial shows it.
	/// </summary>
	public class TutorialMissionCategoryBlock : MissionCategoryBlock
	{
	}
}
