/*
 * Places a camera at a scene marker: while a camera transform is bound through Apply, each Update
 * either moves it from where this marker stood at Apply time toward the pose of the marker in Lerp
 * over Duration seconds, or copies this marker's pose onto it. Binding and unbinding go through
 * Apply and UnApply, which CameraCutManager calls; Update does nothing while no target is bound.
 */
using UnityEngine;

public class CameraCut : MonoBehaviour
{
	public enum AnimationType
	{
		Lerp,
		EaseInOutQuad,
		EaseOutBack
	}

	/// <summary>
	/// Picks the curve that turns elapsed time into the blend factor t in Update; only read while
	/// Lerp is set.
	/// </summary>
	public AnimationType myAnimatinType;

	[SerializeField]
	public int FieldOfView;

	[SerializeField]
	public CameraCut Lerp;

	[SerializeField]
	public float Duration;

	private float elapsed = 0f;
	private Vector3 start;
	private Quaternion from;

	private Transform myTransform;
	private Transform target;

	public bool isTemp = false;

	public static CameraCut Create(Transform parent, Vector3 localPosition, Quaternion localRotation, int fieldOfView = 0)
	{
		var gameObject = new GameObject();
		var cut = gameObject.AddComponent<CameraCut>();
		cut.FieldOfView = fieldOfView;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = localPosition;
		gameObject.transform.localRotation = localRotation;

		return cut;
	}

	public Transform Trasnform
	{
		get { return myTransform; }
	}

	void Awake()
	{
		myTransform = transform;
	}

	void Update()
	{
		if (target == null) return;

		if (Lerp != null)
		{
			elapsed += Time.deltaTime;

			var t = 0f;

			switch (myAnimatinType)
			{
				case AnimationType.Lerp :
					// Linear blend clamped at 1, e.g. Duration 2: after 0.5 s t is 0.25, and from
					// 2 s on the target sits on the Lerp marker's pose.
					t = Mathf.Min(1, elapsed / Duration);
					break;

				case AnimationType.EaseInOutQuad :
					// elapsed is clamped in place before easing, so the curve is never evaluated
					// past its end however long the cut stays bound.
					elapsed = Mathf.Min(Duration, elapsed);
					t = Island.Easing.EaseInOutQuart(elapsed, 0, 1, Duration);
					break;

				case AnimationType.EaseOutBack :
					elapsed = Mathf.Min(Duration, elapsed);
					t = Island.Easing.EaseOutBack(elapsed, 0, 1, Duration);
					break;
			}

			target.localPosition = Vector3.Lerp(start, Lerp.Trasnform.position, t);
			target.localRotation = Quaternion.Lerp(from, Lerp.Trasnform.rotation, t);
		}

		else if (isTemp)
		{
			target.position = myTransform.position;
			target.rotation = myTransform.rotation;
		}

		else
		{
			// This marker's world pose is written into the target's local position and rotation,
			// unlike the isTemp branch above, which writes world to world.
			target.localPosition = myTransform.position;
			target.localRotation = myTransform.rotation;
		}
	}

	public void Apply(Transform trans)
	{
		// CameraCutManager calls Apply every frame, so the start pose and timer are only captured
		// when a different transform is bound; re-applying the same one leaves the animation
		// running.
		if (target != trans)
		{
			target = trans;
			elapsed = 0f;
			start = myTransform.position;
			from = myTransform.rotation;
		}
	}

	public void UnApply(Transform trans)
	{
		// Only unbinds when this cut is bound to that transform, so a stale UnApply cannot detach
		// a camera bound elsewhere.
		if (target == trans)
		{
			target = null;
		}
	}
}
