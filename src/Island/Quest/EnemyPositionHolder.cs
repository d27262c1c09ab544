/*
 * Remembers the last position and rotation of each enemy, keyed by its model obj_id. This lets a
 * new Enemy with the same id reappear where the old one was. Register adds a holder or reuses the
 * existing one and points it at the new enemy. The holder samples that enemy every frame until it
 * is replaced or destroyed. All sampling subscriptions are disposed when this component is
 * destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Island.Quest
{
  public class EnemyPositionHolder : MyMonoBehaviour
  {

    private Dictionary<long, Holder> holders = new Dictionary<long, Holder>();

    public void Register(Enemy enemy)
    {
      // Re-registering an obj_id keeps its old remembered values until the next frame's sample
      // overwrites them.
      if (this.holders.ContainsKey(enemy.Model.obj_id) == false)
      {
        this.holders.Add(enemy.Model.obj_id, new Holder());
      }
      var holder = this.holders[enemy.Model.obj_id];
      holder.SetEnemy(enemy);
    }

    public Vector3? GetLastPosition(Enemy enemy)
    {
      // Returns null until the enemy has been sampled at least once.
      return this.holders.ContainsKey(enemy.Model.obj_id) ? this.holders[enemy.Model.obj_id].lastPosition : null;
    }

    public Quaternion? GetLastRotation(Enemy enemy)
    {
      return this.holders.ContainsKey(enemy.Model.obj_id) ? this.holders[enemy.Model.obj_id].lastRotation : null;
    }

    /// <summary>
    /// Called from Unity's OnDestroy message to release all holders.
    /// </summary>
    private void OnDestroy()
    {
      OnDestory();
    }

    private void OnDestory()
    {
      foreach (var holder in this.holders)
      {
        holder.Value.Dispose();
      }
      this.holders.Clear();
    }

    private class Holder : IDisposable
    {
      public Vector3? lastPosition { get; private set; }
      public Quaternion? lastRotation { get; private set; }
      Enemy enemy;
      IDisposable disposable;
      public Holder()
      {
        this.lastPosition = null;
        this.lastRotation = null;
      }

      public void SetEnemy(Enemy enemy)
      {
        // Stops tracking any previous enemy before subscribing to the new one.
        Dispose();

        this.disposable = Observable.EveryUpdate()
          .Skip(1)
          .Where(_ => enemy != null)
          .Subscribe(_ =>
          {
            this.lastPosition = enemy.Position;
            this.lastRotation = enemy.Rotation;
          });
      }

      public void Dispose()
      {
        if (this.disposable != null)
        {
          this.disposable.Dispose();
        }
      }
    }
  }
}
