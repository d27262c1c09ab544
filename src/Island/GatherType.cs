namespace Island
{
	/// <summary>
	/// How an item is gathered in a quest (master gather_type).
	/// </summary>
	public enum GatherType
	{
		None,
		Tree,
		Mine,
		Fishing,
		Hunting,
	}
}
