/*
 * Parses a stage-clear result from a Photon hashtable: mission progress, per-user results and
 * rewards, and the items, coins and experience gained. Keys guarded by ContainsKey are optional
 * and leave their fields null or zero. All other keys must be present with the cast types, or
 * construction throws. The parameterless constructors leave every field at its default.
 */
using System.Linq;

using ExitGames.Client.Photon;

namespace Island.Model.Quest
{
    public class StageClear
    {
        public MissionClearData mission_clear_data;
        public UserData[] user_list;
        
        public ItemPair[] get_item_list;

        public int coin_total;
        public int exp_total;

        public StageClear(Hashtable hash)
        {
            // Left null when the result carries no mission data, so readers must check before use.
            if (hash.ContainsKey("mission_clear_data"))
            {
                mission_clear_data = new MissionClearData((Hashtable)hash["mission_clear_data"]);
            }

            // Likewise, the user list is null, not empty, when absent.
            if (hash.ContainsKey("user_list"))
            {
                user_list = ((object[])hash["user_list"]).Select(o => new UserData((Hashtable)o)).ToArray();
            }

            // Required even when the optional parts are missing.
            get_item_list = ((object[])hash["get_item_list"]).Select(o => new ItemPair((Hashtable)o)).ToArray();
            coin_total = (int)hash["coin_total"];
            exp_total = (int)hash["exp_total"];
        }

        public StageClear() { }

        public class MissionClearData
        {
            public int mission_clear_before;
            public int mission_clear_after;

            public int[] sub_mission_clear_before;
            public int[] sub_mission_clear_after;

            public int mission_coin;
            public int mission_diamond;

            public MissionClearData(Hashtable hash)
            {
                mission_clear_before = (int)hash["mission_clear_before"];
                mission_clear_after = (int)hash["mission_clear_after"];

                sub_mission_clear_before = ((object[])hash["sub_mission_clear_before"]).Select(o => (int)o).ToArray();
                sub_mission_clear_after = ((object[])hash["sub_mission_clear_after"]).Select(o => (int)o).ToArray();

                // The coin and diamond rewards are optional and stay 0 when absent.
                if (hash.ContainsKey("mission_coin"))
                {
                    mission_coin = (int)hash["mission_coin"];
                }

                if (hash.ContainsKey("mission_diamond"))
                {
                    mission_diamond = (int)hash["mission_diamond"];
                }
            }

            public MissionClearData() { }
        }

        public class UserData
        {
            public int user_id;
            public Friend user_info;
            public int stamina_help_cnt;
            public int clear_item_cnt;

            public ResourcePair[] quest_reward;
            
            /// <summary>
            /// Every key here is required; quest_reward becomes one ResourcePair per entry.
            /// </summary>
            public UserData(Hashtable hash)
            {
                user_id = (int)hash["user_id"];
                stamina_help_cnt = (int)hash["stamina_help_cnt"];
                clear_item_cnt = (int)hash["clear_item_cnt"];
                user_info = new Friend((Hashtable)hash["user_info"]);

                quest_reward = ((object[])hash["quest_reward"]).Select(o => new ResourcePair((Hashtable)o)).ToArray();
            }

            public UserData() { }
        }
    }
}
