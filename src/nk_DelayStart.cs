/// <summary>
/// Deactivates Obj in Awake and a coroutine started in Start reactivates it after DelayTime
/// seconds, one by default.
/// </summary>
public class nk_DelayStart : UnityEngine.MonoBehaviour {
	public UnityEngine.GameObject Obj;
	private float timetemp;
	public float DelayTime = 1f;

	private void Awake ()
	{
		Obj.SetActive(false);
	}

	private void Start ()
	{
		StartCoroutine(DelayStart());
	}

	private System.Collections.IEnumerator DelayStart ()
	{
		yield return new UnityEngine.WaitForSeconds(DelayTime);
		Obj.SetActive(true);
	}
}
