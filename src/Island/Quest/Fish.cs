/*
 * Replaces the gather object's death animation. It hides the "FishSilhouette" child, shows its
 * "FishSilhouette_FX" child, and completes after two seconds.
 */
using UnityEngine;
using UniRx;
using System.Linq;
using System;

namespace Island.Quest
{
  public class Fish : BasicGatherObject
  {

    protected override IObservable<Unit> DeadAnimation()
    {
      obj.transform.Find("FishSilhouette").gameObject.SetActive(false);
      obj.transform.FindChild("FishSilhouette_FX").gameObject.SetActive(true);

      return Observable.Timer(TimeSpan.FromSeconds(2))
       .Select(_ => Unit.Default);
    }

  }
}
