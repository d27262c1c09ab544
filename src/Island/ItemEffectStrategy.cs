/*
 * Base for item effects: each subclass decides whether an item pair can be used from a warehouse
 * and applies it, using the scene given at construction.
 */
using Island.Model;
using ExitGames.Client.Photon;

namespace Island {
	public abstract class ItemEffectStrategy {
		protected Scene context;

		public abstract bool UseItem (Warehouse useFrom, ItemPair item);

		public abstract bool CanUseItem (Warehouse useFrom, ItemPair item);

		public ItemEffectStrategy(Scene context) {
			this.context = context;
		}

		protected void KickAPI(Warehouse useFrom, ItemPair item) {
			Scene context = this.context;
		}
	}
}
