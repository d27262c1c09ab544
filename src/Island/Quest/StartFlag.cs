namespace Island.Quest
{
	/// <summary>
	/// Value of a tile's start_flag.
	/// </summary>
	public enum StartFlag
	{
		NONE = 0,
		START = 1,
	}
}
