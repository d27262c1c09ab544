namespace Island.Quest
{
	/// <summary>
	/// A person of the quest (the players); everything it needs is in NetworkCharacter.
	/// </summary>
	public abstract class Human : NetworkCharacter
	{
	}
}
