/*
 * Walks to a dropped quest item and picks it up. On arrival it checks inventory space and requests
 * the drop from the server while playing the pickup clip. A successful reply subtracts stamina,
 * adds the item, shows a message and tells the map to remove the item and possibly repop one. A
 * failed reply removes the drop from the map instead. A full inventory ends the state at once;
 * otherwise the state ends when the zipped reply and clip sequence stops.
 */
using Debug = UnityEngine.Debug;
using UniRx;
using System;
using Island.Model;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StatePickUp : StateHoming
        {
            protected QuestItem item;
            protected bool isEnd;

            /// <summary>
            /// The item's Transform is the homing target with a 0.7 stopping radius, and no arrival
            /// callback is passed because OnArrived is overridden.
            /// </summary>
            public StatePickUp(
                    NetworkCharacter character,
                    QuestItem item) : base(
                        character,
                        item.Transform,
                        0.7f,
                        null)
            {
                this.item = item;
            }


            public override int Level
            {
                get { return 3; }
            }

            public override void OnMineUpdate()
            {
                // Homing stops after arrival, so the item is not followed further.
                if (!IsArrived)
                {
                    base.OnMineUpdate();
                }
            }

            protected override void OnArrived()
            {
                base.OnArrived();
                // Pairs the drop's item id with its amount. The pair is used for the capacity
                // check, the inventory add and the contribution.
                ItemPair getItem = new ItemPair(item.Model.item_id, item.Model.amount);

                // A full inventory shows a message and ends the state without contacting the
                // server.
                if (!QuestManager.Instance.Inventory.CanAddItem(getItem.ToArray()))
                {
                    Island.UI.MessageNotice.Instance.Show("これ以上持てません！");
                    isEnd = true;
                    return;
                }
                // The request uses the character's current tile and the item's area index. A
                // timeout is retried once.
                var api = QuestAPI.GetDropItem(character.CurrentTile.x, character.CurrentTile.y, item.Model.area_index)
                    .OnErrorRetry((System.TimeoutException e) => { }, 1);
                api.Subscribe(r =>
                {
                    var hash = r.GetHash();
                    // The server's "stamina_sub" value is subtracted from the user's stamina
                    // before the item is added.
                    Singleton<User>.Instance.AddStamina(-(int)hash["stamina_sub"]);
                    // The contribution, message and map update happen only if the inventory
                    // accepted the item.
                    if (QuestManager.Instance.Inventory.Add(getItem.ToArray(), character.Position))
                    {
                        player.Contribution.ContributeItem(getItem);
                        Island.UI.MessageNotice.Instance.Show(
                            $"{StringExtensions.Wrap(Island.Master.Item.Get(item.Model.item_id).name, CustomColor.LightGreen)}を{item.Model.amount}個ひろいました");

                        MapManager map = UnityEngine.Object.FindObjectOfType<MapManager>();
                        // A null "drop_item" means no repop model is handed to the map.
                        QuestRepopItemModel repopItemModel = hash["drop_item"] == null ? null : new QuestRepopItemModel((ExitGames.Client.Photon.Hashtable)hash["drop_item"]);
                        map.PickUpAndRepopItem(character.CurrentTile, item.Model, repopItemModel);
                    }
                }, e =>
                {
                    Debug.LogError(e);
                    // On a failed request, the drop is removed from the map on this tile.
                    MapManager map = UnityEngine.Object.FindObjectOfType<MapManager>();
                    map.RemoveDropItem(character.CurrentTile, item.Model);
                });
                // The zip emits only after both the reply and the pickup clip end. Finally sets
                // isEnd on completion, on error or on disposal.
                api.Zip(character.Animation.Observe(
                        AnimationTimings.End,
                        character.Animation.Play("200431_PickUp", true)),
                    (response, play_id) => new { response, play_id })
                .Finally(() =>
                {
                    isEnd = true;
                }).Subscribe(anon =>
                {
                }, e =>
                {
                    Debug.LogError(e);
                }).AddTo(disposables);
            }

            /// <summary>
            /// Before arrival, an interruption ends the state, and a null from the homing rule is
            /// swapped for this. After arrival, the state lasts until isEnd.
            /// </summary>
            public override State GetNextState()
            {
                if (!IsArrived)
                {
                    if (IsUserInterrupted) return null;
                    return (base.GetNextState() ?? this);
                }
                return (isEnd ? null : this);
            }
        }
    }
}
