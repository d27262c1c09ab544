/*
 * Parses stage-start data from a Photon hashtable: the map tiles, mission type and timing, and the
 * gatherable objects and items. From the tiles it derives the distinct nav-mesh, map and
 * map-object paths to load.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ExitGames.Client.Photon;
using Island.Master;
using Island.Quest;

namespace Island.Model.Quest
{

    public class StageStart
    {
        public List<QuestMapTile> tile_list;

        public QuestMissionType clear_type;

        public ItemPair clear_item;

        public int tile_set_id;
        public int mission_time;
        public int mission_time_fixed;

        public bool stage_first_flag;

        public List<GatherObject> m_gather_object;
        public List<GatherItem> m_gather_item;

        public StageStart(Hashtable hash) : this()
        {
            // The tile_list, m_gather_object and m_gather_item keys must hold arrays; a missing or
            // mistyped one makes Select throw.
            tile_list = (hash["tile_list"] as object[]).Select(t => new QuestMapTile((Hashtable)t)).ToList();

            clear_type = (QuestMissionType)(int)(hash["clear_type"]);
            tile_set_id = (int)hash["tile_set_id"];
            mission_time = (int)hash["mission_time"];
            mission_time_fixed = (int)hash["mission_time_fixed"];

            // The server sends this flag as an int; only 1 counts as true.
            stage_first_flag = (int)hash["stage_first_flag"] == 1;

            m_gather_object = (hash["m_gather_object"] as object[]).Select(o => new GatherObject((Hashtable)o)).ToList();
            m_gather_item = (hash["m_gather_item"] as object[]).Select(o => new GatherItem((Hashtable)o)).ToList();
            // clear_item is read only for gather-item missions; for any other type it stays null.
            if(clear_type == QuestMissionType.GatherItem) {
                clear_item = new ItemPair((Hashtable)hash["clear_item"]);
            }
        }

        public StageStart() { }

        public string[] NavMeshPaths
        {
            // Several tiles can share a nav mesh, so duplicates are removed.
            get { return tile_list.Select(t => t.NavMeshPath).Distinct().ToArray(); }
        }

        public Dictionary<string, string> MapPaths
        {
            // Keyed by tile_code, so when several tiles share a code, the first tile's MapPath is
            // kept. The dictionary is rebuilt on every access.
            get {
                var dict = new Dictionary<string, string>();

                foreach (var tile in tile_list) {
                    if (!dict.ContainsKey(tile.tile_code)) {
                        dict.Add(tile.tile_code, tile.MapPath);
                    }
                }

                return dict;
            }
        }

        public string[] MapObjectFilePaths
        {
            // Adds the suffix to each distinct map path; for example, a path maps/a becomes
            // maps/a_so.
            get { return MapPaths.Values.Select(path => String.Format("{0}_so", path)).ToArray(); }
        }
    }
}
