using UnityEngine;

namespace Island.Quest
{
	/// <summary>
	/// A quest object a billboard can follow.
	/// </summary>
	public interface IObjectBase
	{
		QuestMapTile CurrentTile { get; }
		Transform Transform { get; }
		TargetPoint TargetPoint { get; }
	}
}
