/*
 * A trigger zone that raises OnGatewayEnter with its GatewayId and the entering object, unless it
 * is locked. ChangeState sets the lock from the given state and passes the state, as an int, to
 * the nk_Island_GatewayChange component found in Awake.
 */
using UnityEngine;

namespace Island.Quest
{
  public class Gateway : MyMonoBehaviour
  {
    public delegate void OnGatewayEnterHandler(int gatewayId, GameObject characterGameObject);
    public event OnGatewayEnterHandler OnGatewayEnter = null;

    public int GatewayId;

    public Transform Transform
    {
      get
      {
        return myTransform;
      }
    }

    protected bool isLocked = false;

    protected nk_Island_GatewayChange gatewayChange;

    protected override void Awake()
    {
      base.Awake();

      this.gatewayChange = GetComponent<nk_Island_GatewayChange>();
    }

    protected void OnTriggerEnter(Collider collider)
    {
      // A locked gateway ignores all trigger entries, and subscribers are not told about them.
      if (this.isLocked) return;

      if (this.OnGatewayEnter != null)
      {
        this.OnGatewayEnter(GatewayId, collider.gameObject);
      }

    }

    public void ChangeState(QuestMapTile.GatewayState state)
    {
      // Only the Locked state blocks entry. Every other state unlocks the gateway.
      this.isLocked = state == QuestMapTile.GatewayState.Locked;

      this.gatewayChange.changeGate((int)state);

    }

  }
}
