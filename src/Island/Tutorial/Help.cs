namespace Island.Tutorial
{
	/// <summary>
	/// Requests a tutorial step sends back to TutorialController.
	/// </summary>
	public enum Help
	{
		TutorialIsOver,
	}
}
