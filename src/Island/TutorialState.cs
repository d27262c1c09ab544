namespace Island
{
	/// <summary>
	/// Tutorial steps in the order TutorialController walks them; the value is the server's
	/// tutorial_scene + 1. None (tutorial over) sorts after End, so `&lt; End` means "still in it".
	/// </summary>
	public enum TutorialState
	{
		Question = 1,
		Register,
		Quest1,
		BaseCampKoya1,
		Yashinomi,
		BaseCampKoya2,
		Matching,
		BaseCampKoya3,
		End,
		None,
	}
}
