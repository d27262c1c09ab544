/*
 * Shows a moon phase by squashing one half of the mesh toward x = 0 every frame, while the UVs are
 * squeezed toward u = 0.5 by the same factor. Start caches the original vertices and UVs, and
 * Update always scales from those, so the effect does not build up.
 */
using UnityEngine;

public class nk_Island_Moon : MonoBehaviour {
	
	public float moon;
	float moon_t;
	
	Mesh mesh;
	Vector3[] vertices_original;
	Vector3[] vertices;
	Vector2[] uvs_original;
	Vector2[] uvs;
	
	float temp;
	
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		mesh = GetComponent<MeshFilter>().mesh;
		vertices_original = mesh.vertices;
		vertices = mesh.vertices;
		uvs_original = mesh.uv;
		uvs = mesh.uv;
	}
	
	// Update is called once per frame
	void Update () {
		for(int i=0; i < vertices.Length; i++){
			if(moon < 2){
				// For moon from 1 to 2, moon_t runs from 0 to 1, so at 1.5 a vertex at x = 1 moves
				// to 0.5.
				moon_t = moon - 1;
				
				if(vertices_original[i].x > 0){
					vertices[i] = new Vector3(vertices_original[i].x * moon_t,
											  vertices_original[i].y,
											  vertices_original[i].z);
				}
				
				if(uvs_original[i].x < 0.5){
					// This equals 0.5 + moon_t·(u − 0.5), so u = 0.2 becomes 0.35 when moon_t is
					// 0.5.
					uvs[i] = new Vector2(uvs_original[i].x * moon_t + (moon_t-1) * -0.5f,
										 uvs_original[i].y);
				}
			}else {
				// From 2 to 3 the other half shrinks, with moon_t falling from 1 at 2 to 0 at 3.
				moon_t = 3 - moon;
				if(vertices_original[i].x < 0){
					vertices[i] = new Vector3(vertices_original[i].x * moon_t,
											  vertices_original[i].y,
											  vertices_original[i].z);
				}
				
				if(uvs_original[i].x > 0.5){
					uvs[i] = new Vector2(uvs_original[i].x * moon_t + (moon_t-1) * -0.5f,
										 uvs_original[i].y);
				}
			}
		}
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
	}
}
