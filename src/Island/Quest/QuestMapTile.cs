using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Island.Model.Quest;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Quest
{
    /// <summary>
    /// One tile of a quest's world map as the room sends it: coordinates (x, y from 1; X, Y from 0),
    /// the map chip (tile_code "name_NESW_variant", NESW the open gateways 1..4), start/goal flags,
    /// the field items, the dropped items and the gather objects, and the state of its gateways.
    /// Gateway 1 leads to y-1, 2 to x+1, 3 to y+1, 4 to x-1.
    /// </summary>
    public class QuestMapTile : IDisposable
    {
        /// <summary>
        /// Values are the gate effect ids of nk_Island_GatewayChange.
        /// </summary>
        public enum GatewayState
        {
            Start = 1,
            Goal = 2,
            Unactivated = 3,
            Activated = 4,
            Locked = 5,
        }

        public int x;
        public int y;
        public string tile_code;
        public int start_flag;
        public int goal_flag;
        public int rotation;
        public List<QuestItemModel> drop_item_list = new List<QuestItemModel>();
        public List<DropItemModel> dropped_item_list = new List<DropItemModel>();
        public List<GatherObjectModel> gather_object_list = new List<GatherObjectModel>();

        public int[] MapType { get; private set; }
        public readonly Dictionary<int, ReactiveProperty<GatewayState>> GatewayStates = new Dictionary<int, ReactiveProperty<GatewayState>>();

        readonly CompositeDisposable disposables = new CompositeDisposable();

        public QuestMapTile()
        {
        }

        public QuestMapTile(Hashtable hash)
        {
            x = Convert.ToInt32(hash["x"]);
            y = Convert.ToInt32(hash["y"]);
            tile_code = (string)hash["tile_code"];
            start_flag = Convert.ToInt32(hash["start_flag"]);
            goal_flag = Convert.ToInt32(hash["goal_flag"]);
            rotation = Convert.ToInt32(hash["rotation"] ?? 0);
            drop_item_list = List(hash["drop_item_list"]).Select(h => new QuestItemModel(h)).ToList();
            gather_object_list = List(hash["gather_object_list"]).Select(h => new GatherObjectModel(h)).ToList();
        }

        static IEnumerable<Hashtable> List(object o)
        {
            var a = o as object[];
            return a == null ? new Hashtable[0] : a.OfType<Hashtable>();
        }

        public int X { get { return x - 1; } }
        public int Y { get { return y - 1; } }

        string Group { get { return tile_code.Split('_')[0]; } }

        public string MapPath { get { return "Prefabs/Quest/Maps/" + Group + "/" + tile_code; } }

        public string NavMeshPath { get { return "Prefabs/Quest/NavMeshes/" + Group + "/" + tile_code; } }

        public struct XY
        {
            public int X;
            public int Y;
        }

        public XY GetAdjacentTileXY(int gatewayId)
        {
            switch (gatewayId)
            {
                case 1: return new XY { X = X, Y = Y - 1 };
                case 2: return new XY { X = X + 1, Y = Y };
                case 3: return new XY { X = X, Y = Y + 1 };
                default: return new XY { X = X - 1, Y = Y };
            }
        }

        /// <summary>
        /// Reads the open gateways (from tile_code, or else every side with a neighbour plus a free
        /// side for the start or goal gate). A gateway off the map is the Start or Goal gate; one to
        /// a neighbour is Unactivated, or Locked while a living gather object guards it.
        /// </summary>
        public void Initialize(List<QuestMapTile> tiles)
        {
            var parts = (tile_code ?? "").Split('_');
            if (parts.Length > 1 && parts[1].Length == 4 && parts[1].All(char.IsDigit))
            {
                MapType = parts[1].Select(c => c - '0').ToArray();
            }
            else
            {
                MapType = Enumerable.Range(1, 4).Select(g => { var xy = GetAdjacentTileXY(g); return tiles.Any(t => t.X == xy.X && t.Y == xy.Y) ? 1 : 0; }).ToArray();
                if (start_flag != 0 || goal_flag != 0)
                {
                    var free = Array.IndexOf(MapType, 0);
                    if (free >= 0) MapType[free] = 1;
                }
            }
            for (var g = 1; g <= 4; g++)
            {
                if (MapType[g - 1] == 0) continue;
                var gate = g;
                var xy = GetAdjacentTileXY(g);
                if (!tiles.Any(t => t.X == xy.X && t.Y == xy.Y))
                {
                    GatewayStates[g] = new ReactiveProperty<GatewayState>(start_flag != 0 ? GatewayState.Start : goal_flag != 0 ? GatewayState.Goal : GatewayState.Locked);
                    continue;
                }
                var guards = gather_object_list.Where(o => o.guard_gateway == gate).ToList();
                var state = new ReactiveProperty<GatewayState>(guards.Any(o => o.hp.Value > 0) ? GatewayState.Locked : GatewayState.Unactivated);
                GatewayStates[g] = state;
                foreach (var guard in guards)
                {
                    guard.hp.Where(_ => state.Value == GatewayState.Locked && guards.All(o => o.hp.Value == 0))
                        .Subscribe(_ => state.Value = GatewayState.Unactivated).AddTo(disposables);
                }
            }
            NetworkManager.OnEventCall
                .Where(e => e.eventCode == CustomEventCode.ActivateGate && (int)e.GetHash()["X"] == X && (int)e.GetHash()["Y"] == Y)
                .Subscribe(e => ActivateGate((int)e.GetHash()["gateway_id"], false))
                .AddTo(disposables);
        }

        /// <summary>
        /// Opening a gate also opens the facing gate of the neighbouring tile.
        /// </summary>
        public void LinkOtherTiles(List<QuestMapTile> tiles)
        {
            foreach (var kv in GatewayStates)
            {
                var xy = GetAdjacentTileXY(kv.Key);
                var other = tiles.SingleOrDefault(t => t.X == xy.X && t.Y == xy.Y);
                if (other == null) continue;
                var facing = (kv.Key + 1) % 4 + 1;
                kv.Value.Where(s => s == GatewayState.Activated)
                    .Subscribe(_ => { if (other.GatewayStates.ContainsKey(facing)) other.ActivateGate(facing, false); })
                    .AddTo(disposables);
            }
        }

        /// <summary>
        /// Opens a gate that isn't locked; with send, the other players' tiles open it too.
        /// </summary>
        public void ActivateGate(int gatewayId, bool send)
        {
            ReactiveProperty<GatewayState> state;
            if (!GatewayStates.TryGetValue(gatewayId, out state) || state.Value != GatewayState.Unactivated) return;
            state.Value = GatewayState.Activated;
            if (send && !PhotonNetwork.offlineMode && PhotonNetwork.room != null)
            {
                NetworkManager.RaiseEvent(CustomEventCode.ActivateGate, new Hashtable { { "X", X }, { "Y", Y }, { "gateway_id", gatewayId } }, true, new RaiseEventOptions());
            }
        }

        public void PickUpItem(QuestItemModel item)
        {
            drop_item_list.RemoveAll(i => i.area_index == item.area_index);
        }

        public void RepopItem(QuestRepopItemModel repop)
        {
            drop_item_list.RemoveAll(i => i.area_index == repop.area_index);
            drop_item_list.Add(new QuestItemModel(repop));
        }

        public void AddDroppedItem(DropItemModel model)
        {
            dropped_item_list.Add(model);
        }

        public void RemoveDroppedItem(DropItemModel model)
        {
            dropped_item_list.Remove(model);
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", tile_code, x, y);
        }
    }
}
