namespace Island
{
	/// <summary>
	/// Plain lazy singleton: the first Instance read creates the one T.
	/// </summary>
	public class Singleton<T> where T : class, new()
	{
		static T instance;

		public static T Instance
		{
			get { return instance ?? (instance = new T()); }
		}
	}
}
