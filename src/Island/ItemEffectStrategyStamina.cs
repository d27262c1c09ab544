/*
 * Uses a stamina item: it checks that the warehouse can consume the pair and the user can still
 * gain stamina, then adds stamina and consumes the item.
 */
using Island.Model;
using UniRx;
using ExitGames.Client.Photon;

using Island.Master;


namespace Island {
	public class ItemEffectStrategyStamina : ItemEffectStrategy {

		public ItemEffectStrategyStamina (Scene context) : base (context)
		{
		}

		public override bool UseItem (Warehouse useFrom, ItemPair item)
		{
			if (!CanUseItem (useFrom, item))
				return false;
			Item itemMaster = Item.Get (item.item_id);
			// Camp value in Scene.Base, quest value elsewhere; a value of 10 with amount 3 adds
			// 30.
			var base_heal_val = context == Scene.Base ? itemMaster.camp_effect_value : itemMaster.quest_effect_value;
			int val = base_heal_val * item.amount;
			Singleton<User>.Instance.AddStamina (val);
			useFrom.ConsumeItem (item);
			KickAPI (useFrom, item);
			return true;
		}

		public override bool CanUseItem (Warehouse useFrom, ItemPair item)
		{
			if (!useFrom.CanConsumeItem (item))
				return false;
			if (!Singleton<User>.Instance.CanAddStamina ())
				return false;
			return true;
		}
	}
}
