namespace Island
{
	/// <summary>
	/// looks.sex as the server sends it: 1 man, 2 woman.
	/// </summary>
	public enum Sex
	{
		Man = 1,
		Woman = 2,
	}
}
