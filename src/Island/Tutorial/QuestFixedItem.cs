/*
 * Tutorial item placed at a fixed spot on a quest map tile, spawned over the Photon network. It
 * can be built from a tile and item, or from a QuestFixedItemModel that also carries a spawn
 * position and pickup dialogue. On each owner update the item enables its collider and effect only
 * while isSameTile holds. A billboard arrow shows when forced, or when the local player is within
 * 5 units and pickup is ready. Targeting hands a ready item to the tutorial player. PickUp charges
 * stamina, adds the item to the tutorial inventory, announces it and destroys the arrow and the
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Island.Quest;
using Island.Master;
using UniRx;
using Island.Model;

namespace Island.Tutorial
{
    /// <summary>
    /// 固定位置で原則出現するアイテム（木の実等）
    /// </summary>
    public class QuestFixedItemModel
    {
        public QuestMapTile tile;
        public ItemPair item;
        public Vector3 position;
        public System.Action<QuestFixedItem> onPickUp;
        public Navi[] selifWhenPickup;
    }

    public class QuestFixedItem : NetworkObject
    {
        protected QuestMapTile currentTile;
        public bool IsAlwaysShowYajirushi = false;
        public ItemPair itempair { get; private set; }
        public QuestFixedItemModel model { get; private set; }

        /// <summary>
        /// Needs model to be set, which only the model overload of Create does; the tile-and-item
        /// overload leaves model null.
        /// </summary>
        public Navi[] selifWhenPickup { get { return model.selifWhenPickup; } }

        public System.Action<QuestFixedItem> onPickUp;
        //PickupReadyをfalseにすると
        //見えなくさせるために利用
        public bool isPickupReady;
        protected BoxCollider boxCollider;
        protected GameObject fx;

        public System.Action onShown;

        QuestBillboardYajirushi yajirushi3d;
        public System.Action onTarget;

        public static QuestFixedItem Create(QuestMapTile tile, ItemPair item, System.Action<QuestFixedItem> onPickUp = null)
        {
            // Spawns at the origin in network group 0 and never sets model, so selifWhenPickup
            // cannot be read for this object.
            var gameObject = PhotonNetwork.Instantiate("Prefabs/Tutorial/QuestFixedItem", Vector3.zero, Quaternion.identity, 0);
            var obj = gameObject.GetComponent<QuestFixedItem>();

            obj.Init(tile, item, onPickUp);

            return obj;
        }

        public static QuestFixedItem Create(QuestFixedItemModel model)
        {
            var gameObject = PhotonNetwork.Instantiate("Prefabs/Tutorial/QuestFixedItem", model.position, Quaternion.identity, 0);
            var obj = gameObject.GetComponent<QuestFixedItem>();

            obj.Init(model.tile, model.item, model.onPickUp);

            // Assigned after Init so that selifWhenPickup can reach the model's pickup dialogue.
            obj.model = model;

            return obj;
        }

        public override QuestMapTile CurrentTile
        {
            get
            {
                return currentTile;
            }
            set
            {
                currentTile = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            boxCollider = GetComponent<BoxCollider>();
            // The prefab must have a child named Fx_Item; Show and Hide toggle it together with
            // the collider.
            fx = myTransform.Find("Fx_Item").gameObject;
            // Each item creates its own arrow, which PickUp destroys along with the item.
            yajirushi3d = QuestBillboardYajirushi.Create();
        }

        protected void Init(QuestMapTile tile, ItemPair item, System.Action<QuestFixedItem> onPickUp = null)
        {
            currentTile = tile;
            itempair = item;
            this.onPickUp = onPickUp;
        }


        protected override void OnMineUpdate()
        {
            base.OnMineUpdate();

            // onShown fires on every owner update while the item is visible, not just the first
            // time it appears.
            if (isSameTile)
            {
                Show();
                Extention.Call(onShown);
            }
            else
            {
                Hide();
            }

            if (yajirushi3d == null)
            {

            }
            else if (IsAlwaysShowYajirushi)
            {
                yajirushi3d.ShowOn(gameObject, 80f, new Vector3(0f, 0, 0));
            }
            else if ((myTransform.position - Island.Quest.Player.LocalPlayer.transform.position).magnitude <= 5f && isPickupReady)
            {
                yajirushi3d.ShowOn(gameObject, 80f, new Vector3(0f, 0, 0));
            }
            else
            {
                yajirushi3d.Hide();
            }
        }

        public IObservable<Unit> SensorAround(float radius, ObjectBase target)
        {

            // Frames where the target is on another tile are filtered out before distance is
            // checked. The first frame on the same tile within radius emits one Unit, then the
            // stream completes.
            return Observable.EveryUpdate().Where(_ => CurrentTile == target.CurrentTile)
                .SkipWhile(_ => radius < (myTransform.position - target.Transform.position).magnitude)
                .Take(1).Select(_ => Unit.Default);
        }

        public override bool Target()
        {
            // A not-ready item ignores targeting. Either way the method returns false.
            if (isPickupReady)
            {
                (Player.LocalPlayer as TutorialPlayer).PickUpFixedItem(this);
                Extention.Call(onTarget);
            }
            return false;
        }

        public void PickUp()
        {
            User.Instance.AddStamina(-30); // 探索時にスタミナ消費
            TutorialQuestStateBase.Inventory.Add(new List<ItemPair> { itempair }, Player.LocalPlayer.Position);

            // The item name is wrapped in light green, followed by the picked-up amount.
            Island.UI.MessageNotice.Instance.Show(Master.Item.Get(itempair.item_id).name.Wrap(CustomColor.LightGreen) + "を" + itempair.amount + "個拾いました");
            Extention.Call(onPickUp, this);
            yajirushi3d.Hide();
            // The arrow field is cleared because Destroy is deferred, so any OnMineUpdate that
            // runs before removal hits the null branch instead of using a destroyed arrow.
            Destroy(yajirushi3d);
            yajirushi3d = null;
            Destroy(gameObject);
        }

        public void Show()
        {
            boxCollider.enabled = true;
            fx.SetActive(true);
        }

        public void Hide()
        {
            boxCollider.enabled = false;
            fx.SetActive(false);
        }
    }
}
