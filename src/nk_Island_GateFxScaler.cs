/*
 * Moves the x coordinates of this object's mesh once at start, using the vertex index to choose a
 * rule and dividing by the object's world x scale, then frees the mesh copy when the object is
 * destroyed.
 */
using UnityEngine;

public class nk_Island_GateFxScaler : MonoBehaviour {
	
	Mesh mesh;
	public Vector3[] vertices_original;
	public Vector3[] vertices;
	
	float sc;
	float sp;
	float scp;
	
	void Start () {
		mesh = GetComponent<MeshFilter>().mesh;
		
		vertices_original = mesh.vertices;
		vertices = mesh.vertices;

		// Every branch below divides by sc, so the world x scale must not be zero.
		sc = this.gameObject.transform.lossyScale.x;
		scp = 1 / (sc+1);

		// Vertex index picks the rule: indices 0 to 7 end at x/sc − 0.35, 8 to 11 at −0.75/sc, 12
		// to 15 at 0.75/sc, and the rest at x/sc + 0.35; with sc = 2 and x = 0.5, the first group
		// gives −0.1.
		for(int i=0; i < vertices.Length; i++){
			if(i < 8){
				sp = sc * 0.5f + vertices_original[i].x * sc;
				
				sp *= -1 / sc;
				sp += vertices_original[i].x / sc + 0.15f;
			}else if(i < 12){
				sp = -1 * vertices_original[i].x;
				sp -= 0.75f * (1 / sc);
			}else if(i < 16){
				sp = -1 * vertices_original[i].x;
				sp += 0.75f * (1 / sc);
			}else{
				sp = sc * 0.5f - vertices_original[i].x * sc;
				
				sp *= 1 / sc;
				sp += vertices_original[i].x / sc - 0.15f;
			}
			vertices[i] = new Vector3(vertices_original[i].x + sp,
									  vertices_original[i].y,
									  vertices_original[i].z);
		}
		mesh.vertices = vertices;
	}

	/// <summary>
	/// MeshFilter.mesh returns a per-object copy, so that copy is destroyed here.
	/// </summary>
	void OnDestroy(){
		Destroy(mesh);
		mesh = null;
	}
}
