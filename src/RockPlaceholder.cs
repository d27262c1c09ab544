/*
 * Exposes a scene object's transform and PlaceId as an IPlaceholder, drawn as a blue wire cube.
 */
using UnityEngine;

public class RockPlaceholder : MonoBehaviour, IPlaceholder
{

	public int PlaceId;

	public Transform Transform {
		get {
			return this.transform;
		}
	}

	public int Place {
		get {
			return this.PlaceId;
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(this.transform.position, Vector3.one);
	}
}
