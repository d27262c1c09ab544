/*
 * Projectile that moves along relativeDirection, rotated by its own rotation, at Speed units per
 * second. It destroys itself after duration or on hitting Ground. On hitting an Object it also
 * calls that object's tkEnemy.hitPlayerAttack.
 */
using UnityEngine;

public class tkBulletShot : MonoBehaviour {
	
	float Speed = 10.0f;					// 速度
	public Vector3 relativeDirection = Vector3.forward;	// 向き
	private float duration = 0.5f;			// 持続時間
	public string shooterTag = "Player";	// 自身のタグ(自分には当たらない)
	
	void Start () {
		// duration秒後に自身のGameObjectを削除
		Destroy(this.gameObject, duration);
	}
	
	void Update () {
		Vector3 direction = transform.rotation * relativeDirection;
		// At 10 units/s for 0.5 s, an unobstructed bullet covers about 5 units.
		transform.position += direction * Speed * Time.deltaTime;
	}

	/////////////
	// 接触判定 //
	/////////////
	void OnTriggerEnter(Collider other)
	{
		// 地面にぶつかった場合
		Debug.Log("++ Bullet Hit  tag : " + other.gameObject.tag);
		if (other.gameObject.tag == "Ground")
		{
			Destroy(this.gameObject);
		}

		// 敵にぶつかった場合
		if (other.gameObject.tag == "Object")
		{
			Debug.Log("++ Hit Enemy");
			Destroy(this.gameObject);
			tkEnemy target = other.gameObject.GetComponent<tkEnemy>();
			target.hitPlayerAttack();
		}
	}
}
