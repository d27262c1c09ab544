/*
 * Marks a scene position with an integer id and exposes its Transform.
 */
using UnityEngine;
using LitJson;

namespace Island
{
  public class EscapeTargetPoint : MonoBehaviour
  {

    public int EscapePointId;

    public Transform Transform
    {
      get
      {
        return transform;
      }
    }

  }

}
