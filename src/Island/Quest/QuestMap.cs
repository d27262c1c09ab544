using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Island.Model.Quest;

namespace Island.Quest
{
    /// <summary>
    /// The loaded map chip of one tile code. Show lays a tile's contents on it (gates, field items,
    /// dropped items, gather objects); several tiles with the same code share one map.
    /// </summary>
    public class QuestMap : MonoBehaviour
    {
        public event Gateway.OnGatewayEnterHandler OnGatewayEnter;

        public Dictionary<int, Gateway> Gateways { get; private set; }

        readonly List<GameObject> items = new List<GameObject>();
        readonly List<GameObject> droppedItems = new List<GameObject>();
        readonly List<GameObject> gatherObjects = new List<GameObject>();
        CompositeDisposable shown = new CompositeDisposable();

        void Awake()
        {
            Gateways = GetComponentsInChildren<Gateway>(true).ToDictionary(g => g.GatewayId);
            foreach (var gateway in Gateways.Values)
            {
                gateway.OnGatewayEnter += (id, go) => { if (OnGatewayEnter != null) OnGatewayEnter(id, go); };
            }
            gameObject.SetActive(false);
        }

        public void Show(QuestMapTile tile)
        {
            Hide();
            gameObject.SetActive(true);
            transform.rotation = Quaternion.Euler(0f, 90f * tile.rotation, 0f);
            foreach (var kv in Gateways)
            {
                ReactiveProperty<QuestMapTile.GatewayState> state;
                var open = tile.GatewayStates.TryGetValue(kv.Key, out state);
                kv.Value.gameObject.SetActive(open);
                if (open)
                {
                    var gateway = kv.Value;
                    state.Subscribe(s => gateway.ChangeState(s)).AddTo(shown);
                }
            }
            PutItems(tile);
            PutDroppedItems(tile);
            PutGatherObjects(tile);
        }

        public void Hide()
        {
            shown.Dispose();
            shown = new CompositeDisposable();
            Clear(items);
            Clear(droppedItems);
            Clear(gatherObjects);
            gameObject.SetActive(false);
        }

        static void Clear(List<GameObject> list)
        {
            foreach (var go in list) if (go != null) Destroy(go);
            list.Clear();
        }

        public void PutItems(QuestMapTile tile)
        {
            Clear(items);
            foreach (var model in tile.drop_item_list)
            {
                var go = Util.Instantiate("Prefabs/Quest/QuestItem");
                go.transform.parent = transform;
                go.GetComponent<QuestItem>().Put(tile, model);
                items.Add(go);
            }
        }

        public void PutDroppedItems(QuestMapTile tile)
        {
            Clear(droppedItems);
            foreach (var model in tile.dropped_item_list)
            {
                var go = Util.Instantiate("Prefabs/Quest/DropItem");
                go.GetComponent<DropItem>().Init(model);
                droppedItems.Add(go);
            }
        }

        /// <summary>
        /// Trees, rocks and fishing spots at their placeholders; the living animals, which place themselves,
        /// each with the view id its object id gives on every client, so that their moves reach the others.
        /// </summary>
        void PutGatherObjects(QuestMapTile tile)
        {
            var stage = GlobalObject.Instance.NextQuestData;
            foreach (var model in tile.gather_object_list)
            {
                var hunting = model.gather_type == GatherType.Hunting;
                var master = stage == null ? null : stage.m_gather_object.FirstOrDefault(m => m.gather_type == model.gather_type && m.PrefabPath != null && (!hunting || m.animal_id == model.animal_id));
                if (master == null || hunting && model.hp.Value == 0) continue;
                var go = Util.InstantiateFromBundle(master.PrefabPath);
                gatherObjects.Add(go);
                if (hunting)
                {
                    go.GetComponent<PhotonView>().viewID = EnemyViewIdBase + (int)model.obj_id;
                    go.GetComponent<GatherObjectComposition>().Init(model);
                    continue;
                }
                var point = GetPlacehoder(model);
                go.transform.position = point != null ? point.Transform.position : transform.position;
                go.GetComponent<BasicGatherObject>().Init(tile, model);
            }
        }

        const int EnemyViewIdBase = 900000;

        /// <summary>
        /// The placeholder of the model's kind whose Place is the model's place, or null.
        /// </summary>
        public IPlaceholder GetPlacehoder(GatherObjectModel model)
        {
            Type kind = model.gather_type == GatherType.Tree ? typeof(TreePlaceholder)
                : model.gather_type == GatherType.Mine ? typeof(RockPlaceholder)
                : model.gather_type == GatherType.Fishing ? typeof(FishPlaceholder)
                : typeof(NavTargetPoint);
            return GetComponentsInChildren<MonoBehaviour>(true).OfType<IPlaceholder>()
                .FirstOrDefault(p => p.GetType() == kind && p.Place == model.place);
        }

        public int GetNavTargetPointNum()
        {
            return GetComponentsInChildren<NavTargetPoint>(true).Length;
        }

        /// <summary>
        /// The nav target point with this id (ids run from 1 to GetNavTargetPointNum()).
        /// </summary>
        public NavTargetPoint GetNavTargetPoint(int id)
        {
            return GetComponentsInChildren<NavTargetPoint>(true).FirstOrDefault(p => p.NavPointId == id);
        }

        /// <summary>
        /// Puts the player just inside the gateway, facing the map's centre; index spreads the
        /// players who arrive together sideways.
        /// </summary>
        public void PutCharacterAtGateway(Player player, int gatewayId, int index = 0)
        {
            var center = transform.position;
            Gateway gateway;
            var position = Gateways.TryGetValue(gatewayId, out gateway) ? gateway.Transform.position : center;
            var inward = center - position;
            inward.y = 0;
            if (inward.sqrMagnitude > 4f)
            {
                var dir = inward.normalized;
                position += dir * 2f + Vector3.Cross(Vector3.up, dir) * index;
            }
            player.MoveToImmediate(position);
            player.LookAt(center);
        }
    }
}
