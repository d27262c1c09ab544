/*
 * Holds one gatherable object's data as exchanged in Photon Hashtables, with hp and combo as
 * reactive properties for observers. A model is built from a hash or copied from another model,
 * and ToHash writes it back with the same keys. Attack results update it only when they are newer
 * than the last one applied.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UniRx;


using Island.Model.Quest;

namespace Island.Model.Quest
{
	/// <summary>
	/// 採集物データ
    /// </summary>
    public class GatherObjectModel
    {
        public long obj_id;
        public int x;
        public int y;
        public int place;
        public int rank;
        public int max_hp;
        public int guard_gateway;
        public int animal_id;
        public int attack;
        public GatherType gather_type;
        /// <summary>
        /// Index of the last applied attack result; starts at 0 and is not copied by the copy
        /// constructor.
        /// </summary>
        int latest_attack_index;
        public ReactiveProperty<int> hp = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> combo = new ReactiveProperty<int>(0);

		public GatherObjectModel ()
        {
		}

		public GatherObjectModel (Hashtable hash) : this()
        {
            // obj_id must be a boxed long and the other values boxed ints; only attack may be
            // missing, which leaves it 0.
            obj_id = (long)hash["obj_id"];
			place = (int)hash["place"];
			x 	  = (int)hash["x"];
			y 	  = (int)hash["y"];
			rank  = (int)hash["rank"];
			max_hp= (int)hash["max_hp"];
            hp.Value = (int)hash["hp"];
            combo.Value = (int)hash["combo"];
			animal_id = (int)hash["animal_id"];
			if (hash.ContainsKey("attack"))
				attack = (int)hash["attack"];
			guard_gateway  = (int)hash["guard_gateway"];
            gather_type = (GatherType)(int)hash["gather_type"];
        }
        /// <summary>
        /// Copies values into this instance's own reactive properties, so observers of the original
        /// see no later changes made to the copy.
        /// </summary>
        public GatherObjectModel(GatherObjectModel original) : this()
        {
            obj_id = original.obj_id;
            place = original.place;
            x = original.x;
            y = original.y;
            rank = original.rank;
            max_hp = original.max_hp;
            hp.Value = original.hp.Value;
            combo.Value = original.combo.Value;
            animal_id = original.animal_id;
            attack = original.attack;
            guard_gateway = original.guard_gateway;
            gather_type = original.gather_type;
        }
        public int X
        {
            get
            {
                // Converts the 1-based x to 0-based; x of 1 gives X of 0.
                return x - 1;
            }
        }
        public int Y
        {
            get
            {
                return y - 1;
            }
        }
        public string Name
        {
            get
            {
                // Gather type name and obj_id joined by an underscore.
                return string.Format("{0}_{1}", gather_type.ToString(), obj_id);
            }
        }
        public virtual Hashtable ToHash()
        {
            Hashtable hash = new Hashtable();
            hash.Add("obj_id", obj_id);
            hash.Add("place", place);
            hash.Add("x", x);
            hash.Add("y", y);
            hash.Add("rank", rank);
            hash.Add("max_hp", max_hp);
            hash.Add("hp", hp.Value);
            hash.Add("combo", combo.Value);
            hash.Add("animal_id", animal_id);
            hash.Add("attack", attack);
            hash.Add("guard_gateway", guard_gateway);
            hash.Add("gather_type", (int)gather_type);
            return hash;
        }
        /// <summary>
        /// A result for another object, or with attack_index not above the last applied one, is
        /// ignored. After index 3, a late index 2 changes nothing, and an index of 0 on a fresh
        /// model is ignored too.
        /// </summary>
        public void Update(AttackResult result)
        {
            // 新しくなった時だけ更新
            if (result.obj_id == obj_id && latest_attack_index < result.attack_index)
            {
                Debug.Log("Model.Update");
                Debug.Log(string.Format ("hp: {0}",result.hp));
                hp.Value = result.hp;
                combo.Value = result.combo;
                latest_attack_index = result.attack_index;
            }
        }

        public override string ToString ()
        {
            return string.Format ("obj_id: {0}, place: {1}, hp: {2}", obj_id, place, hp);
        }

        public enum AnimalTyped{
            Wolf = 100101,
            Deer = 100201,
            Boar = 100301,
            Bear = 100401,
            Rabbit = 100501,
        }
    }
}
