/*
 * Marks a tree spot in the scene with a numeric place id, drawn in the editor as a magenta wire
 * cube.
 */
using UnityEngine;

public class TreePlaceholder : MonoBehaviour, IPlaceholder
{
    public int PlaceId;

    public Transform Transform
    {
        get { return transform; }
    }

    public int Place
    {
        get { return PlaceId; }
    }
    
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(transform.position, Vector3.one);
    }
}
