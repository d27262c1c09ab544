namespace Island
{
	/// <summary>
	/// Which part of the diamond balance a change goes to.
	/// </summary>
	public enum DiamondType
	{
		Free,
		Paid,
		Debug,
	}
}
