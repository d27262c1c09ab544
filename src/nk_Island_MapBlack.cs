/*
 * Projects the water mesh's XZ vertex positions into its UVs, rotated by the y-angle difference
 * between mapObj and this object. Start builds the UVs once, and Update rebuilds them every frame
 * from the same cached vertex array.
 */
using UnityEngine;

public class nk_Island_MapBlack : MonoBehaviour {
	
	public GameObject mapObj;
	
	private Mesh mapMesh;
	private Mesh waterMesh;
	private Vector3[] vertices;
	private Vector2[] uvs;
	
	private float[] r;
	
	int i = 0;
	
	float t = 0;
	
	Vector3 wm_bounds;
	
	float rot;
	float sin_t;
	float cos_t;
	
	void Start () {
		
		mapMesh = mapObj.GetComponent<MeshFilter>().mesh;
		
		waterMesh = GetComponent<MeshFilter>().mesh;
		
		vertices = waterMesh.vertices;
		uvs = new Vector2[vertices.Length];
		r = new float[vertices.Length];
		i = 0;
		wm_bounds = waterMesh.bounds.extents;
		
		rot = mapObj.transform.localEulerAngles.y - this.transform.localEulerAngles.y;
		// sin_t is an angle in radians, π(1 − rot/180): a rot of 0 gives π, a half turn, and a rot
		// of 180 gives 0.
		sin_t = rot / 180 * -3.141592f + 3.141592f;
		
		for(i=0; i< uvs.Length; i++){
			
			r[i] = Mathf.Sqrt(vertices[i].x * vertices[i].x + vertices[i].z * vertices[i].z);
			
			// Adding sin_t to the vertex's polar angle keeps its radius r. With sin_t = π, (x, z)
			// = (1, 0) becomes (−1, 0).
			uvs[i] = new Vector2(r[i] * Mathf.Sin(Mathf.Atan2(vertices[i].x, vertices[i].z) + sin_t),
									r[i] * Mathf.Cos(Mathf.Atan2(vertices[i].x, vertices[i].z) + sin_t));
			
			// Adding the mesh bounds' extents shifts the rotated coordinates so the mesh centre
			// lands at (extents.x, extents.z).
			uvs[i] = new Vector2(uvs[i].x + wm_bounds.x, uvs[i].y + wm_bounds.z);
		}
		waterMesh.uv = uvs;
		
		print(sin_t);
		print(cos_t);
		print (Mathf.Atan2(10, 0));
		
		
	}
	
	// Update is called once per frame
	void Update () {
		i = 0;
		// The vertices are not read again, so only the rotation and the bounds can change from
		// frame to frame.
		wm_bounds = waterMesh.bounds.extents;
		
		rot = mapObj.transform.localEulerAngles.y - this.transform.localEulerAngles.y;
		sin_t = rot / 180 * -3.141592f + 3.141592f;
		
		for(i=0; i< uvs.Length; i++){
			
			r[i] = Mathf.Sqrt(vertices[i].x * vertices[i].x + vertices[i].z * vertices[i].z);
			
			uvs[i] = new Vector2(r[i] * Mathf.Sin(Mathf.Atan2(vertices[i].x, vertices[i].z) + sin_t),
									r[i] * Mathf.Cos(Mathf.Atan2(vertices[i].x, vertices[i].z) + sin_t));
			
			uvs[i] = new Vector2(uvs[i].x + wm_bounds.x, uvs[i].y + wm_bounds.z);
		}
		waterMesh.uv = uvs;
		
		t += 0.01f;
	}
}
