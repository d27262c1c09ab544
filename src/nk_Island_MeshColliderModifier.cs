/*
 * Reads this object's mesh at wake, flips and stretches every vertex below y = 0 in the public
 * vertices array, and prints the collider's mesh.
 */
using UnityEngine;

public class nk_Island_MeshColliderModifier : MonoBehaviour {
	
	Mesh mesh;
	Mesh mesh2;
	MeshCollider meshCollider;
	public Vector3[] vertices_original;
	public Vector3[] vertices;
	Vector3[] normals;
	
	// Use this for initialization
	void Awake () {
		mesh = GetComponent<MeshFilter>().mesh;
		
		meshCollider = this.gameObject.GetComponent<MeshCollider>();
		
		vertices = mesh.vertices;
		
		for(int i=0; i < vertices.Length; i++){
			if(vertices[i].y < 0){
				// The new y is −9 times the old one, so −0.1 becomes 0.9.
				vertices[i] += Vector3.up * vertices[i].y * -10;
			}
		}
		
		print(meshCollider.mesh);
	}
	
	void Start () {
	}
}
