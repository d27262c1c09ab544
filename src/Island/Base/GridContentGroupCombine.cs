/*
 * Runs a jointly performed combine facility on the island grid. It tracks this facility's own
 * combine recipes, spawns a completion effect when each one finishes, and hands the outputs to the
 * warehouse on the next select. It also drives the shared popups for browsing, joining, feeding,
 * cancelling and collecting group combines. Server calls go through API observables, and each
 * reply handler updates the cached group list, the warehouse and the back stack. The list popup is
 * refreshed by polling once a minute while it is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Island.Model;
using Island.UI;
using Island.UI.Base;
using LitJson;

using UniRx;

namespace Island.Base
{
	public class GridContentGroupCombine : GridContent
	{
		/// <summary>
		/// Seconds between successive pick-ups in PickUpCoroutine, plus one trailing wait before
		/// Select is unlocked again.
		/// </summary>
		protected const float PickUpDuration = 0.5f;

		/// <summary>
		/// Group combines keyed by int, copied from GroupCombine.cache each time a list or unit
		/// reply arrives.
		/// </summary>
		protected Dictionary<int, Island.Model.GroupCombine> lists;
		/// <summary>
		/// The group combine that the open panels and the input, cancel, kick, help and collect
		/// requests act on.
		/// </summary>
		protected Island.Model.GroupCombine list;
		protected List<Recipe>        recipes;
		/// <summary>
		/// Completion effect per finished recipe; a key here also marks that CombineFinish has
		/// already been called for that recipe.
		/// </summary>
		protected Dictionary<Recipe, GameObject> outputs;

		public  List<Island.Model.Recipe> userecipe{ get { return recipes; } }

		/// <summary>
		/// The popups are static, so every instance shares them; the first instance's Awake looks
		/// them up.
		/// </summary>
		protected static Island.UI.Base.Popup_g_combine popup;
		protected static Island.UI.Base.Popup_g_combine_irai popupIrai;
		protected static Island.UI.Base.Popup_g_combine_confirm1 popupConfirm1;
		protected static Island.UI.Base.Popup_g_combine_confirm2 popupConfirm2;
		protected static Island.UI.Base.Popup_g_combine_lists popupList;
		protected static Island.UI.Base.Popup_g_combine_members popupMember;
		protected static Island.UI.Base.CombineInputPopup popupItemPut;
		protected static Island.UI.Base.Popup_g_combine_itemget popupItemGet;

		protected static Island.UI.InventoryNotification inventoryNotification;

		/// <summary>
		/// Set while PickUpCoroutine runs so that Select ignores taps until the pick-ups end.
		/// </summary>
		protected bool semaphore;
		protected List<ItemPair> lastGetItems;

		protected List<ItemPair> return_list;

		protected ItemPair lastPutItem;

		protected int kick_id;

		public bool Running { 
			get { 
				// A recipe with status 1 counts as running; status 2 means it is finished and
				// waiting to be picked up.
				return 0 < recipes.Where(r => r.status == 1).Count();
			}
		}

		/// <summary>
		/// cancelIndex and kick_id are kept by PutYesNoPanel so the later yes callbacks can send
		/// them.
		/// </summary>
		protected int cancelIndex;

		protected DateTime lastUpdateWaitTime;

		protected override void Awake()
		{
			base.Awake();

			recipes = new List<Recipe>();
			outputs = new Dictionary<Recipe, GameObject>();

			// All popups are children of "UI Root/Camera", and only popup is tested, so all eight
			// are resolved together in one pass.
			if (popup == null) {

				GameObject holder = GameObject.Find("UI Root/Camera");

				GameObject popupObj		 = (GameObject)holder.transform.FindChild("Popup_g_combine").gameObject;
				GameObject popupIraiObj		 = (GameObject)holder.transform.FindChild("Popup_g_combine_irai").gameObject;
				GameObject popupConfirm1Obj		 = (GameObject)holder.transform.FindChild("Popup_g_combine_confirm1").gameObject;
				GameObject popupConfirm2Obj	 = (GameObject)holder.transform.FindChild("Popup_g_combine_confirm2").gameObject;
				GameObject popupListObj	 = (GameObject)holder.transform.FindChild("Popup_g_combine_lists").gameObject;
				GameObject popupMemberObj	 = (GameObject)holder.transform.FindChild("Popup_g_combine_members").gameObject;
				GameObject popupItemPutObj = (GameObject)holder.transform.FindChild("CombineInputPopup").gameObject;
				GameObject popupItemGetObj = (GameObject)holder.transform.FindChild("Popup_g_combine_itemget").gameObject;

				popup = popupObj.GetComponent<Popup_g_combine>();
				popupIrai = popupIraiObj.GetComponent<Popup_g_combine_irai>();
				popupConfirm1 = popupConfirm1Obj.GetComponent<Popup_g_combine_confirm1>();
				popupConfirm2 = popupConfirm2Obj.GetComponent<Popup_g_combine_confirm2>();
				popupList = popupListObj.GetComponent<Popup_g_combine_lists>();
				popupMember = popupMemberObj.GetComponent<Popup_g_combine_members>();
				popupItemPut = popupItemPutObj.GetComponent<CombineInputPopup>();
				popupItemGet = popupItemGetObj.GetComponent<Popup_g_combine_itemget>();
			}
			if (inventoryNotification == null) {
				inventoryNotification = GameObject.FindObjectOfType<InventoryNotification> ();
			}

			// Starts the one-minute polling clock in UpdateWaitList from creation time.
			lastUpdateWaitTime = Timer.NowDateTime();
		} 

		public event OnGroupCombineTotalEndHandler OnGroupCombineTotalEnd;
		public delegate void OnGroupCombineTotalEndHandler(GridContentGroupCombine content);

		/// <summary>
		/// On the player's own base, finished recipes are collected first and the list is not
		/// opened on that tap. Otherwise the group list is loaded and shown through showPopupList.
		/// Taps are ignored while a pick-up is running or the facility is in any state other than
		/// Default, Completion or UpgradeCompletion.
		/// </summary>
		public override void Select()
		{
			if (semaphore) { return; }

			if (Model.State != Content.FacilityState.Default
				&& Model.State != Content.FacilityState.Completion
				&& Model.State != Content.FacilityState.UpgradeCompletion) {
				return; 
			}

			list = new Island.Model.GroupCombine();

			if (GlobalObject.Instance.UserIdForFriendBase == 0) {
				Recipe[] selectComplete = recipes.Where(r => r.status == 2).ToArray();
				// Pick-up takes the whole tap and returns before base.Select; the list request
				// only feeds returned items into the warehouse.
				if (0 < selectComplete.Count()) {
					//all pickup
					StartCoroutine(PickUpCoroutine(selectComplete));
					API.GetGroupCombineList().Subscribe(OnGetGroupCombineListReturn);
					return;
				} else {
					// With no finished recipes, the list opens only in Default state; the
					// completion states fall through to base.Select alone.
					if (Model.State == Content.FacilityState.Default) {
						Island.UI.Loading.Instance.Show();
						list.OnFinishReceiveGCList += showPopupList;
						list.GetGroupCombineList ();
					}
				}
			} else {
				Island.UI.Loading.Instance.Show();
				list.OnFinishReceiveGCList += showPopupList;
				list.GetGroupCombineList ();
			}
			base.Select();
		}

		private void OnGetGroupCombineListReturn(RequestObject request)
		{
			var json = request.GetJson();
			return_list = new List<ItemPair> ();
			// Only the first join entry's ret_item_list is read, and it goes into the warehouse at
			// the facility's position.
			return_list = JsonMapper.ToObject<List<ItemPair>>(json ["join_list"][0]["ret_item_list"].ToJson());
			if (return_list.Count () == 0) {
				return;
			}
			Debug.Log ("getCoCombineUnitInfo:" + return_list.Count());
			if (return_list.Count () > 0) {
				GlobalObject.Instance.UserWarehouse.Add (return_list, this.myTransform.position);
				return_list = new List<ItemPair> ();
			}

		}

		/// <summary>
		/// Reply handler for the list request. On the own base it always opens the list popup. On a
		/// friend's base the player must own a facility of the same obj_type, and the friend must
		/// have a group combine, before the unit popup opens; otherwise a notice is shown.
		/// </summary>
		protected void showPopupList(Island.Model.GroupCombine model)
		{
			Island.UI.Loading.Instance.Hide();

			lists = Island.Model.GroupCombine.cache;

			if (GlobalObject.Instance.UserIdForFriendBase == 0) {
				popupList.Init (this);
				BackStack.Push(popupList);
			} else {
				int i = GlobalObject.Instance.UserMapModel.Where(m => m.Master.obj_type == this.Model.Master.obj_type).Count();
				Debug.Log(i);
				if (i == 0) {
					PutYesNoPanel (YesNoType.noFacility, 0, 0);
					return;
				}
				if (lists.Where(r => r.Value.user_id == GlobalObject.Instance.UserIdForFriendBase).Count() >= 1	&& lists [0].status != 0) {
					popup.Init (this, lists [0]);
					BackStack.Push (popup);
				} else {
					PutYesNoPanel (YesNoType.noCoCombine, 0, 0);
				}
			}
		}

		/// <summary>
		/// Unit-refresh handler: redraws the list, and if the unit popup is open, reopens it with
		/// the fresh entry whose co_combine_id matches the one shown.
		/// </summary>
		protected void showPopupUnit(Island.Model.GroupCombine model)
		{
			// init gc list
			lists = Island.Model.GroupCombine.cache;

			popupList.Init(this);
			popupList.Redraw ();

			// popup open(check)
			if (popup.IsShow) {
				int lastCoCombineId = list.co_combine_id;
				BackStack.Pop(1);
				// The combine ID is saved before the pop because list is replaced by the refreshed
				// cache entry.
				list = lists.Where (r => r.Value.co_combine_id == lastCoCombineId).SingleOrDefault().Value;
				popup.Init (this, list);
				BackStack.Push (popup);
			}
		}

		public override void ManagedUpdate()
		{
			base.ManagedUpdate();
			// Polling runs only while the list popup is visible and a list has been loaded.
			if (popupList.IsShow && lists != null && list != null) {
				UpdateWaitList();
			}
			// The completion check is skipped when no recipe has status 1.
			if (0 == recipes.Count() || recipes.Where (r => r.status == 1).Count() == 0) { return; }

			UpdateGroupCombine();
		}

		/// <summary>
		/// Refreshes waiting combines at most once a minute. More than one waiting entry reloads
		/// the whole list; exactly one reloads just that unit; none does nothing.
		/// </summary>
		protected void UpdateWaitList()
		{
			DateTime now = Timer.NowDateTime();
			var diff = now - lastUpdateWaitTime;
			if (diff.TotalMinutes < 1) { return; }

			lastUpdateWaitTime = now;

			int iCount = lists.Where (r => r.Value.flgWait == true).Count ();
			if (iCount > 1) {
				Debug.Log (" Auto Update - List");
				// The handler is removed before it is added, so repeated refreshes attach it once.
				list.OnFinishReceiveGCList -= showPopupList;
				list.OnFinishReceiveGCList += showPopupList;
				list.GetGroupCombineList ();
				return;
			}
			if (iCount == 1) {
				Debug.Log (" Auto Update - Unit");
				// Same remove-then-add pattern as the list handler, so showPopupUnit is attached
				// once.
				list.OnFinishReceiveGCUnit -= showPopupUnit;
				list.OnFinishReceiveGCUnit += showPopupUnit;
				Island.Model.GroupCombine model = lists.Where (r => r.Value.flgWait == true).SingleOrDefault ().Value;
				list.GetGroupCombineUnit(model.user_id , model.co_combine_id);

			}
		}

		/// <summary>
		/// Recipes past CompleteDate, or already off status 1, each get one completion effect and
		/// one CombineFinish call. If some recipe was running at the start of the pass and none is
		/// afterwards, OnGroupCombineTotalEnd fires.
		/// </summary>
		protected void UpdateGroupCombine()
		{
			DateTime now = Timer.NowDateTime();

			int iRunningCount = recipes.Where (r => r.status == 1).Count();

			foreach (Recipe recipe in recipes) {
				// A running recipe is skipped until its CompleteDate passes; for example, one
				// ending at 12:05 is skipped on every pass before 12:05.
				if (recipe.status == 1 && now < recipe.CompleteDate) {
					continue;
				}
				if (outputs.ContainsKey(recipe) == false) {
					GameObject eff = Util.Instantiate("Prefabs/Effects/CompleteCombineItem");
					eff.transform.position = myTransform.position;
					eff.transform.localScale = Vector3.one;
					outputs.Add(recipe, eff);
					recipe.CombineFinish();
				}

			}

			if (0 < iRunningCount) {
				//existe running combine
				if ((recipes.Where (r => r.status == 1).Count () == 0)
					&& (OnGroupCombineTotalEnd != null)) {
					OnGroupCombineTotalEnd (this);
				}

			}
		}

		/// <summary>
		/// Runs an update pass right away, so a recipe whose CompleteDate has already passed is
		/// finished at once.
		/// </summary>
		public void ResumeCombine(Recipe recipe)
		{
			recipes.Add(recipe);
			UpdateGroupCombine();
		}

		/// <summary>
		/// Picks up one finished recipe. Only if the warehouse accepts the items is the recipe
		/// completed, experience added, the recipe removed from the global model and this facility,
		/// and its effect destroyed. If the warehouse refuses, the recipe stays at status 2 for a
		/// later Select.
		/// </summary>
		private void PickUp(Recipe recipe)
		{
			if (recipe == null) { return; }
			if (!recipes.Contains(recipe)) { return; }
			if (recipe.status != 2) { return;}
			// busy
			if (recipe.IsWaiting.Value) { return; }

			if (GlobalObject.Instance.UserWarehouse.Add(recipe.item_list, this.myTransform.position))
			{
				recipe.CombineComplete();
				/* Add Exp */
				Singleton<Island.Model.User>.Instance.AddExp(
					recipe.Master.exp, 
					this.myTransform.position
				);
				GlobalObject.Instance.UserRecipeModel.Remove(recipe);
				if (outputs.ContainsKey(recipe)) {
					UnityEngine.Object.Destroy(outputs[recipe]);
				}
				recipes.Remove(recipe);
			}
		}

		/// <summary>
		/// The parameter hides the recipes field, so the loop walks the snapshot while PickUp
		/// removes entries from the field. For example, three recipes give three pick-ups 0.5 s
		/// apart plus a final 0.5 s, so Select stays locked for about 2 seconds.
		/// </summary>
		private IEnumerator PickUpCoroutine(Recipe[] recipes)
		{
			/**
			 * 回収中に Semaphore を立て、回収処理が終わるまで Select をロック
			 */
			semaphore = true;

			for (int i = 0; i < recipes.Length; ++i) {
				PickUp(recipes[i]);
				yield return new WaitForSeconds(PickUpDuration);
			}
			yield return new WaitForSeconds(PickUpDuration);

			semaphore = false;
		}

		public void StartGroupCombine(Island.Model.GroupCombine _list){
			API.startCoCombine (this.Model.id, _list.co_combine_id).Subscribe (receiveStartCoCombine);
		}

		/// <summary>
		/// Builds a running recipe from the start reply, registers it globally and on this
		/// facility, then pops two back-stack entries.
		/// </summary>
		public void receiveStartCoCombine(RequestObject request)
		{
			var json = request.GetJson();
			List<ItemPair> item_lists = JsonMapper.ToObject<List<ItemPair>>(json ["out_item_pairs"].ToJson());
			Recipe recipe = new Recipe();
			recipe.id = (int)json ["user_combine_id"];
			recipe.combine_id = (int)json ["combine_id"];
			recipe.user_obj_id = this.Model.id;
			recipe.complete_date = (string)json ["complete_date"];
			recipe.item_list  = item_lists;
			recipe.status  = 1;
			GlobalObject.Instance.UserRecipeModel.Add(recipe);
			this.ResumeCombine (recipe);
			BackStack.Pop (1);
			BackStack.Pop (1);
		}

		/// <summary>
		/// lastPutItem is stored before the request because OnReceiveInput takes it out of the
		/// warehouse only after the server replies.
		/// </summary>
		public void InputItem(ItemPair pair){
			lastPutItem = pair;
			API.InputGroupCombineItem(list.user_id, list.co_combine_id , pair).Subscribe (OnReceiveInput);
		}

		protected void OnInputItems(Island.UI.Base.CombineInputPopup combineInputPopup)
		{
			lastPutItem = new ItemPair(combineInputPopup.Item.item_id, combineInputPopup.Value);
			API.InputGroupCombineItem(list.user_id, list.co_combine_id, lastPutItem).Subscribe (OnReceiveInput);
		}

		/// <summary>
		/// Removes the put item from the warehouse, adds this player's entry to the matching cached
		/// combine, and copies the new co_combine ID, input end date and status from the reply. It
		/// then pops one panel, pushes the list, and pushes the unit panel on top.
		/// </summary>
		private void OnReceiveInput(RequestObject request)
		{
			ItemPair pair = new ItemPair();
			var json = request.GetJson();
			GlobalObject.Instance.UserWarehouse.ConsumeItem (lastPutItem);

			GroupCombineItemList myitem = JsonMapper.ToObject<GroupCombineItemList> (json ["item"].ToJson());
			myitem.user_avatar = Singleton<Island.Model.User>.Instance.user_info.avatar;
			myitem.user_looks = Singleton<Island.Model.User>.Instance.user_info.looks;

			for (int i = 0; i < lists.Count; i++) {
				if (lists [i].co_combine_id == list.co_combine_id) {
					lists [i].item_list.Add (myitem);
					lists [i].co_combine_id = (int)json ["co_combine"] ["co_combine_id"];
					lists [i].input_end_date = (string)json ["co_combine"] ["input_end_date"];
					lists [i].status = (int)json ["co_combine"] ["status"];
					lists [i].tabType = 0;
					// list is pointed at the updated cache entry so that PutCombinePanel shows the
					// new state.
					list = lists [i];
					break;
				}
			}

			BackStack.Pop(1);
			showPopupList ();

			PutCombinePanel ();
		}

		public void showPopupList()
		{
			popupList.Init(this);
			BackStack.Push(popupList);
		}

		public void PutCombinePanel(Island.Model.GroupCombine _list)
		{
			list = _list;
			popup.Init(this, list);
			BackStack.Push(popup);
		}

		public void PutCombinePanel()
		{
			popup.Init(this, list);
			BackStack.Push(popup);
		}

		/// <summary>
		/// OnInputItems is attached for one use and removed when the input popup hides, because the
		/// popup is shared by every facility instance.
		/// </summary>
		public void PutItemDropPanel(ItemPair pair){
			popupItemPut.OnInput += OnInputItems;
			popupItemPut.OnHide  += delegate {
				popupItemPut.OnInput -= OnInputItems;
			};
			popupItemPut.Init( pair );
			BackStack.Push(popupItemPut);
		}

		/// <summary>
		/// Picks the cached combine matching glist; if several match, the last one is used.
		/// Cancelled combines return this player's own materials. A running one offers the first
		/// combine output. A ready one returns own materials only when rejected or glist.status is
		/// 3.
		/// </summary>
		public void GetItemPanel( Island.UI.Base.GroupCombineList glist ){
			for (int i = 0; i < lists.Count; i++) {
				if (lists [i].co_combine_id == glist.co_combine_id) {
					list = lists [i];
				}
			}
			Debug.Log ("status:" + list.Status);
			Debug.Log (glist.flgComplete);
			if (list.Status == Island.Model.GroupCombine.ListState.cancel) {
				List<GroupCombineItemList> modelMem = list.item_list.Where(r => r.user_id == Singleton<Island.Model.User>.Instance.user_info.user_id).ToList();
				List<ItemPair> return_list = new List<ItemPair>();
				for (int i = 0; i < modelMem.Count; i++) {
					ItemPair pair = new ItemPair ();
					pair.item_id = modelMem [i].item_id;
					pair.amount = modelMem [i].amount;
					return_list.Add (pair);
				}
				popupItemGet.InitReturnItems (this, return_list);
				BackStack.Push (popupItemGet);
			} else if (list.Status == Island.Model.GroupCombine.ListState.running) {
				ItemPair pair = new ItemPair ();
				pair = list.combine_item_list [0];
				popupItemGet.InitCompleteItem (this, pair);
				BackStack.Push (popupItemGet);
			} else if (list.Status == Island.Model.GroupCombine.ListState.ready) {
				if (list.rejected_flag == 1 || glist.status == 3) {
					List<GroupCombineItemList> modelMem = list.item_list.Where (r => r.user_id == Singleton<Island.Model.User>.Instance.user_info.user_id).ToList ();
					List<ItemPair> return_list = new List<ItemPair> ();
					for (int i = 0; i < modelMem.Count; i++) {
						ItemPair pair = new ItemPair ();
						pair.item_id = modelMem [i].item_id;
						pair.amount = modelMem [i].amount;
						return_list.Add (pair);
					}
					popupItemGet.InitReturnItems (this, return_list);
					BackStack.Push (popupItemGet);
				}
			}

		}
		public void PutSupportPanel()
		{
			popupIrai.Init(this);
			BackStack.Push(popupIrai);
		}

		public void PutConfirmPanelFriend()
		{
			popupConfirm1.Init(this);
			BackStack.Push(popupConfirm1);
		}

		public void PutConfirmPanelGeneral()
		{
			popupConfirm2.Init(this);
			BackStack.Push(popupConfirm2);
		}
		
		public enum YesNoType { 
			noCoCombine,
			cancel,
			eachCancel,
			kick,
			noFacility,
		}

		/// <summary>
		/// Each type opens a yes/no popup. cancel and eachCancel both confirm through yesCancel
		/// using cancelIndex; kick confirms through yesKick using kick_id. The no and close
		/// callbacks are closePopup, which has an empty body.
		/// </summary>
		public void PutYesNoPanel(YesNoType type,int _index = 0, int _kick = 0)
		{
			cancelIndex = _index;
			kick_id = _kick;
			switch(type){
			case YesNoType.noCoCombine:
				YesNoPopup.Instance.Init("現在実行している\n共同合成はありません", "はい", "はい",
				                         closePopup, closePopup, closePopup);
				BackStack.Push(YesNoPopup.Instance);
				break;
			case YesNoType.noFacility:
				YesNoPopup.Instance.Init("共同合成施設が自分の\n拠点に無いため見れません", "はい", "はい",
				                         closePopup,closePopup, closePopup);
				BackStack.Push(YesNoPopup.Instance);
				break;
			case YesNoType.cancel:
				YesNoPopup.Instance.Init(string.Format("ダイヤを{0}個消費して\n合成をキャンセルしますか？", "1"), "はい", "いいえ",
				                         yesCancel, closePopup, closePopup);
				BackStack.Push(YesNoPopup.Instance);
				break;
			case YesNoType.eachCancel:
				YesNoPopup.Instance.Init(string.Format("ダイヤを{0}個消費して\nこの素材をキャンセルしますか？", "1"), "はい", "いいえ",
				                         yesCancel, closePopup, closePopup);
				BackStack.Push(YesNoPopup.Instance);
				break;
			case YesNoType.kick:
				YesNoPopup.Instance.Init(string.Format("ダイヤを{0}個消費して\nこの人の素材を取り除きますか？", "1"), "はい", "いいえ",
				                         yesKick, closePopup, closePopup);
				BackStack.Push(YesNoPopup.Instance);
				break;
			}
		}

		/// <summary>
		/// Two subscribers share the request: one handles the cancel UI, and the other deducts
		/// diamonds from the reply and plays a sound only when ConsumeDiamond succeeds.
		/// </summary>
		protected void yesCancel()
		{
			var request = API.cancelGroupCombine(list.user_id,list.co_combine_id, cancelIndex);
			request.Subscribe(OnReceiveCancel);
			request.Subscribe(r=>{if(Singleton<Island.Model.User>.Instance.ConsumeDiamond(new DiamondSub(r.GetJson()))){SoundManager.Instance.PlaySE("Sounds/Common/SE/25");}});
		}


		protected void yesKick()
		{
			var request = API.kickGroupCombine(kick_id,list.co_combine_id, cancelIndex);
			request.Subscribe(OnReceiveKick);
			request.Subscribe(r=>{if(Singleton<Island.Model.User>.Instance.ConsumeDiamond(new DiamondSub(r.GetJson()))){SoundManager.Instance.PlaySE("Sounds/Common/SE/25");}});
		}
		protected void closePopup()
		{
			
		}
		/// <summary>
		/// After the own materials return, two panels are popped and Select reloads the list from
		/// the server.
		/// </summary>
		private void OnReceiveCancel(RequestObject request){
			// Returns to the warehouse only the cancelled material, which this player put in.
			List<GroupCombineItemList> modelMem = list.item_list.Where(r => r.user_id == Singleton<Island.Model.User>.Instance.user_info.user_id && r.index == cancelIndex).ToList();
			for (int i = 0; i < modelMem.Count; i++) {
				ItemPair pair = new ItemPair ();
				pair.item_id = modelMem [i].item_id;
				pair.amount = modelMem [i].amount;
				GlobalObject.Instance.UserWarehouse.Add (pair, this.myTransform.position);
			}

			BackStack.Pop(1);
			BackStack.Pop(1);
			Select ();
		}
		/// <summary>
		/// Kick has no warehouse step; it closes two panels and reloads through Select.
		/// </summary>
		private void OnReceiveKick(RequestObject request){
			BackStack.Pop(1);
			BackStack.Pop(1);
			Select ();
		}

		/// <summary>
		/// sendHelpMember and sendHelpOther differ only in the second argument, 1 or 2; the reply
		/// closes a panel and hides the help button.
		/// </summary>
		public void sendHelpMember()
		{
			API.sendHelpCoCombine( list.co_combine_id, 1 ).Subscribe(OnReceiveHelpRequest);
		}

		public void sendHelpOther()
		{
			API.sendHelpCoCombine( list.co_combine_id, 2 ).Subscribe(OnReceiveHelpRequest);
		}

		public void OnReceiveHelpRequest(RequestObject request){
			BackStack.Pop(1);
			popup.setHelpButtonView (false);
		}

		/// <summary>
		/// For a combine owned by another user, the server is asked first and the items are added
		/// in OnReceiveCompleteRequest. For the player's own combine, three panels close and Select
		/// picks up the finished recipes.
		/// </summary>
		public void getItemComplete(List<ItemPair> getItems)
		{
			lastGetItems = getItems;
			Debug.Log ("--:" + list.user_id + "/" +  Singleton<Island.Model.User>.Instance.user_info.user_id);
			if (list.user_id != Singleton<Island.Model.User>.Instance.user_info.user_id) {
				API.getItemCoCombine (list.user_id, list.co_combine_id).Subscribe (OnReceiveCompleteRequest);
			} else {
				hideAllPopup ();
				Select ();
			}
		}

		/// <summary>
		/// Adds the collected items and any returned items from the current combine to the
		/// warehouse, clears lastGetItems, and closes two panels.
		/// </summary>
		public void OnReceiveCompleteRequest(RequestObject request)
		{
			foreach (ItemPair addItem in lastGetItems) {
				GlobalObject.Instance.UserWarehouse.Add (addItem, this.myTransform.position);
			}
			// return
			Debug.Log ("ret_item_list.Count:" + list.ret_item_list.Count() );
			if (list.ret_item_list.Count() > 0) {
				foreach (ItemPair return_item in list.ret_item_list) {
					GlobalObject.Instance.UserWarehouse.Add (return_item, this.myTransform.position);
				}
			}
			lastGetItems = new List<ItemPair>();
			BackStack.Pop(1);
			BackStack.Pop(1);

		}

		public void hideAllPopup()
		{
			BackStack.Pop(1);
			BackStack.Pop(1);
			BackStack.Pop(1);
		}

		public void RecipesClear()
		{
			recipes.Clear ();

		}

		/// <summary>
		/// Detaches from the shared input popup so it does not call back into a destroyed instance.
		/// </summary>
		protected  void OnDestroy()
		{
			popupItemPut.OnInput -= OnInputItems;
		}

	}
}
