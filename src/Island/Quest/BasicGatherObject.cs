using System;
using UnityEngine;
using UniRx;
using Island.Model.Quest;

namespace Island.Quest
{
    /// <summary>
    /// A gatherable object placed on a map tile (tree, rock, fishing spot). obj is its model root;
    /// when its hp reaches 0 the subclass's DeadAnimation shows it gathered.
    /// </summary>
    public abstract class BasicGatherObject : ObjectBase, IGatherObject
    {
        protected GameObject obj;
        protected GatherObjectComposition composition;
        protected QuestMapTile currentTile;

        public override QuestMapTile CurrentTile
        {
            get { return currentTile; }
            set { currentTile = value; }
        }

        public GatherObjectModel Model { get { return composition.Model; } }

        protected override void Awake()
        {
            base.Awake();
            composition = GetComponent<GatherObjectComposition>() ?? myGameObject.AddComponent<GatherObjectComposition>();
            obj = myTransform.childCount > 0 ? myTransform.GetChild(0).gameObject : myGameObject;
        }

        /// <summary>
        /// Sets the model and the tile; the object shows gathered once hp is 0.
        /// </summary>
        public void Init(QuestMapTile tile, GatherObjectModel model)
        {
            currentTile = tile;
            name = model.Name;
            composition.Init(model);
            model.hp.Where(hp => hp == 0).Take(1)
                .Do(_ => { if (IsTarget) Untarget(); })
                .SelectMany(_ => DeadAnimation())
                .Subscribe(_ => { })
                .AddTo(baseDisposables);
        }

        protected abstract IObservable<Unit> DeadAnimation();

        public override bool Target()
        {
            if (!base.Target()) return false;
            if (composition.Target(this)) return true;
            Untarget();
            return false;
        }

        public override void Untarget()
        {
            var was = IsTarget;
            base.Untarget();
            if (was) composition.UnTarget();
        }
    }
}
