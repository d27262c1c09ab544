namespace Island.UI
{
	/// <summary>
	/// Global switch that blocks touches on the UI while a screen change or request runs.
	/// </summary>
	public static class UITouchGuard
	{
		public static bool IsEnable { get; private set; } = true;

		public static void EnableTouch() { IsEnable = true; }

		public static void DisableTouch() { IsEnable = false; }
	}
}
