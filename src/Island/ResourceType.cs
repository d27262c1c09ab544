namespace Island
{
	/// <summary>
	/// Kind of a resource pair (server resource_type).
	/// </summary>
	public enum ResourceType
	{
		Item = 1,
		Facility,
		Coin,
		Diamond,
	}
}
