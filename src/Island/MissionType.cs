namespace Island
{
	/// <summary>
	/// Kind of a mission (master mission_type); DreamNoteBlock shows the child "Type" + name.
	/// </summary>
	public enum MissionType
	{
		Quest = 1,
		Camp = 2,
	}
}
