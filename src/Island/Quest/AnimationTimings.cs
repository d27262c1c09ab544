namespace Island.Quest
{
	/// <summary>
	/// Points of a played clip that Animation.Observe reports.
	/// </summary>
	public enum AnimationTimings
	{
		Begin,
		Impact,
		End,
	}
}
