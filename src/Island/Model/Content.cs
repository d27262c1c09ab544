/*
 * Models one object placed on the user's map: its server fields, its grid footprint and its state
 * through building, upgrading, moving, storing and restoring. Master data comes from
 * Facility.Get(obj_id, obj_lv) through Master, and Next gives the next level's row when the object
 * is upgradable. Action methods run a CanX check that reports a Reason value, change local state
 * at once, then send an API request whose response writes back server ids and dates. Building and
 * upgrading go Start, then Resume and End to set the timer states, then Completion to return to
 * Default. IsWaiting makes Completion wait until the start request has answered.
 */
using System.Collections.Generic;
using Island;
using ExitGames.Client.Photon;
using System;
using LitJson;
using System.Linq;
using UniRx;
using Island.Master;
using Island.UI;
using Debug = UnityEngine.Debug;

namespace Island.Model
{
	public class Content
	{
		public int id;
		public int store_obj_id;
		public int obj_id;
		public int obj_lv;
		int _width;
		int _height;
		double _tall;
		public int direction;
		public int color_id;
		public int status;
		public string complete_date;
		public int combine_stock_max;
		public int animal_cnt;
		public int manured_value;
		public string create_date;
		public string update_date;

		/// <summary>
		/// Grid corners are one-based: x_1,y_1 is the first cell and x_2,y_2 the last cell of the
		/// footprint. ClientX and ClientZ set each pair together, and the default 1 matches client
		/// coordinate 0.
		/// </summary>
		public int x_1 = 1;
		public int y_1 = 1;
		public int x_2 = 1;
		public int y_2 = 1;
		/// <summary>
		/// When set, CompleteDate reports ten seconds after now instead of the stored date.
		/// </summary>
		public bool IsStop;
		/// <summary>
		/// Face saved by MoveStart so RevertMove can restore the rotation.
		/// </summary>
		protected int lastDirection;

		/// <summary>
		/// Starts in Default with id 0, meaning the server has not assigned an id yet; CanStore,
		/// BuildCompleteion, UpgradeCompletion, Remove and Manure refuse id 0.
		/// </summary>
		public Content ()
		{
			State = FacilityState.Default;
			id = 0;
			obj_lv = 1;
			IsWaiting = new ReactiveProperty<bool> (false);

		}

		/// <summary>
		/// obj_lv is already 1 from the chained constructor, so Master resolves the level-1 row for
		/// the initial combine stock.
		/// </summary>
		public Content (int obj_id) : this ()
		{
			this.obj_id = obj_id;
			combine_stock_max = Master.combine_stock_cnt_init;
		}

	    /// <summary>
	    /// True while a build or upgrade start request is still unanswered; the Completion methods
	    /// refuse while it is set.
	    /// </summary>
	    public ReactiveProperty<bool> IsWaiting { get; private set; }

		//--------------------------------------------------
		// Width
		//--------------------------------------------------
		public int width {
			set { _width = value; }
			get {
				// Faces 1 and 3 swap the master width and height, so a master footprint of 2 by 3
				// reports width 3 when Face is 1.
				return Face % 2 == 0 ? Master.width : Master.height;
			}
		}

		//--------------------------------------------------
		// Height
		//--------------------------------------------------
		public int height {
			set { _height = value; }
			get {
				return Face % 2 == 0 ? Master.height : Master.width;
			}
		}

		//--------------------------------------------------
		// 高さ
		//--------------------------------------------------
		public double tall {
			set { _tall = value; }
			get { return Master.tall; }
		}

		/// <summary>
		/// Looked up again on every access, so changing obj_lv, as UpgradeStart does, switches to
		/// the new level's row immediately.
		/// </summary>
		public Facility Master {
			get { 
				return Facility.Get (obj_id, obj_lv);
			}
		}

		/// <summary>
		/// Null when the current level cannot be upgraded; callers that read Next's fields rely on
		/// CanUpgrade having checked upgradable first.
		/// </summary>
		public Facility Next {
			get { 
				return Master.upgradable == 1
					? Facility.Get (obj_id, obj_lv + 1)
					: null;
			}
		}


