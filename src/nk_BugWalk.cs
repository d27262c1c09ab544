/// <summary>
/// Makes the object wander around its parent. A coroutine picks a goal on a square of side val
/// centered on the parent's position, from -1 to 1 on x and z when val is 2. It turns the object's
/// yaw toward that goal, then waits 0 to 3 seconds before picking again. Update moves toward the
/// goal with SmoothDamp, using speed as the smoothing time. Awake needs a parent transform.
/// </summary>
public class nk_BugWalk : UnityEngine.MonoBehaviour {
	public UnityEngine.GameObject parent;
	private UnityEngine.Vector3 goal;
	private UnityEngine.Transform myTransform;
	private UnityEngine.Transform paTransform;
	private UnityEngine.Vector3 lookAtVector;
	public float val = 2f;
	public float speed = 2f;
	private UnityEngine.Vector3 velocity = UnityEngine.Vector3.zero;

	private void Awake ()
	{
		goal = UnityEngine.Vector3.zero;
		myTransform = transform;
		parent = myTransform.parent.gameObject;
		paTransform = parent.transform;
	}

	private void Start ()
	{
		StartCoroutine(changeGoal());
	}

	private void Update ()
	{
		transform.position = UnityEngine.Vector3.SmoothDamp(transform.position, goal, ref velocity, speed);
	}

	private void LookAt ()
	{
		myTransform.LookAt(goal);
		myTransform.eulerAngles = new UnityEngine.Vector3(0f, myTransform.eulerAngles.y, 0f);
	}

	private System.Collections.IEnumerator changeGoal ()
	{
		while (true)
		{
			goal = new UnityEngine.Vector3(UnityEngine.Random.value * val - val * 0.5f, 0f, UnityEngine.Random.value * val - val * 0.5f) + paTransform.position;
			LookAt();
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.value * 3f);
		}
	}
}
