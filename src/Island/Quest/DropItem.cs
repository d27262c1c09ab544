/*
 * A dropped item pile on the quest map. Targeting it opens the item picker. PickUp then takes the
 * chosen item ids: it checks the request, removes the items from the model at once, and sends the
 * pick to the server. On a reply the items go into the inventory, and on an error they go back
 * onto the pile. canPickUp blocks further picks and targeting while a request is in flight.
 */
using UnityEngine;
using System.Linq;
using Island.UI.Quest;
using UniRx;
using System;

namespace Island.Quest {
	public class DropItem : ObjectBase {
		protected QuestMapTile currentTile;
		protected ItemPicker itemPicker;

		protected DropItemModel model;
		protected MapManager mapManager;

		protected int[] pickItemIds;


		protected bool canPickUp = true;

		/// <summary>
		/// Found once, then cached, by looking for the tile whose dropped list holds this model.
		/// SingleOrDefault throws if more than one tile lists it.
		/// </summary>
		public override QuestMapTile CurrentTile { get {
				if (currentTile == null) {
					currentTile = mapManager.Tiles.Where (tile => {
						var dropItem = tile.dropped_item_list.SingleOrDefault (dropped => dropped == model);

						return dropItem != null;
					}).SingleOrDefault ();
				}

				return currentTile;
			} set {
				throw new System.NotSupportedException ();
			} }

		public DropItemModel Model {
			get {
				return model;
			}
		}

		protected override void Awake () {
			base.Awake ();

			itemPicker = GameObject.Find ("UI Root/Camera").transform.Find ("ItemPicker").GetComponent<ItemPicker> ();
			mapManager = FindObjectOfType<MapManager> ();
		}

		public void Init( DropItemModel model ) {
			this.model = model;
			myTransform.position = model.position;
		}

		public bool PickUp(int[] pickIds) {
			if (!canPickUp) {
				return false;
			}
			// Counts duplicates. For example, pickIds [5,5,7] gives pairs (5,2) and (7,1). The
			// query is lazy and is counted again each time pairs is used.
			var pairs = pickIds.GroupBy (i => i)
				.Select (g => new ItemPair (g.Key, g.Count ()));

			if (Player.LocalPlayer.IsDead.Value) {
				return false;
			}

			if (!GlobalObject.Instance.UserRucksack.CanAddItem (pairs)) {
				return false;
			}

			// The items leave the model before the server answers. The error handler below adds
			// them back.
			if (!model.Subtract (pickIds)) {
				return false;
			}

			canPickUp = false;

			// A timeout resubscribes the request. Finally opens picking again however the request
			// ends.
			QuestAPI.PickGatherDropItem (model.obj_id, pairs)
				.OnErrorRetry((TimeoutException e)=>{})
				.Finally(()=>{canPickUp = true;})
				.Subscribe((ReceiveRaiseEventParam r) => {

					var result = QuestManager.Instance.Inventory.Add(pairs, myTransform.position);
					Debug.Log(result);

					if (result) {
						Player.LocalPlayer.Contribution.ContributeItem(pairs);
					}
				
			}, e => {
					// A refused pick puts the items back on the drop, shown again if it was emptied.
					model.items = model.items.Concat (pickIds).ToArray ();
					if (model.items.Length == pickIds.Length) {
						mapManager.PutDroppedItem (CurrentTile, model);
					}
			});



			// An empty pile leaves the map at once, without waiting for the reply.
			if (model.items.Length == 0) {
				mapManager.RemoveDropItem (CurrentTile, model);
			}


			return true;
		}

		/// <summary>
		/// While a pick is pending, targeting fails and the picker is hidden.
		/// </summary>
		public override bool Target () {
			if (base.Target ()) {
				if (canPickUp) {
					LockOnCircle.Instance.LockOff ();
					TrackingCamera.Instance.LockOff ();
					itemPicker.Show (this, model);

					return true;
				} else {
					Untarget ();
					return false;
				}
			}

			return false;
		}

		public override void Untarget () {
			itemPicker.Hide ();
			base.Untarget ();
		}
	}
}
