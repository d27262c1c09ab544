/// <summary>
/// Turns the object each frame toward a target, which is Obj or the main camera when Obj is null.
/// The object is destroyed once LifeTime seconds have passed, unless LifeTime is 0. The object
/// looks at the camera position minus the camera-to-object offset, so it faces away along that
/// offset. Horizontal keeps only the offset's y, Vertical only its x, and Y_only keeps just the
/// yaw; Never leaves the switch untouched. Roll is then zeroed, and Z_flip also negates pitch and
/// adds 180 degrees of yaw.
/// </summary>
public class nk_Builbord : UnityEngine.MonoBehaviour {
	public UnityEngine.GameObject Obj;
	public float LifeTime;
	public CameraFacingMode billboarding;
	public bool Z_flip;
	private UnityEngine.Transform mainCamTransform;
	private UnityEngine.Transform myTransform;
	private float timetemp;
	private UnityEngine.Vector3 lookAtVector;

	private void Awake ()
	{
		if (Obj == null)
		{
			mainCamTransform = UnityEngine.Camera.main.transform;
		}
		else
		{
			mainCamTransform = Obj.transform;
		}
	}

	private void Start ()
	{
		timetemp = UnityEngine.Time.time;
		myTransform = transform;
	}

	private void Update ()
	{
		if (UnityEngine.Time.time < timetemp + LifeTime || LifeTime == 0f)
		{
			Camera_BillboardingMode();
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void Camera_BillboardingMode ()
	{
		lookAtVector = myTransform.position - mainCamTransform.position;
		switch (billboarding)
		{
		case CameraFacingMode.BillBoard:
			myTransform.LookAt(mainCamTransform.position - lookAtVector);
			break;
		case CameraFacingMode.Horizontal:
			lookAtVector.x = lookAtVector.z = 0f;
			myTransform.LookAt(mainCamTransform.position - lookAtVector);
			break;
		case CameraFacingMode.Vertical:
			lookAtVector.y = lookAtVector.z = 0f;
			myTransform.LookAt(mainCamTransform.position - lookAtVector);
			break;
		case CameraFacingMode.Y_only:
			myTransform.LookAt(mainCamTransform.position - lookAtVector);
			myTransform.eulerAngles = new UnityEngine.Vector3(0f, myTransform.eulerAngles.y, 0f);
			break;
		}
		if (Z_flip)
		{
			myTransform.eulerAngles = new UnityEngine.Vector3(myTransform.eulerAngles.x * -1f, myTransform.eulerAngles.y + 180f, 0f);
		}
		else
		{
			myTransform.eulerAngles = new UnityEngine.Vector3(myTransform.eulerAngles.x, myTransform.eulerAngles.y, 0f);
		}
	}

	public enum CameraFacingMode
	{
		BillBoard = 0,
		Horizontal = 1,
		Vertical = 2,
		Never = 3,
		Y_only = 4,
	}
}