		public FacilityType Type {
			get {
				return (FacilityType)Master.obj_type;
			}
		}

		/// <summary>
		/// Values match the master obj_type codes, which Type casts directly.
		/// </summary>
		public enum FacilityType
		{
			Home = 101,
			Farm = 305, //耕作施設
			Animal = 306, //畜産施設
			Avatar = 307, //アバター施設
			Convert = 308, //変換施設
			GroupCombine = 309, //複合施設
			Obstacle = 401, //障害物
			Decoration = 601, //装飾
			Trash = 801, //ゴミ箱
		}

	/// <summary>
	/// Stored in the int status field, so the server value and the enum share one field.
	/// </summary>
	public FacilityState State {
			set{ status = (int)value; }
			get{ return (FacilityState)status; }
		}


		public enum FacilityState
		{
			Default = 1,
			PrepareForBuilding = 8,
			Building = 2,
			Completion = 3,
			Upgrading = 4,
			UpgradeCompletion = 5,
			Moving = 7,
			PrepareForRestore = 10,
		}


		/// <summary>
		/// Returns null when no date string is stored.
		/// </summary>
		public DateTime? CompleteDate {
			get { 
				if (IsStop) {
					return Timer.NowDateTime().AddSeconds(10);
				} else if (!String.IsNullOrEmpty (complete_date)) {
					return DateTime.Parse (complete_date);
				} else {
					return null;
				}
			}

			// A null value stores an empty string, which the getter then reads back as null.
			set { complete_date = value.ToString (); }
		}

		public int Face {
			set{ direction = value; }
			get{ return direction; }
		}

		/// <summary>
		/// Client coordinates are zero-based: setting 4 with width 2 gives x_1 5 and x_2 6. The
		/// footprint uses the width at the moment of the call, so set Face before the position.
		/// </summary>
		public int ClientX {
			set {
				x_1 = value + 1;
				x_2 = x_1 + width - 1;
			}
			get { return x_1 - 1; }
		}

		/// <summary>
		/// Same conversion as ClientX, using height for the far edge.
		/// </summary>
		public int ClientZ {
			set {
				y_1 = value + 1;
				y_2 = y_1 + height - 1;
			}
			get { return y_1 - 1; }
		}

		/// <summary>
		/// Only three object IDs have names; any other obj_id throws.
		/// </summary>
		public string DomesticAnimalName {
			get {
				switch (obj_id) {
				case 3060001:
					return "羊";
				case 3060002:
					return "牛";
				case 3060003:
					return "鶏";
				default:
					throw new Exception ("家畜施設ではありません");
				}
			}
		}

		/// <summary>
		/// Checks run in the order level, coin, items, and the first failure is the reason
		/// returned. A ShortCoin reason therefore means the level check passed, but says nothing
		/// about items.
		/// </summary>
		public bool CanBuild (out Reason.CanNotBuildContent reason)
		{
			if (User.Instance.user_info.lv < Master.need_user_lv) {
				reason = Reason.CanNotBuildContent.ShortUserLv;
				return false;
			}
			if (!User.Instance.CanConsumeCoin (Master.need_coin)) {
				reason = Reason.CanNotBuildContent.ShortCoin;
				return false;
			}
			if (!GlobalObject.Instance.UserWarehouse.CanConsumeItem (Master.item_pairs)) {
				reason = Reason.CanNotBuildContent.ShortItem;
				return false;
			}

			reason = Reason.CanNotBuildContent.None;
			return true;
		}

		/// <summary>
		/// Adds up the diamonds needed to cover any coin shortfall and any item shortfall; the
		/// result is 0 when both can be paid directly.
		/// </summary>
		public int NeedDiamondToBuild ()
		{

			var sum = 0;

			if (!User.Instance.CanConsumeCoin (Master.need_coin)) {
				sum += User.Instance.NeedDiamondToConsumeCoin (Master.need_coin);
				Debug.Log (sum);
			}

			if (!GlobalObject.Instance.UserWarehouse.CanConsumeItem (Master.item_pairs)) {
				sum += GlobalObject.Instance.UserWarehouse.NeedDiamondToConsume (Master.item_pairs, 4);
			}

			return sum;

		}


