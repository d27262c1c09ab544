/*
 * Marks a numbered placement spot for an angler and draws a cyan wire box for it in the editor.
 */
using UnityEngine;

public class AnglerPlaceholder : MonoBehaviour {
	public int PlaceId;
	
	public Transform Transform {
		get {
			return transform;
		}
	}
	
	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position, new Vector3(4, 1, 1));
	}
}
