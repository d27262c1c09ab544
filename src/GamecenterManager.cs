/// <summary>
/// Game Center / Play Games achievements. Off the phone there is no service: unlocked ids are only kept.
/// </summary>
public class GamecenterManager
{
	static GamecenterManager instance;
	public static GamecenterManager Instance { get { return instance ?? (instance = new GamecenterManager()); } }

	public readonly System.Collections.Generic.List<string> Unlocked = new System.Collections.Generic.List<string>();

	public void UnlockAchievement(string id, int percent = 100)
	{
		if (!Unlocked.Contains(id)) Unlocked.Add(id);
	}

	public void ShowAchivements(System.Action onShow, System.Action onClose)
	{
	}
}
