using UnityEngine;

/// <summary>
/// Bridge to the official player community, which opens in the device's browser.
/// </summary>
public static class CommunityBridge
{
	public const string OfficialCommunityURL = "http://community.example/official";

	public static void officialCommunityHandler()
	{
		Application.OpenURL(OfficialCommunityURL);
	}
}
