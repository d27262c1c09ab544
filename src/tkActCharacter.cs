/*
 * Player character run by a delegate state machine, in which Update calls whatever currentState
 * holds. Idle plays Stand and, on Fire1, switches to PickUp and spawns an attack bullet at
 * AtkPoint. PickUp returns to Idle once its clip length has elapsed.
 */
using UnityEngine;

public class tkActCharacter : MonoBehaviour {

	protected CharacterController controller;
	protected Transform myTransform;
	protected GameObject myGameObject;

	protected Transform character;
	protected Animation characterAnimation;
	protected float currentAnimationTime;

	protected float speed = 6.0f;

	protected delegate void CurrentState();
	protected CurrentState currentState;

	public Vector3 Position {
		get {
			return myTransform.position;
		}
		set {
			myTransform.position = value;
		}
	}
	
	public Quaternion Rotation {
		get {
			return character.rotation;
		}
	}

	public Transform attackPoint;
	public GameObject attackPrefab;

	void Awake()
	{
		myTransform = transform;
		myGameObject = gameObject;
		controller = GetComponent<CharacterController>();
		characterAnimation = GetComponent<Animation>();
		
		// Needs a child named AtkPoint; otherwise Find returns null and this line throws.
		attackPoint = myTransform.Find("AtkPoint").transform;
	}


	// Use this for initialization
	void Start () 
	{
		currentState = StateIdle;
	}
	
	// Update is called once per frame
	void Update () {
		
		// currentState stays null until Start assigns StateIdle.
		if (currentState == null) return;
		currentState();
	}

	void ClearAnimationTime()
	{
		currentAnimationTime = 0;
	}

	void PickUp()
	{
		ClearAnimationTime();
		currentState = StatePickUp;
	}

	void StateIdle()
	{
		characterAnimation.CrossFade("Stand");
		if (Input.GetButton("Fire1"))
		{
			PickUp();
			GameObject obj_effect = Island.Util.Instantiate("Prefabs/Quest/AtkBullet", attackPoint.transform.position, attackPoint.transform.rotation);
			// Parenting makes the bullet follow the character's later movement.
			obj_effect.transform.parent = myTransform;
		}
	}

	void StateRun()
	{
	}


	void StatePickUp()
	{
		currentAnimationTime += Time.deltaTime;
		characterAnimation.CrossFade("PickUp");
		// With a 1.2 s clip, for example, Idle resumes on the first frame the accumulated time
		// passes 1.2 s.
		if (characterAnimation["PickUp"].length < currentAnimationTime)
		{
			currentState = StateIdle;
		}
	}
}
