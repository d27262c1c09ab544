/*
 * Turns a character's neck toward a direction relative to its body, spreading the angle evenly
 * over up to eight joints found by name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Island.Quest
{
  public class NeckRotation : MonoBehaviour
  {
    private List<Transform> joints = new List<Transform>();
    private float neckOrientation;

    void Awake()
    {
      // Collects joints with suffixes 1 to 8, stopping at the first one that is missing.
      for (int i = 1; i < 9; i++)
      {
        var go = FindDeep("Look_Rot_0" + i.ToString());

        if (go == null)
        {
          break;
        }

        joints.Add(go.transform);
      }
    }

    GameObject FindDeep(string name)
    {
      var allChildren = GetComponentsInChildren<Transform>();

      foreach (var item in allChildren)
      {
        if (item.name == name)
        {
          return item.gameObject;
        }
      }

      return null;
    }

    /// <summary>
    /// Wraps the difference into -180..180, clamps it to ±90, then moves halfway from the last
    /// orientation; e.g. target 300 and body 10 give 290, which wraps to -70 and blends from 0 to
    /// -35, so four joints turn -8.75 each.
    /// </summary>
    public void Rotate(float angleTo, float angleBody)
    {
      angleTo = angleTo % 360;
      angleBody = angleBody % 360;

      var neckAngle = angleTo - angleBody;
      
      neckAngle = neckAngle % 360;

      if (neckAngle > 180) {
        neckAngle = neckAngle - 180 - 180;
      }
      else if(neckAngle < -180) {
        neckAngle = neckAngle + 180 + 180;
      }

      if(neckAngle > 90)
      {
        neckAngle = 90;
      }
      else if(neckAngle < -90)
      {
        neckAngle = -90;
      }

      neckAngle += (neckOrientation - neckAngle) / 2;

      var angle = neckAngle / joints.Count;

      foreach (var item in joints)
      {
        item.localRotation = Quaternion.AngleAxis(angle, Vector3.up); 
      }
      
      neckOrientation = neckAngle;
    }

    /// <summary>
    /// Leaves neckOrientation as it is, so the next Rotate still blends from the last angle.
    /// </summary>
    public void ResetRotate()
    {
      foreach (var item in joints)
      {
        item.localRotation = Quaternion.AngleAxis(0, Vector3.up); 
      }
    }
  }
}
