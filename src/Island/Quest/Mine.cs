/*
 * A gather object whose death hides the intact child model, shows its broken one, and emits one
 * value after six seconds.
 */
using System;
using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.Quest
{
  public class Mine : BasicGatherObject, IGatherObject, IObjectBase
  {
    protected override IObservable<Unit> DeadAnimation ()
    {
      obj.transform.Find("Mine").gameObject.SetActive(false);
      obj.transform.FindChild("Mine_Broken").gameObject.SetActive(true);
      
      return Observable.Timer(TimeSpan.FromSeconds(6))
        .Select(_ => Unit.Default);
    }
  }
}
