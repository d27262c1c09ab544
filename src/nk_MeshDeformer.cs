/*
 * Runs a travelling sine wave over the mesh, moving each vertex along the chosen axis by a sine of
 * another coordinate of its untouched original. Start copies the vertex data. Each frame, Update
 * rebuilds the moved array from the originals, assigns it back and advances the phase.
 */
using UnityEngine;

public class nk_MeshDeformer : MonoBehaviour
{
    public enum TYPE{ X, Y, Z }
    public TYPE type;

    public float speed;
    public float size = 1.0f;
    public float power;
    public float delay;

    Mesh mesh;
    Vector3[] vertices_original;
    Vector3[] vertices;
    Vector3[] normals;

    float temp;
    float tempTime = 0;


    void Awake()
    {
    }

    void Start()
    { 
        mesh = GetComponent<MeshFilter>().mesh;
        vertices_original = mesh.vertices;
        vertices = mesh.vertices;
        normals = mesh.normals;
    }

    void Update()
    {
        switch (type)
        {
            case TYPE.X:
                for(int i = 0; i < vertices.Length; i++ )
                {
                    // For example, size 1, power 0.2, temp 0 and an original z of π/2 add sin(π/2)
                    // * 0.2 = 0.2 to x. The Y and Z modes use x as the wave input.
                    vertices[i] = new Vector3(vertices_original[i].x + (float)(System.Math.Sin((vertices_original[i].z / size) + temp) * power), vertices_original[i].y, vertices_original[i].z );
                }
                break;
            case TYPE.Y:
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new Vector3(vertices_original[i].x, vertices_original[i].y + (float)(System.Math.Sin((vertices_original[i].x / size) + temp) * power), vertices_original[i].z);
                }
                break;
            case TYPE.Z:
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new Vector3(vertices_original[i].x, vertices_original[i].y, vertices_original[i].z + (float)(System.Math.Sin((vertices_original[i].x / size) + temp) * power));
                }
                break;
        }

        mesh.vertices = vertices;

        tempTime += Time.deltaTime;
        // This phase takes effect on the next frame, and it stays negative until delay seconds
        // have passed.
        temp = speed * (tempTime - delay);  
    }

    void OnDestroy()
    {
        // Frees the mesh instance that MeshFilter.mesh created in Start.
        Destroy(mesh);
        mesh = null;
    }
}
