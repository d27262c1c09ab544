/*
 * Drives the group-combine pot popup, where the player drags warehouse items into a shared pot.
 * Init must run before Show, because Show and the render methods read the `list` entry that Init
 * stores. Show rebuilds the lower grid of draggable warehouse items, the upper grid of pot entries
 * with a matching face icon for each, and the countdown labels. Show then sets which buttons are
 * visible. Update keeps the countdown current and resets the scroll view one frame after a
 * rebuild. Clicks, drops and the crystal shortcut are passed to the `GridContentGroupCombine`
 * owner, which does the actual work.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Island.Base;
using Island.Model;

namespace Island.UI.Base
{
	public class Popup_g_combine : Popup
	{
		// refer from GridContentGroupCombine
		protected GridContentGroupCombine content;
		public GridContentGroupCombine Content { get { return content; } }

		// camera
		protected static Camera uiCamera;

		// refer from Model
		protected Dictionary<int, GroupCombine> lists;
		/// <summary>
		/// The single pot entry this popup shows. Its Status, owner and item_list decide button
		/// visibility, which icons can be dragged and which countdown is shown.
		/// </summary>
		protected GroupCombine list;

		// button
		protected UIButton NewCombineButton;
		protected UIButton SupportButton;
		protected UIButton CancelButton;
		protected UIButton OwnNumButton;
		protected UIButton timeCrystalButton;

		// label
		protected UILabel crystalLabel;

		// up grids
		protected UIGrid UpperGrid; // on pot
		protected Transform UpperGridTransform;
		protected UIGrid FaceGrid; // user thumbnail

		protected Transform FaceGridTransform;

		// prefab
		protected GameObject iconPrefabMaterial; // item icon for material
		protected GameObject iconPrefabPut; // item icon for put on pot
		protected GameObject iconPrefabUser; // user thumbnail
		
		// info panel
		public UILabel timeTypeLabel;
		/// <summary>
		/// Four labels in a fixed order: hour value, hour text, minute value, minute text.
		/// RenderTimeLabel fills them by index from the formatted time parts.
		/// </summary>
		protected UILabel[] restTimeLabels;
		/// <summary>
		/// Starts at 0, so the first Update always refreshes the countdown.
		/// </summary>
		protected double lastUnixTime;

		protected ScrollViewLocker locker;

		// down grid
		protected UIGridPaging UnderGrid;
		protected Transform UnderGridTransform;

		protected List<GameObject> materialIcons = new List<GameObject>();
		protected List<Friend> models = new List<Friend>();
		/// <summary>
		/// Set by RenderItemsOrigin so the scroll view resets its position on the next Update,
		/// after the grid has been repositioned.
		/// </summary>
		protected bool reset = false;

		protected override void Awake()
		{
			base.Awake();
			SupportButton = cachedTransform.Find("Frame/btn_irai").GetComponent<UIButton>();
			EventDelegate.Add(SupportButton.onClick, () => { CallSupport(); });

			NewCombineButton = cachedTransform.Find("Frame/btn_start").GetComponent<UIButton>();
			EventDelegate.Add(NewCombineButton.onClick, () => { NewCombine(); });

			CancelButton = cachedTransform.Find("Frame/btn_quit").GetComponent<UIButton>();
			EventDelegate.Add(CancelButton.onClick, () => { CancelCombine(); });

			OwnNumButton = cachedTransform.Find("Frame/btn_blue").GetComponent<UIButton>();
			EventDelegate.Add(OwnNumButton.onClick, () => { ViewByOwnNum(); });
			
			timeCrystalButton = cachedTransform.Find("Frame/btn_crystal").GetComponent<UIButton>();
			EventDelegate.Add(timeCrystalButton.onClick, () => { OnClickTimeCrystal(); });
			
			crystalLabel = cachedTransform.Find("Frame/btn_crystal/Label").GetComponent<UILabel>();

			iconPrefabMaterial = Island.Pool.Load<GameObject>("Prefabs/UI/ItemIconDraggable");
			iconPrefabPut = Island.Pool.Load<GameObject>("Prefabs/UI/GroupCombineListIcon");
			iconPrefabUser =  Island.Pool.Load<GameObject>("Prefabs/UI/FaceIconCoCombine");
			
			locker = cachedTransform.Find("Frame/ScrollViewItemOrigin").GetComponent<ScrollViewLocker>();
			UnderGrid = cachedTransform.Find("Frame/ScrollViewItemOrigin/UnderGrid").GetComponent<UIGridPaging>();
			UnderGridTransform = cachedTransform.Find("Frame/ScrollViewItemOrigin/UnderGrid");
			
			UpperGrid = cachedTransform.Find("Frame/UpperGrid").GetComponent<UIGrid>();
			UpperGridTransform = cachedTransform.Find("Frame/UpperGrid");
			
			FaceGrid = cachedTransform.Find("Frame/FaceGrid").GetComponent<UIGrid>();
			FaceGridTransform = cachedTransform.Find("Frame/FaceGrid");
			
			timeTypeLabel = cachedTransform.Find("Frame/plate_s_2/Label_time_type").GetComponent<UILabel>();
			restTimeLabels = new UILabel[4];
			restTimeLabels[0] =  cachedTransform.Find("Frame/plate_s_2/Label_time_hour").GetComponent<UILabel>(); // hour
			restTimeLabels[1] =  cachedTransform.Find("Frame/plate_s_2/Label_tx_hour").GetComponent<UILabel>(); // hour tx
			restTimeLabels[2] =  cachedTransform.Find("Frame/plate_s_2/Label_time_minute").GetComponent<UILabel>(); // min
			restTimeLabels[3] =  cachedTransform.Find("Frame/plate_s_2/Label_tx_minute").GetComponent<UILabel>(); // min tx

			uiCamera = GameObject.Find("UI Root/Camera").GetComponent<Camera>();
		}
		
		/// <summary>
		/// The countdown is refreshed at most about twice a second, only once more than 0.5 s has
		/// passed since the last refresh, rather than on every frame.
		/// </summary>
		protected void Update()
		{
			if (reset)
			{
				locker.ScrollView.ResetPosition();
				reset = false;
			}

			var now = Timer.NowUnixTimeDouble();

			if (0.5 < (now - lastUnixTime))
			{
				RenderTimeLabel();
				lastUnixTime = now;
			}
		}

		public void Init(GridContentGroupCombine content,GroupCombine _list)
		{
			this.content = content;
			list = _list;
		}

		public override void Show(IStackable current, params Action[] callback)
		{
			base.Show(current, callback);
			lists = GroupCombine.cache;
			RenderItemsOrigin();
			RenderItemsCombine();
			RenderTimeLabel();
			// Every button is first made visible and enabled, and each check below can only hide
			// one. A button therefore stays visible only when no check matches it. For example,
			// the start button needs the player's own base, the player as the entry's owner, a
			// status other than none or running, and at least one pot item from another user.
			resetButtons();

			if( GlobalObject.Instance.UserIdForFriendBase != 0 || list.Status == GroupCombine.ListState.none){
				NewCombineButton.gameObject.SetActive(false);
				SupportButton.gameObject.SetActive(false);
				timeCrystalButton.gameObject.SetActive(false);
				CancelButton.gameObject.SetActive(false);

			}
			if(list.Status == GroupCombine.ListState.running){
				NewCombineButton.gameObject.SetActive(false);
				SupportButton.gameObject.SetActive(false);
				CancelButton.gameObject.SetActive(false);
				// While running, only the owner keeps the crystal button, unless another check
				// below hides it.
				if( list.user_id != Singleton<User>.Instance.user_info.user_id ){
					timeCrystalButton.gameObject.SetActive(false);
				}
			}
			
			if(list.user_id != Singleton<User>.Instance.user_info.user_id){
				NewCombineButton.gameObject.SetActive(false);
				SupportButton.gameObject.SetActive(false);
				timeCrystalButton.gameObject.SetActive(false);
				CancelButton.gameObject.SetActive(false);
			}
			if(list.Status == GroupCombine.ListState.ready || list.Status == GroupCombine.ListState.none){
				timeCrystalButton.gameObject.SetActive(false);
			}
			if( list.item_list.Where( r => r.user_id != Singleton<User>.Instance.user_info.user_id ).Count() == 0 )
			{
				NewCombineButton.gameObject.SetActive(false);
			}
			if(list.relief_flag == 1){
				SupportButton.gameObject.SetActive(false);
			}
			OwnNumButton.gameObject.SetActive(false);
		}

		private void resetButtons(){
			NewCombineButton.gameObject.SetActive(true);
			SupportButton.gameObject.SetActive(true);
			timeCrystalButton.gameObject.SetActive(true);
			CancelButton.gameObject.SetActive(true);

			NewCombineButton.isEnabled = true;
			SupportButton.isEnabled = true;
			timeCrystalButton.isEnabled = true;
			CancelButton.isEnabled = true;
		}
		
		protected void RenderTimeLabel()
		{
			// The none state shows fixed instruction text and blanks all four time labels. ready
			// counts down to input_end_date and running counts down to combine_complete_date. Any
			// other status leaves the labels as they are.
			if(list.Status == GroupCombine.ListState.none){
				timeTypeLabel.text = "素材を上にドラッグして開始　※余った素材は返却されます";
				for (int i = 0; i < restTimeLabels.Length; i++)
				{
					restTimeLabels[i].text = string.Empty;
				}
			} else if (list.Status == GroupCombine.ListState.ready) {
				timeTypeLabel.text = "合成開始まで";
				
				TimeSpan _span = DateTime.Parse(list.input_end_date) - Timer.NowDateTime();;
				// The remaining time is rounded to whole seconds; for example, 3599.6 s becomes
				// 3600. The formatter must return at least four parts, one for each label.
				var _time_parts = Util.SecondsToFormattedArray(Mathf.RoundToInt((float)_span.TotalSeconds));

				for (int i = 0; i < restTimeLabels.Length; i++)
				{
					restTimeLabels[i].text = _time_parts[i];
				}
			} else if (list.Status == GroupCombine.ListState.running) {
				timeTypeLabel.text = "合成完了まで";

				TimeSpan _complete = DateTime.Parse(list.combine_complete_date) - Timer.NowDateTime();
				var _time_parts = Util.SecondsToFormattedArray(Mathf.RoundToInt((float)_complete.TotalSeconds));
				
				for (int i = 0; i < restTimeLabels.Length; i++)
				{
					restTimeLabels[i].text = _time_parts[i];
				}
			}
			crystalLabel.text = "1";
		}
		
		protected void RenderItemsOrigin()
		{
			// Old icons are destroyed immediately, so they are gone before UnderGrid.Reposition
			// lays out the new set in the same call.
			if (materialIcons.Count > 0)
			{
				foreach (var _go in materialIcons)
				{
					GameObject.DestroyImmediate(_go);
				}
				materialIcons.Clear();
			}

			// Counts how many pot entries belong to the current player, for the per-player limit
			// below.
			var _maxcount = list.item_list.Where( r => r.user_id == Singleton<User>.Instance.user_info.user_id ).Count();
			ItemPair[] items = GlobalObject.Instance.UserWarehouse.GetIntegratedItemList(false);

			foreach (var data in items)
			{
				var go = GameObject.Instantiate(iconPrefabMaterial) as GameObject;
				go.transform.parent = UnderGridTransform;
				go.transform.localScale = Vector3.one;

				ItemIconDraggable _draggable = go.GetComponent<ItemIconDraggable>();
				ItemPair _pair = new ItemPair();
				_pair.item_id = data.item_id;
				_pair.amount = data.amount;
				_draggable.denomi_type = ItemIcon.DENOMINATOR_TYPE.None;
				_draggable.Render(_pair);

				_draggable.OnDragModeEnd += OnDragEndIcon;
				materialIcons.Add(go);

				// Every icon is locked when the pot holds 5 entries, when the player already has 4
				// or more in it, while combining runs, or when viewing a friend's base. For
				// example, after a player's fourth entry, all their icons become undraggable.
				if( list.item_list.Count() == 5 || _maxcount >= 4 || list.Status == GroupCombine.ListState.running || GlobalObject.Instance.UserIdForFriendBase != 0){
					_draggable.Disable();
				}
				// An item whose id is already in the pot is also locked, so the same item cannot
				// be added twice.
				if( list.item_list.Where( r => r.item_id == _pair.item_id ).Count() > 0 ){
					_draggable.Disable();
				}
			}
			UnderGrid.Reposition();
			reset = true;
		}

		protected void RenderItemsCombine()
		{
			// Destroy is deferred until the end of the frame, so the children still exist here.
			// DetachChildren removes them from the grids at once, so Reposition lays out only the
			// new icons.
			for (int i = 0; i < UpperGridTransform.childCount; i++)
			{
				Destroy(UpperGridTransform.GetChild(i).gameObject);
			}
			UpperGridTransform.DetachChildren();

			for (int i = 0; i < FaceGridTransform.childCount; i++)
			{
				Destroy(FaceGridTransform.GetChild(i).gameObject);
			}
			FaceGridTransform.DetachChildren();

			List<GroupCombineItemList> _itemlists = list.item_list;

			// Each pot entry creates one pot icon and one face icon, so the two grids keep the
			// same count and order.
			for (int i = 0; i < _itemlists.Count; i++)
			{
				var go = GameObject.Instantiate(iconPrefabPut) as GameObject;
				go.transform.parent = UpperGridTransform;
				go.transform.localScale = Vector3.one;

				ItemPair _pair = new ItemPair();
				_pair.item_id = _itemlists[i].item_id;
				_pair.amount = _itemlists[i].amount;

				GroupCombineListIcon _icon = go.GetComponent<GroupCombineListIcon>();

				if (_itemlists[i].user_id == Singleton<User>.Instance.user_info.user_id)
				{
					// The boolean is true only for entries owned by another user.
					_icon.RenderInfo(content, _pair, list.item_list[i].index, false, _itemlists[i].user_id );
				}
				else
				{
					_icon.RenderInfo(content, _pair, list.item_list[i].index, true, _itemlists[i].user_id );
				}

				var f_go = GameObject.Instantiate(iconPrefabUser) as GameObject;
				f_go.transform.parent = FaceGridTransform;
				f_go.transform.localScale = Vector3.one;

				FaceIconCoCombine _facon = f_go.GetComponent<FaceIconCoCombine>();

				bool isFriend = false;

				_facon.SetUserIcon(content, _itemlists[i].user_id, _itemlists[i].user_name, isFriend, list.item_list[i].tension);
				_facon.Render(_itemlists[i].user_looks, _itemlists[i].user_avatar);

			}
			UpperGrid.Reposition();
			FaceGrid.Reposition();
		}

		

		/// <summary>
		/// Casts a ray from the mouse position through the UI camera. Every hit on a collider named
		/// OnCombineArea passes a copy of the dragged item's id and amount to the owner's drop
		/// panel. The method returns true whether or not anything was hit.
		/// </summary>
		protected bool OnDragEndIcon(ItemIconDraggable icon)
		{
			Ray _ray = uiCamera.ScreenPointToRay(Input.mousePosition);
			
			var _hits = Physics.RaycastAll(_ray);
			if (0 < _hits.Count())
			{
				foreach (var hit in _hits)
				{
					if (hit.collider.name == "OnCombineArea")
					{
						ItemPair _pair = new ItemPair();
						_pair.item_id = icon.Item.item_id;
						_pair.amount = icon.Item.amount;

						Content.PutItemDropPanel(_pair);
					}
				}
			}
			return true;
		}

		public void setHelpButtonView(bool isView)
		{
			SupportButton.gameObject.SetActive(isView);
		}

		protected void CallSupport()
		{
			content.PutSupportPanel();
		}
		
		protected void NewCombine()
		{
			content.StartGroupCombine(list);
		}

		protected void CancelCombine()
		{
			content.PutYesNoPanel(GridContentGroupCombine.YesNoType.cancel, 1, 0);
		}

		protected void ViewByOwnNum()
		{
			print("ViewByOwnNum");
		}

		protected void OnClickTimeCrystal()
		{
			print("OnClickTimeCrystal");

			// Picks the lowest-id recipe with status 1 on the model this content belongs to. With
			// no match, the click does nothing.
			var recipe = GlobalObject.Instance.UserRecipeModel
				.Where( r => r.user_obj_id == content.Model.id )
					.Where( r => r.status == 1 )
					.OrderBy( r => r.id )
					.FirstOrDefault();
			if( recipe == null ){
				return;
			}

			DateTime complete = recipe.CompleteDate.Value;
			// The remaining seconds, rounded, set the diamond cost shown in the confirmation
			// dialog.
			int _remainSeconds = Mathf.RoundToInt((float)(complete - Timer.NowDateTime()).TotalSeconds);

			DiamondPopup.Create()
				.SetTitle("確認")
				.SetText("ダイヤを消費して今すぐ完了しますか？")
				.SetDiamond(ShorterTimes.GetCrystalAmount(_remainSeconds))
				.SetPositive("完了する", () =>
				                 {
					// One fragment is popped only when the time shortening reports success.
					if (ShorterTimes.DoShorterTimes(content))
					{
						Fragments.Pop(1, false);
					}
				} ).PushTo(true);

			// The popups are hidden as soon as the dialog is pushed, without waiting for the
			// player's answer.
			content.hideAllPopup();
		}
	}
}
