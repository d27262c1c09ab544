using System.Linq;
using UnityEngine;

namespace Island.Quest
{
    /// <summary>
    /// Picks, on every tile, the player who runs that tile's enemies: the one with the lowest actor id.
    /// Only the master client decides; the flags reach the owners through Player.SetLeaderFlag.
    /// </summary>
    public class LeaderManager : MonoBehaviour
    {
        public void AppointLeaders()
        {
            if (!PhotonNetwork.isMasterClient) return;
            foreach (var group in Player.Players.Values.Where(p => p != null && p.CurrentTile != null).GroupBy(p => p.CurrentTile))
            {
                var leader = group.OrderBy(p => p.PhotonPlayer.ID).First();
                foreach (var p in group) p.SetLeaderFlag(p == leader);
            }
        }
    }
}
