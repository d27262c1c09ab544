/*
 * Moves a pin to a world position and switches its child mesh renderers on or off; the renderers
 * are collected once in Awake, so children added later are not affected.
 */
using UnityEngine;

namespace Island.Quest
{
  public class MapPin : MonoBehaviour
  {
    private Transform myTranform;
    private MeshRenderer[] renderer;

    void Awake()
    {
      myTranform = transform;
      renderer = gameObject.GetComponentsInChildren<MeshRenderer>();
    }

    public void Show(Vector3 position)
    {
      transform.position = position;
      foreach (MeshRenderer renderer2 in this.renderer)
      {
        renderer2.enabled = true;
      }
    }

    public void Hide()
    {
      foreach (MeshRenderer renderer in this.renderer)
      {
        renderer.enabled = false;
      }
    }
  }
}
