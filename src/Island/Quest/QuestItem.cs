/*
 * Scene object for an item dropped in a quest. It is placed on a map tile from its QuestItemModel
 * and is handed to the local player for pickup when targeted, unless it is locked.
 */
using UnityEngine;
using UniRx;
using Island.Model.Quest;
using ExitGames.Client.Photon.Lite;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Quest
{
    /// <summary>
    /// クエストで落ちるアイテムのオブジェクト
    /// </summary>
    public class QuestItem : ObjectBase
    {
        protected QuestMapTile currentTile;
        protected GameObject fxGameObject;
        protected bool isLocked;

        public override QuestMapTile CurrentTile
        {
            get { return currentTile; }
            set { currentTile = value; }
        }

        public QuestItem()
            : base()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            // The first child is kept as the effect object, so the prefab must have at least one
            // child or GetChild throws.
            fxGameObject = transform.GetChild(0).gameObject;
        }

        public QuestItemModel Model { get; protected set; }

        /// <summary>
        /// ロック状態をセット
        /// </summary>
        public void Lock()
        {
            isLocked = true;
        }

        public void Unlock()
        {
            isLocked = false;
        }

        public bool IsLocked { get { return isLocked; } }

        public void Put(QuestMapTile tile, QuestItemModel item)
        {
            currentTile = tile;
            Model = item;
            // The model's x and y become local X and Z with Y fixed at 0, so (3, 5) puts the item
            // at (3, 0, 5) under its parent.
            myTransform.localPosition = new Vector3((float)Model.x, 0, (float)Model.y);
        }

        public void Remove()
        {
            foreach (var item in this.GetComponentsInChildren<ParticleSystem>())
            {
                // Destroys the ParticleSystem components, not their GameObjects, before the item's
                // own GameObject goes.
                Destroy(item);
            }

            fxGameObject = null;

            Destroy(this.myGameObject);
        }

        /// <summary>
        /// Returns false in both cases; when unlocked, it first passes this item to the local
        /// player's PickUp.
        /// </summary>
        public override bool Target()
        {
            if (IsLocked)
            {
                return false;
            }

            Player.LocalPlayer.PickUp(this);
            return false;
        }
    }
}
