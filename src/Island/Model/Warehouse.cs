/*
 * An inventory that follows the equipped avatar: each item taken off returns to stock as one unit,
 * and each item put on is consumed as one unit. Single changes and batched change lists are both
 * handled, and the subscriptions live in the inherited disposables. The parameterless constructor
 * subscribes to nothing.
 */
using UnityEngine;
using System;
using System.Linq;
using Island.Master;
using LitJson;
using UniRx;

namespace Island.Model
{
	public class Warehouse : Inventory
    {
		protected readonly EquippedAvatar equippedAvatar;

		public Warehouse() {
		}

		public Warehouse(EquippedAvatar equippedAvatar) : this() {
			this.equippedAvatar = equippedAvatar;

			this.equippedAvatar.Changes.Subscribe (info => {
				Debug.Log ("外れた: " + info.unEquipped.Select (item_id => item_id + " " + Master.Item.Get (item_id).name).Aggregate (string.Empty, (a, b) => a + " " + b));
				Debug.Log ("装備した: " + info.equipped.Select (item_id => item_id + " " + Master.Item.Get (item_id).name).Aggregate (string.Empty, (a, b) => a + " " + b));

				Add (info.unEquipped.Select (item_id => {
					return new ItemPair (item_id, 1);
				}));

				ConsumeItem (
					info.equipped.Select (item_id => new ItemPair (item_id, 1))
				);
			}).AddTo (disposables);

			// A batch is flattened across all of its change records into one Add call and one
			// ConsumeItem call.
			this.equippedAvatar.AllChanges.Subscribe (infos => {
				Debug.Log (infos);
				Add (
					infos
						.SelectMany (info => {
							return info.unEquipped.Select (id => {
								return new ItemPair (id, 1);
							});
						})
				);

				ConsumeItem (
					infos
						.SelectMany (info => {
							return info.equipped.Select (id => {
								return new ItemPair (id, 1);
							});
						})
				);
			}).AddTo (disposables);
		}

		/// <summary>
		/// Both overrides pass 1 as the extra argument of the base overloads.
		/// </summary>
		public override bool UseItemForFriend (ItemPair item, int to_actor_id, bool tension_max) {
			return UseItemForFriend (item, to_actor_id, tension_max, 1);
		}

		public override IObservable<float> UseItemForMyself (ItemPair item, bool tension_max) {
			return UseItemForMyself (item, tension_max, 1);
		}
    }
}
