/*
 * Carries one attack outcome through a Photon Hashtable. The constructor reads each field by a
 * fixed string key, and ToHash writes the same keys back, so the two form a round trip.
 */
using UnityEngine;
using Island;
using ExitGames.Client.Photon;

namespace Island.Model.Quest
{
	public class AttackResult
	{
		public readonly int user_id;
		public readonly long obj_id;
		public readonly int damage;
		public readonly int combo;
		public readonly int hp;
		public readonly ItemPair item;
		public readonly int stamina_sub;
		public readonly int attack_index;
		public readonly AttackHitType hit_type;

		/// <summary>
		/// Keys shared by the constructor and ToHash, which keeps both sides in step.
		/// </summary>
		const string USER_ID = "user_id";
		const string OBJ_ID = "obj_id";
		const string DAMAGE = "damage";
		const string COMBO = "combo";
		const string HP = "hp";
		const string ITEM_ID = "item_id";
		const string ITEM_AMOUNT = "item_amount";
		const string STAMINA_SUB = "stamina_sub";
		const string ATTACK_INDEX = "attack_index";
		const string HIT_TYPE = "hit_type";
 
		public AttackResult(Hashtable hash)
		{
			// Each value is unboxed to its exact type, so obj_id must arrive as a long and the
			// other fields as int, or the cast throws.
			user_id = (int)hash[USER_ID];
			obj_id = (long)hash[OBJ_ID];
			damage = (int)hash[DAMAGE];
			combo = (int)hash[COMBO];
			hp = (int)hash[HP];
			item = new ItemPair((int)hash[ITEM_ID], (int)hash[ITEM_AMOUNT]);
			stamina_sub = (int)hash[STAMINA_SUB];
			attack_index = (int)hash[ATTACK_INDEX];
			// The enum travels as its int value.
			hit_type = (AttackHitType)(int)hash[HIT_TYPE];
		}
 
		public override string ToString()
		{
			// Shows only combo and hp.
			return string.Format("combo: {0}, hp: {1}", combo, hp);
		}
 
		public Hashtable ToHash()
		{
			var hash = new Hashtable();
			hash.Add(USER_ID, user_id);
			hash.Add(OBJ_ID, obj_id);
			hash.Add(DAMAGE, damage);
			hash.Add(COMBO, combo);
			hash.Add(HP, hp);
			hash.Add(ITEM_ID, item.item_id);
			hash.Add(ITEM_AMOUNT, item.amount);
			hash.Add(STAMINA_SUB, stamina_sub);
			hash.Add(ATTACK_INDEX, attack_index);
			hash.Add(HIT_TYPE, (int)hit_type);
			return hash;
		}
	}
}