		/// <summary>
		/// Same calculation as NeedDiamondToBuild, priced from the next level's row.
		/// </summary>
		public int NeedDiamondToUpgrade ()
		{

			var sum = 0;

			if (!User.Instance.CanConsumeCoin (Next.need_coin)) {
				sum += User.Instance.NeedDiamondToConsumeCoin (Next.need_coin);
				Debug.Log (sum);
			}

			if (!GlobalObject.Instance.UserWarehouse.CanConsumeItem (Next.item_pairs)) {
				sum += GlobalObject.Instance.UserWarehouse.NeedDiamondToConsume (Next.item_pairs, 4);
			}

			return sum;

		}


		/// <summary>
		/// Cost and placement-count limits apply only to objects not yet on the map, so checking an
		/// object that is already placed, such as one being moved, always passes.
		/// </summary>
		public bool CanAddTo (MapModel<Content> map, out Reason.CanNotAddContent reason)
		{
			if (!map.Contains (this)) {
				if (!map.IsEnoughCost (Master.cost)) {
					reason = Reason.CanNotAddContent.CostOver;
					return false;
				}

				if (!map.IsEnoughMaxPlacementCount (obj_id)) {
					reason = Reason.CanNotAddContent.MaxPlacementCountOver;
					return false;
				}
			}

			reason = Reason.CanNotAddContent.None;
			return true;
		}

		/// <summary>
		/// Checks run in order: a server id is required, then storable in master data, then an idle
		/// or moving state, then no running recipe.
		/// </summary>
		public bool CanStore (out Reason.CanNotStore reason)
		{
			if (id == 0) {
				reason = Reason.CanNotStore.IDZero;
				return false;
			}

			if (Master.storable != 1) {
				reason = Reason.CanNotStore.NotStorable;
				return false;
			}

			if (State != FacilityState.Default && State != FacilityState.Moving) {
				reason = Reason.CanNotStore.InvalidState;
				return false;
			}
		

			// Any recipe still tied to this object's id blocks storing.
			if (GlobalObject.Instance.UserRecipeModel.Where (r => r.user_obj_id == id).Count () != 0) {
				reason = Reason.CanNotStore.CombineRunning;
				return false;
			}

			reason = Reason.CanNotStore.None;
			return true;
		}

		public bool CanStore ()
		{
			var reason = Reason.CanNotStore.None;
			return CanStore (out reason);
		}

		/// <summary>
		/// The map cost check uses only the difference between levels: going from cost 3 to cost 5
		/// needs 2 free map cost.
		/// </summary>
		public bool CanUpgrade (out Reason.CanNotUpgrade reason)
		{
			if (Master.upgradable != 1) {
				reason = Reason.CanNotUpgrade.NotUpgradable;
				return false;
			}

			if (State != FacilityState.Default && State != FacilityState.Moving) {
				reason = Reason.CanNotUpgrade.InvalidState;
				return false;
			}

			if (User.Instance.user_info.lv < Next.need_user_lv) {
				reason = Reason.CanNotUpgrade.ShortUserLv;
				return false;
			}

			if (GlobalObject.Instance.UserRecipeModel.Where (r => r.user_obj_id == id).Count () != 0) {
				reason = Reason.CanNotUpgrade.CombineRunning;
				return false;
			}

			if (!GlobalObject.Instance.UserMapModel.IsEnoughCost (Next.cost - Master.cost)) {
				reason = Reason.CanNotUpgrade.CostOver;
				return false;
			}

			if (!User.Instance.CanConsumeCoin (Next.need_coin)) {
				reason = Reason.CanNotUpgrade.ShortCoin;
				return false;
			}

			if (!GlobalObject.Instance.UserWarehouse.CanConsumeItem (Next.item_pairs)) {
				reason = Reason.CanNotUpgrade.ShortItem;
				return false;
			}

			reason = Reason.CanNotUpgrade.None;
			return true;
		}

