namespace Island.Tutorial
{
	public static partial class Extention
	{
		/// <summary>
		/// Whether the guide has already explained this feature.
		/// </summary>
		public static bool IsDone(this Setsumei setsumei)
		{
			return Kinou.IsDone(setsumei);
		}
	}
}
