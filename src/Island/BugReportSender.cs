using UnityEngine;

namespace Island
{
	/// <summary>
	/// Reports a fault the game ran into (logged as an error).
	/// </summary>
	public class BugReportSender
	{
		static BugReportSender instance;

		public static BugReportSender Instance { get { return instance ?? (instance = new BugReportSender()); } }

		public void SendBugReports(object reason)
		{
			Debug.LogError("bug report: " + reason);
		}
	}
}
