using System;
using UnityEngine;
using UniRx;
using System.Linq;
using Island.Model.Quest;
using Island.UI.Quest;

namespace Island.Quest
{
    /// <summary>
    /// The gathering side of a quest object (tree, rock, fishing spot, enemy): holds its model, keeps
    /// it in step with everyone's attack results, offers the tools that fit when targeted, and turns
    /// the drop the server sends the attacker into a DropItem on the map.
    /// </summary>
    public class GatherObjectComposition : MonoBehaviour
    {
        readonly ReactiveProperty<bool> awaked = new ReactiveProperty<bool>(false);
        readonly CompositeDisposable disposables = new CompositeDisposable();

        public GatherObjectModel Model { get; private set; }

        public IObservable<bool> Awaked { get { return awaked; } }

        public void Init(GatherObjectModel model)
        {
            Model = model;
            NetworkManager.OnEventCall
                .Where(e => e.eventCode >= CustomEventCode.AttackTree && e.eventCode <= CustomEventCode.AttackEnemy || e.eventCode == CustomEventCode.ShowAttackResult)
                .Where(e => e.GetHash().ContainsKey("attack_index") && Convert.ToInt64(e.GetHash()["obj_id"]) == model.obj_id)
                .Subscribe(e => model.Update(new AttackResult(e.GetHash())))
                .AddTo(disposables);
            NetworkManager.OnEventCall
                .Where(e => e.eventCode == CustomEventCode.ReceiveGatherDrop && Convert.ToInt64(e.GetHash()["obj_id"]) == model.obj_id)
                .Subscribe(e => Drop(new GatherDropInfo(e.GetHash())))
                .AddTo(disposables);
            awaked.Value = true;
        }

        void Drop(GatherDropInfo info)
        {
            var mapManager = FindObjectOfType<MapManager>();
            var tile = mapManager.GetTile(Model.X, Model.Y);
            if (tile == null || info.item_list.Length == 0) return;
            mapManager.PutDroppedItem(tile, new DropItemModel(info, transform.position));
        }

        /// <summary>
        /// Opens the tool menu for the local player; false when the object is already gathered.
        /// </summary>
        public bool Target(ObjectBase target)
        {
            if (Model == null || Model.hp.Value == 0) return false;
            if (GatherObjectBillboard.Instance != null) GatherObjectBillboard.Instance.SetTarget(target);
            var gatherObject = (IGatherObject)target;
            var tools = GlobalObject.Instance.UserRucksack.GetReadOnlySubset(item => item.gather_type == Model.gather_type, false);
            FanMenu.Instance.Show(new FanMenuAdapter(new FanMenuAdapter[]
            {
                new FanMenuAdapter("リュック", tools, entity =>
                {
                    var coolTime = new Subject<float>();
                    Player.LocalPlayer.AttackGatherObject(gatherObject, entity.Item.item_id, coolTime);
                    return coolTime.AsObservable();
                }),
            }));
            return true;
        }

        public void UnTarget()
        {
            if (GatherObjectBillboard.Instance != null) GatherObjectBillboard.Instance.SetTarget(null);
        }

        /// <summary>
        /// Sends the attacker's strike on this enemy to the server.
        /// </summary>
        public QuestRequestObject ApplyDamage(Player attacker, int attack_request_id, int item_id, int now, bool tension_max)
        {
            return QuestAPI.AttackEnemy(Model.obj_id, item_id, attack_request_id, 0, tension_max);
        }

        void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
