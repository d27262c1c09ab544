/*
 * Enemy run by a delegate state machine that Update calls each frame. Idle faces targetObj and
 * switches to approaching when the target is farther than attackAreaDistance. Otherwise it counts
 * down a random number of frames, then walks in a random direction relative to its facing. The
 * walk ends when its own frame count runs out or the target comes within playerNearDistance.
 * hitPlayerAttack switches to Crouch for the clip's length before returning to Idle. Movement goes
 * through the CharacterController, with gravity accumulated while no ground is found below.
 */
using UnityEngine;

public class tkEnemy : MonoBehaviour {

	protected CharacterController controller;
	protected Transform myTransform;
	protected GameObject myGameObject;

	protected Transform character;
	protected Animation characterAnimation;
	protected float currentAnimationTime;

	public GameObject targetObj;

	protected float speed = 3.0f;
	
	/// <summary>
	/// Both wait times count frames, since each is decremented once per state call.
	/// </summary>
	private int		IdleWaitTime;
	private int		MoveWaitTime;
	/// <summary>
	/// Index into DirectionVec: 0 left, 1 right, 2 forward, 3 back.
	/// </summary>
	private int		AroundDirection;
	private float	attackAreaDistance 	= 5.0f;
	private float	playerNearDistance  = 1.0f;
	
	//	方向
	private Vector3[] DirectionVec = new Vector3[]{Vector3.left,Vector3.right,Vector3.forward,Vector3.back};
	
	public Vector3 GravityVelocity = Vector3.zero;
	protected readonly Vector3 Gravity = Vector3.down * 9.8f;
	
	private string	StrAnim_Idle = "0131_sheepRelax";
	private string	StrAnim_Move = "0121_sheepWalk";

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
	
	void Awake()
	{
		myTransform = transform;
		myGameObject = gameObject;
		controller = GetComponent<CharacterController>();
		characterAnimation = GetComponent<Animation>();
	}


	// Use this for initialization
	void Start () 
	{
		currentState = StateIdle;
	}
	
	// Update is called once per frame
	void Update () {
		if (currentState == null) return;
		currentState();
	}

	// ターゲットの方を向く
	private void LookAtTarget()
	{
		if (targetObj != null) {
			myTransform.LookAt (targetObj.transform.position);
		}
	}
	
	// プレイヤーの攻撃が当たった時のエネミー動作
	public void hitPlayerAttack()
	{
		UnityEngine.Debug.Log("++ hitPlayerAttack");
		Crouch();
	}

	public bool IsGrounded { get {
		RaycastHit hit;
		// Grounded means the ray hits something within 0.025 units below the pivot.
		return Physics.Raycast(myTransform.position, Vector3.down, out hit, 0.025f);
	} }
	
	protected virtual float GravityFactor {
		get { return 1.0f; }
	}
	
	protected virtual void IncrementGravity() {
		// While airborne, velocity grows by 9.8 per second times GravityFactor, reaching about 4.9
		// downward after half a second.
		if (IsGrounded) GravityVelocity = Vector3.zero;
		else GravityVelocity += Gravity * GravityFactor * Time.deltaTime;
	}

	void ClearAnimationTime()
	{
		currentAnimationTime = 0;
	}
	
	public void Crouch()
	{
		ClearAnimationTime();
		currentState = StateCrouch;
	}

	void StateIdle()
	{
		characterAnimation.CrossFade(StrAnim_Idle);
        LookAtTarget();

		// 遠ざかると近づく
		if ((targetObj.transform.position - this.Position).magnitude > attackAreaDistance) {
			currentState = StateApporoach;
			return;
		}

		// IdleWaitTime starts at 0 and Start enters Idle without ChangeStateIdle, so the first
		// idle frame already starts a wander.
		IdleWaitTime--;
		
		// 待ち時間を終えたら、周囲に移動
		if(IdleWaitTime <= 0)
			ChangeStateMoveAround();
	}
	
	// 移動
	private void EnemyMoveTo(Vector3 move) {
		// 重力
		IncrementGravity();
		
		// 移動
		controller.Move(move + GravityVelocity * Time.deltaTime);
	}

	private void ChangeStateIdle()
	{
		currentState = StateIdle;
		// Random.Range with ints excludes the max, giving 30 to 119 frames.
		IdleWaitTime = Random.Range(30,120);

	}
	
	private void StateMoveAround()
	{
		characterAnimation.CrossFade(StrAnim_Move);
		LookAtTarget();

		// Because LookAtTarget has just turned toward the target, forward (index 2) heads toward
		// it and back heads away from it.
		Vector3 direction = myTransform.TransformDirection(DirectionVec[AroundDirection]);
		Debug.Log("++ direction : " + direction);
		// Wander speed is speed minus 1.5, which is 1.5 units per second.
		EnemyMoveTo(direction * (speed-1.5f) * Time.deltaTime);
		
		MoveWaitTime--;
		// 時間切れになったら
		if(MoveWaitTime <= 0) {
			// 立ち止まり
			ChangeStateIdle();
		}

		if ((targetObj.transform.position - this.Position).magnitude < playerNearDistance) {
			// 立ち止まり
			ChangeStateIdle();
		}

	}

	private void ChangeStateMoveAround()
	{
		MoveWaitTime = Random.Range(40,150);
		AroundDirection = Random.Range(0,4);
		
		if ((targetObj.transform.position - this.Position).magnitude < playerNearDistance) {
			// Close to the target, forward is swapped for back so the wander does not walk into
			// it.
			if (AroundDirection == 2) {
				AroundDirection = 3;
			}
		}
		currentState = StateMoveAround;
	}

	void StateApporoach()
	{
		characterAnimation.CrossFade(StrAnim_Move);
        LookAtTarget();

		if ((targetObj.transform.position - this.Position).magnitude > attackAreaDistance) {
			Vector3 direction = myTransform.TransformDirection(Vector3.forward);
			EnemyMoveTo(direction * speed * Time.deltaTime);
		}
		else {
			// 立ち止まり
			currentState = StateIdle;
		}
	}

	void StateCrouch()
	{
		currentAnimationTime += Time.deltaTime;
		characterAnimation.CrossFade("Crouch");
		if (characterAnimation["Crouch"].length < currentAnimationTime)
		{
			currentState = StateIdle;
		}
	}
}
