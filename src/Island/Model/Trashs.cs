namespace Island.Model
{
	/// <summary>
	/// Trash lying in a camp (the player's own or a friend's).
	/// </summary>
	public class Trashs<T> : Iterator<T> where T : new()
	{
	}
}
