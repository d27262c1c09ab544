namespace Island
{
	/// <summary>
	/// Scene kind that decides context-dependent values (SceneManager.CurrentScene).
	/// </summary>
	public enum Scene
	{
		Other,
		Base,
		Quest,
	}
}
