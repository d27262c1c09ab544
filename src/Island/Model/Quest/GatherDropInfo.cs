/*
 * Reads a gather drop's object id, dropped item pairs and experience gain from a Photon hashtable.
 * Each key read here must be present with the exact boxed type cast, or construction throws.
 */
using System.Linq;

namespace Island.Model.Quest
{
    public class GatherDropInfo
    {
        public readonly long obj_id;
        public readonly ItemPair[] item_list;
        public readonly int exp_add;
        public readonly int tension_add;

        public GatherDropInfo(ExitGames.Client.Photon.Hashtable hash)
        {
            obj_id = (long)hash["obj_id"];
            item_list = ((object[])hash["item_list"]).Select(o => new ItemPair((ExitGames.Client.Photon.Hashtable)o)).ToArray();
            exp_add = (int)hash["exp_add"];
        }
    }
}
