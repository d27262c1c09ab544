/*
 * Marks fishing areas in a scene, each made of child BoxColliders gathered once in Awake.
 * IsInsideBox checks a point against each box's footprint in the XZ plane, and
 * GetRandomFishingPoint picks a random spot in the box nearest the player. Both methods build box
 * corners from the collider's own transform and size. Both read the colliders array, so they rely
 * on Awake having run first. ExecuteInEditMode makes Awake and the gizmo drawing run in the editor
 * as well.
 */
using UnityEngine;
using System.Linq;

using Island.Model.Quest;

[ExecuteInEditMode]
public class FishPlaceholder : MonoBehaviour, IPlaceholder
{
  public int PlaceId;

  /// <summary>
  /// Filled in Awake from this object and all its children. An empty array makes IsInsideBox return
  /// false and makes GetRandomFishingPoint throw.
  /// </summary>
  protected BoxCollider[] colliders;

  public Transform Transform
  {
    get
    {
      return transform;
    }
  }

  public int Place
  {
    get
    {
      return PlaceId;
    }
  }

  protected void Awake()
  {
    colliders = transform.GetComponentsInChildren<BoxCollider>();
  }

  void OnDrawGizmos()
  {
    Gizmos.color = Color.red;
    Gizmos.DrawWireCube(transform.position, Vector3.one);
  }

  /// <summary>
  /// Winding-angle test: the angles to consecutive corners sum to about ±360° only when the point
  /// lies inside the rectangle. The test is done in the XZ plane with the signed cross product.
  /// </summary>
  public bool IsInsideBox(Vector3 wp)
  {

    // Returns true as soon as any one box contains the point, so overlapping boxes are fine.
    foreach (var c in colliders)
    {

      float angle = 0.0f;

      var points = this.GetCornerPoints(c);

      for (int i = 0; i < points.Length; i++)
      {

        var p1 = points[i];
        var p2 = points[(i + 1) % points.Length];

        var v1 = p1 - wp;
        var v2 = p2 - wp;

        // These are the dot product and a signed cross product of the XZ parts. Atan2 of them
        // gives the signed angle from v1 to v2 whatever the vector lengths are.
        var cosTheta = v1.x * v2.x + v1.z * v2.z;
        var sinTheta = v1.z * v2.x - v1.x * v2.z;

        angle += Mathf.Atan2(sinTheta, cosTheta);
      }

      // Rounding to whole degrees absorbs float error. A point outside gives a sum near 0, so it
      // never rounds to ±360.
      var deg = Mathf.RoundToInt(angle * Mathf.Rad2Deg);

      if (Mathf.Abs(deg) == 360)
      {
        return true;
      }
    }

    return false;
  }

  private Vector3[] GetCornerPoints(BoxCollider c)
  {
    var a = c.transform.position;
    var b = c.transform.forward;
    // Rotating the forward vector 90° about Y gives the box's right axis in the XZ plane. The
    // corners are then the position plus or minus half of size.z along forward and half of size.x
    // along right, in winding order.
    var d = Quaternion.Euler(0f, 90f, 0f) * b;
    var e = c.size.x / 2f;
    var f = c.size.z / 2f;

    return new Vector3[]{
      a + b * (f) + d * (e),
      a + b * (-f) + d * (e),
      a + b * (-f) + d * (-e),
      a + b * (f) + d * (-e)
    };
  }

  public Vector3 GetRandomFishingPoint(Vector3 playerPosition)
  {
    // Picks the collider whose transform position is closest to the player, using squared
    // distance. First() throws when there are no colliders.
    var c = this.colliders.OrderBy(col => (playerPosition - col.transform.position).sqrMagnitude).First();

    var a = c.transform;
    var b = a.forward;
    var d = Quaternion.Euler(0f, 90f, 0f) * b;
    var e = c.size.x / 2f;
    var f = c.size.z / 2f;

    // Offsets along the box's right and forward axes are each drawn uniformly within half the box
    // size, so the point lies inside that box's footprint.
    return a.transform.position + d * UnityEngine.Random.Range(-e, e) + b * UnityEngine.Random.Range(-f, f);
  }
}
