/*
 * When the tree dies, hides its standing model child, shows the cut-down child and returns an
 * observable that emits once after three seconds.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.Quest
{
    public class Tree : BasicGatherObject, IObjectBase
    {
        protected override IObservable<Unit> DeadAnimation()
        {
            obj.transform.Find("broadleaf_B2_c1").gameObject.SetActive(false);
            obj.transform.FindChild("Tree_CutDown").gameObject.SetActive(true);

            return Observable.Timer(TimeSpan.FromSeconds(3)).Select(_ => Unit.Default);
        }
    }
}
