/*
 * Splits the diamond balance into paid, free and debug counts. These are read either from a JSON
 * response or from a Photon hashtable, under a "diamond_sub" object.
 */
using ExitGames.Client.Photon;
using UnityEngine;

namespace Island.Model
{
	using LitJson;

    public class DiamondSub
    {
        public readonly int paid;
        public readonly int free;
        public readonly int debug;

        public DiamondSub(JsonData json)
        {
			// When the key is absent or null, all three readonly fields stay 0.
			if (Util.JsonDataContainsKey(json, "diamond_sub") && json["diamond_sub"] != null) {
				JsonData diamond_sub = json["diamond_sub"];
				this.paid = (int)diamond_sub["diamond_paid"];
				this.free = (int)diamond_sub["diamond_free"];
				this.debug = (int)diamond_sub["diamond_debug"];
			}
        }

        public DiamondSub(Hashtable hash)
        {
            if (hash.ContainsKey("diamond_sub") && hash["diamond_sub"] != null)
            {
                Hashtable diamond_sub = (Hashtable)hash["diamond_sub"];
                // All three inner keys must be present, because each value is cast directly to
                // int.
                this.paid = (int)diamond_sub["diamond_paid"];
                this.free = (int)diamond_sub["diamond_free"];
                this.debug = (int)diamond_sub["diamond_debug"];
            }
        }
    }
}
