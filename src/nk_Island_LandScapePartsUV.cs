using UnityEngine;

/// <summary>
/// Bakes the object's yaw and position into its mesh vertices, then resets the transform so the
/// world result is unchanged.
/// </summary>
public class nk_Island_LandScapePartsUV : MonoBehaviour {
	
	// click and select in Inspector
	public Vector3[] vertices;
	
	// cache
	Transform myTransform;
	
	// attach MeshFilter
	Mesh mesh;
	
	// roop counter
	int i;
	
	// Origin
	Quaternion rot;
	
	Material LandScapeMaterial;
	
	// the process at starting
	void Start () {
		
		// cache
		myTransform = gameObject.transform;
		mesh = GetComponent<MeshFilter>().mesh;
		vertices = mesh.vertices;
		// Only the y rotation is baked; pitch, roll and scale are not applied to the vertices.
		rot = Quaternion.AngleAxis(myTransform.eulerAngles.y, Vector3.up);
		print (myTransform.eulerAngles.y);
		
		// Vertices
		for (i = 0; i < vertices.Length; i++) {
			// set Rotation
			vertices[i] = rot * vertices[i];
			
			// save Positon
			vertices[i] = new Vector3(vertices[i].x + myTransform.position.x,	// x
									  vertices[i].y + myTransform.position.y,	// y
									  vertices[i].z + myTransform.position.z);	// z
		}
		
		// reflect in Mesh
		mesh.vertices = vertices;
		
		// Transform to default
		myTransform.position = new Vector3(0,0,0);
		// Must follow the vertex write, or the object would be offset and turned twice.
		myTransform.rotation = Quaternion.Euler(0,0,0);
	}
}
