namespace Island
{
	/// <summary>
	/// A concrete resource (an item pair, ...) that a ResourcePair stands for.
	/// </summary>
	public interface IResource
	{
		ResourceType ResourceType { get; }
	}
}
