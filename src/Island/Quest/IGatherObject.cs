using Island.Model.Quest;

namespace Island.Quest
{
	/// <summary>
	/// A quest object that drops items when attacked (tree, rock, fish, animal).
	/// </summary>
	public interface IGatherObject
	{
		GatherObjectModel Model { get; }
	}
}