		/// <summary>
		/// Example: with combine_stock_max 2 and two running recipes for this id, 2 is not below 2,
		/// so the result is false.
		/// </summary>
		public bool CanStartCombine ()
		{
			var count = GlobalObject.Instance.UserRecipeModel.Where (r => r.user_obj_id == id).Count ();
			return count < combine_stock_max;
		}


		/// <summary>
		/// Only movable objects and the trash object can move. State changes to Moving only from
		/// Default, so an object under construction keeps its timer state while moved.
		/// </summary>
		public bool MoveStart ()
		{
			if (Master.movable == 1 || Master.obj_id == Constants.TrashObjId) {
				lastDirection = Face;
				if (State == FacilityState.Default) {
					State = FacilityState.Moving;
				}
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Sends the one-based corner and Face. The returned stream emits true once the server
		/// accepts; after a status-2 refusal it emits false only when the user confirms the reload
		/// popup.
		/// </summary>
		public IObservable<bool> MoveEnd ()
		{
			if (Master.movable == 1 || Master.obj_id == Constants.TrashObjId) {

				var result = new Subject<bool> ();
				var req = API.MoveObject (id, x_1, y_1, Face);
				// Catch replaces a refusal with an empty sequence, so the success handler below
				// runs only on acceptance.
				req.Catch ((RefusedException e) => {
					if (e.status == 2) {
						TextPopup.Create ()
							.SetTitle ("何かが置かれているみたい")
							.SetText ("この場所には何かが置かれてるみたい\n再読み込みします")
							.SetPositive ("再読込", () => {
							Debug.Log ("Do reload");
							result.OnNext (false);
							result.OnCompleted ();
							SceneManager.Instance.ChangeToBaseScene ();
						})
							.HideClose ()
							.PushTo ();
					}

	            return Observable.Empty<RequestObject> ();
	        })
				.Subscribe (r => {
					result.OnNext (true);
					result.OnCompleted ();
					if (State == FacilityState.Moving) {
						State = FacilityState.Default;
					}
				});
				// The request is subscribed above, so it is sent whether or not the caller
				// subscribes to this stream.
				return result.AsObservable ();
			} else {
				return Observable.Return (false);
			}
		}

		/// <summary>
		/// Undoes MoveStart locally; the position itself is not reset here.
		/// </summary>
		public void RevertMove ()
		{
			if (State == FacilityState.Moving) {
				State = FacilityState.Default;
			}
			Face = lastDirection;
		}

		/// <summary>
		/// Goes ahead if CanBuild passes, or fails only for coin or items, which are then bought
		/// with diamonds. The &amp;&amp; chain short-circuits, so items are consumed only if the
		/// diamond total is affordable, and coin only after items succeed.
		/// </summary>
		public bool BuildStart (MapModel<Content> mapModel)
		{
			var reason = Reason.CanNotBuildContent.None;
			if (CanBuild (out reason) || 
				reason == Reason.CanNotBuildContent.ShortItem || 
				reason == Reason.CanNotBuildContent.ShortCoin) {
				
				if (User.Instance.CanConsumeDiamond (NeedDiamondToBuild ())
					&& GlobalObject.Instance.UserWarehouse.ConsumeItemWithDiamond (Master.item_pairs, 4) 
					&& User.Instance.ConsumeCoinWithDiamond (Master.need_coin)) {
					
					IsWaiting.Value = true;
					var req = API.BuildStart (obj_id, x_1, y_1);
					req.Catch ((RefusedException e) => {
						if (e.status == 2) {
							
							TextPopup.Create ()
								.SetTitle ("何かが置かれているみたい")
								.SetText ("この場所には何かが置かれてるみたい\n再読み込みします")
								.SetPositive ("再読込", () => {
								mapModel.Remove (this);
								SceneManager.Instance.ChangeToBaseScene ();
							})
								.HideClose ()
								.PushTo ();
						}
	                return Observable.Empty<RequestObject> ();
					})
						.Subscribe (r => {
						// The server assigns user_obj_id here, so id stays 0, and BuildCompleteion
						// refuses, until the response arrives.
						var json = r.GetJson ();
						id = (int)json ["user_obj_id"];
						complete_date = (string)json ["complete_date"];

						IsWaiting.Value = false;
					});

					// Sets a local end time so the timer can run before the response, which later
					// overwrites it with the server's date. Example: UnixTime 1000 and need_time
					// 60 give the time for 1060.
					complete_date = Timer.UnixTimeToDateTime (req.UnixTime + Master.need_time).ToString ();
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}

		public void BuildResume ()
		{
			State = FacilityState.Building;
		}

		public void BuildEnd ()
		{
			State = FacilityState.Completion;
		}

		/// <summary>
		/// Succeeds only once per completed build: State returns to Default before the request, so
		/// a second call fails the state check.
		/// </summary>
		public bool BuildCompleteion ()
		{
			if (id != 0 && State == FacilityState.Completion && ! IsWaiting.Value) {
				State = FacilityState.Default;
				API.BuildComplete (id);
		
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Same diamond fallback as BuildStart. obj_lv is raised immediately, so afterwards Master
		/// reads the new level and Next the level after it.
		/// </summary>
		public bool UpgradeStart ()
		{
			var reason = Reason.CanNotUpgrade.None;
			if (CanUpgrade (out reason) || 
				reason == Reason.CanNotUpgrade.ShortItem || 
				reason == Reason.CanNotUpgrade.ShortCoin) {
				
				if ((User.Instance.CanConsumeDiamond (NeedDiamondToUpgrade ())
					&& GlobalObject.Instance.UserWarehouse.ConsumeItemWithDiamond (Next.item_pairs, 4) 
					&& User.Instance.ConsumeCoinWithDiamond (Next.need_coin))) {
					IsWaiting.Value = true;
					var req = API.UpgradeStart (id);
					req.Subscribe (r => {
						var json = r.GetJson ();
						complete_date = (string)json ["complete_date"];
						IsWaiting.Value = false;
					});

					// Next is read before obj_lv++, so need_time is the new level's time.
					complete_date = Timer.UnixTimeToDateTime (req.UnixTime + Next.need_time).ToString ();
					obj_lv++;
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}

		public void UpgradeResume ()
		{
			State = FacilityState.Upgrading;
		}

		public void UpgradeEnd ()
		{
			State = FacilityState.UpgradeCompletion;
		}

		/// <summary>
		/// Same guard as BuildCompleteion, for the UpgradeCompletion state.
		/// </summary>
		public bool UpgradeCompletion ()
		{
			if (id != 0 && State == FacilityState.UpgradeCompletion && !IsWaiting.Value) {
				State = FacilityState.Default;
				API.UpgradeComplete (id);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Cycles Face 0, 1, 2, 3, then back to 0.
		/// </summary>
		public void Rotate ()
		{
			if (Face == 3) {
				Face = 0;
			} else {
				Face++;
			}
		}


		/// <summary>
		/// The object joins the store map only when the response brings its store_obj_id, and
		/// manure is cleared at the same time.
		/// </summary>
		public bool Store ()
		{
			if (CanStore ()) {
				API.Store (id).Subscribe (r => {
					store_obj_id = (int)r.GetJson () ["store_obj_id"];
					manured_value = 0;
					GlobalObject.Instance.UserStoreMapModel.Add (this);
				});
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Needs a store_obj_id from an earlier Store. Local state is reset and the object leaves
		/// the store map at once; the new map id arrives with the response.
		/// </summary>
		public bool Restore ()
		{
			if (store_obj_id == 0) {
				return false;
			} else {
				API.Restore (store_obj_id, x_1, y_1).Subscribe (r => {
					id = (int)r.GetJson () ["user_obj_id"];
				});
				State = FacilityState.Default;
				store_obj_id = 0;
				GlobalObject.Instance.UserStoreMapModel.Remove (this);
				return true;
			}
		}

		/// <summary>
		/// Only obstacles that already have a server id can be removed. The request is sent only if
		/// the first entry of del_item_pairs can be consumed from the warehouse.
		/// </summary>
		public bool Remove ()
		{
			if (id == 0 || Type != FacilityType.Obstacle) {
				return false;
			}

			List<ItemPair> item_pairs = Master.del_item_pairs;

			switch (obj_id) {
			case 4010001:
			case 4010002:
			case 4010003:
				//木
				SoundManager.Instance.PlaySE ("Sounds/Base/SE/20");
				break;

			case 4010005:
			case 4010006:
			case 4010007:
			case 4010008:
			case 4010009:
				//石
				SoundManager.Instance.PlaySE ("Sounds/Base/SE/21");
				break;
			}

			// Diamonds are deducted from the server's response, not locally.
			if (GlobalObject.Instance.UserWarehouse.ConsumeItem(item_pairs[0])) {
				var req = API.Remove (id);
				req.Subscribe (r => {
					User.Instance.ConsumeDiamond(new DiamondSub(r.GetJson()));
				});
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Refuses once the master maximum is reached. The price is read at index combine_stock_max
		/// + 1, so raising from 2 costs entry 3.
		/// </summary>
		public bool CanExtendCombineStockMax (out Reason.CanNotExtendCombineStockMax reason)
		{
			if (combine_stock_max == Master.combine_stock_cnt_max) {
				reason = Reason.CanNotExtendCombineStockMax.AlreadyExtendedMax;
				return false;
			}

			if (!User.Instance.CanConsumeDiamond (Constants.CombineLineExtendNeedDiamond [combine_stock_max + 1])) {
				reason = Reason.CanNotExtendCombineStockMax.ShortDiamond;
				return false;
			}

			reason = Reason.CanNotExtendCombineStockMax.None;
			return true;
		}

		/// <summary>
		/// combine_stock_max rises locally at once; diamonds are deducted when the response
		/// arrives.
		/// </summary>
		public bool ExtendCombineStockMax (out Reason.CanNotExtendCombineStockMax reason)
		{
			if (CanExtendCombineStockMax (out reason)) {
				var req = API.CombineStockCntUp (id);
				req.Subscribe (r => {
					User.Instance.ConsumeDiamond(new DiamondSub(r.GetJson()));
				});
				combine_stock_max++;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Clearing manured_value lets Manure be used again for the new combine.
		/// </summary>
		public void StartCombine (Recipe recipe)
		{
			manured_value = 0;
		}

		/// <summary>
		/// Refused while manured_value is nonzero, so it applies once per combine; the stored value
		/// is the item's rarity.
		/// </summary>
		public bool Manure (int item_id)
		{
			if (id == 0 || manured_value != 0) {
				return false;
			}
			API.UseManure (id, item_id);
			manured_value = Island.Master.Item.Get (item_id).rarity;
			return true;
		}

		/// <summary>
		/// Dumps into the friend base given by UserIdForFriendBase at this object's corner; the
		/// item leaves the warehouse only when the request succeeds.
		/// </summary>
		public IObservable<RequestObject> DumpTrash (ItemPair trashItem)
		{
			var b = API.DumpTrash (GlobalObject.Instance.UserIdForFriendBase, trashItem.item_id, x_1, y_1)
		    .Catch ((RefusedException e) => {
				if (e.status == 2) {
					TextPopup.Create ()
						.SetTitle ("何かが置かれているみたい")
						.SetText ("この場所には何かが置かれてるみたい\n再読み込みします")
						.SetPositive ("再読込", () => {
						SceneManager.Instance.ChangeToFriendBaseScene ();
					})
						.HideClose ()
						.PushTo ();
				}
				return Observable.Empty<RequestObject> ();
			});
			b.Subscribe (_ => {
				GlobalObject.Instance.UserWarehouse.ConsumeItem (trashItem);
			});
			return b;
		}

		/// <summary>
		/// Refused for objects without a server id or whose master allows no animals; the local
		/// count changes before the request is sent.
		/// </summary>
		public bool AddAnimal (int count)
		{

			if (id == 0 || Master.animal_cnt_max == 0) {
				return false;
			}

			animal_cnt += count; 

			var req = API.MakeAnimal (id);
			req.Subscribe (r => {
			});

			return true;
		}

	}

}
