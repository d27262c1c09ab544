namespace Island.Model
{
	/// <summary>
	/// looks.sex values.
	/// </summary>
	public static class Gender
	{
		public const int Male = 1;
		public const int Female = 2;
	}
}
