/*
 * Keeps EntityIcon instances in a waiting list and an in-use list, and instantiates a new prefab
 * only when no icon is waiting. GetIcon moves an icon to in-use and resets it with Reuse, while
 * each icon's own OnRelease moves it back to waiting. OnCreate fires once for each new instance,
 * and OnUse fires each time an icon is handed out.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using System.Linq;
using UniRx;
using Island.Model.Quest;

namespace Island.UI
{
    public class EntityIconPool : MyMonoBehaviour
    {
        protected Subject<EntityIcon> onCreate = new Subject<EntityIcon>();
        protected Subject<EntityIcon> onUse = new Subject<EntityIcon>();
        protected List<EntityIcon> inUseIcons = new List<EntityIcon>();
        protected List<EntityIcon> inWaitIcons = new List<EntityIcon>();
        protected CompositeDisposable disposables = new CompositeDisposable();

        public IObservable<EntityIcon> OnCreate { get { return onCreate.AsObservable(); } }
        public IObservable<EntityIcon> OnUse { get { return onUse.AsObservable(); } }

        protected override void Awake()
        {
            base.Awake();

            onCreate.AddTo(disposables);
            onUse.AddTo(disposables);
        }

        public EntityIcon GetIcon()
        {
            if(0 == inWaitIcons.Count)
            {
                CreateIcon(1);
            }
            // Takes the most recently returned icon from the end of the list.
            var icon = inWaitIcons.Last();

            inWaitIcons.Remove(icon);
            inUseIcons.Add(icon);

            icon.Reuse();
			// Reuse has already activated the object, so toggling it off and on makes Unity run
			// its disable and enable callbacks again.
			icon.gameObject.SetActive(false);
			icon.gameObject.SetActive(true);
            onUse.OnNext(icon);
            return icon;
        }

        protected void CreateIcon(int count)
        {
            for(var i = 0; i < count; i++)
            {
                var go = Util.Instantiate("Prefabs/NewUI/Common/EntityIcon");
                var eicon = go.GetComponent<EntityIcon>();

                // This subscription lasts as long as the pool, so every release returns the icon
                // to the waiting list.
                eicon.OnRelease.Subscribe(a => {
                    inUseIcons.Remove(a);
                    inWaitIcons.Add(a);
                }).AddTo(disposables);

                inWaitIcons.Add(eicon);
                onCreate.OnNext(eicon);
            }
        }

        protected void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
