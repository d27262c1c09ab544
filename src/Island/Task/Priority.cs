namespace Island.Task
{
	/// <summary>
	/// Task order: TaskManager runs the highest (int) value first.
	/// </summary>
	public enum Priority
	{
		Lowest,
		Default,
		Higher,
		Highest,
	}
}
