/*
 * Debug screen with four panels (menu, player status, item stock and sharing); ChangeContents
 * hides every panel but the chosen one and slides that one in. Awake finds every widget by a fixed
 * child path, registers each panel in listContents and binds the click handlers. The Status and
 * Item panels reload their values from the user model and the warehouse each time they open. Save
 * buttons post the typed value to a debug server, and the reply handlers bring local state in line
 * with the returned values by applying the difference. The share buttons hand an invite text to
 * other Android apps through intents.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LitJson;
using UniRx;
using Island.UI;

namespace Island
{
	public class DebugPopup : Popup
	{
		protected GameObject prefabItemIcon;
		/// <summary>
		/// Scene object named CameraAndSky, hidden while the popup is shown and turned back on by
		/// Hide. Awake must find it, or Show and Hide hit a null reference.
		/// </summary>
		private GameObject cameraAndSky;

		#region contents

		public enum DebugContents
		{
			Menu,
			Status,
			Item,
			Sns,
		}

		/// <summary>
		/// Maps each panel to its root object. ChangeContents and SetAllContentsAnimation both
		/// iterate it, so a panel must be registered here before Awake ends to be switchable or
		/// animated.
		/// </summary>
		private Dictionary<DebugContents, GameObject> listContents = new Dictionary<DebugContents, GameObject> ();
		//タブ
		private GameObject pnlMenu;
		private UIButton btnMenuStatus;
		private UIButton btnMenuItem;
		private UIButton btnMenuSns;

		#region Status

		private GameObject pnlStatus;
		private UIButton btnCoin;
		private UIButton btnDiamond;
		private UIButton btnLv;
		private UIButton btnExp;
		private UIButton btnStamina;
		private UIButton btnStatusBack;

		#endregion

		#region Item

		private GameObject pnlItem;
		private Transform gridItemTransform;
		private UIScrollView scrollItem;
		private UIGrid gridItem;
		private UIInput txtItemAmount;
		private UIButton btnItemSave;
		private UIButton btnItemBack;
		/// <summary>
		/// Master items sorted by item_id, rebuilt each time the Item panel opens.
		/// </summary>
		private List<Island.Master.Item> mItemList;
		private List<Island.UI.ResourceIcon> resourceIconList;
		private List<int> itemIdList;
		/// <summary>
		/// Ids picked in the item grid. Both are 0 when nothing is picked.
		/// </summary>
		private int selectedItemBaseId;
		private int selectedItemId;
		private int currentItemPage;

		#endregion

		#region Sns

		private GameObject pnlSns;
		private UIButton btnSnsMail;
		private UIButton btnSnsLine;
		private UIButton btnSnsTwitter;
		private UIButton btnSnsFacebook;
		private UIButton btnSnsBack;

		#endregion

		#endregion

		/// <summary>
		/// Child paths are relative to this popup's transform. A renamed child makes Find return
		/// null, and the following gameObject or GetComponent access then throws.
		/// </summary>
		protected override void Awake ()
		{
			base.Awake ();

			cameraAndSky = GameObject.Find ("CameraAndSky");

			prefabItemIcon = Pool.Load<GameObject> ("Prefabs/NewUI/Common/ResourceIcon");

			#region ContentsMenu

			pnlMenu = transform.Find ("Frame/MenuContents").gameObject;
			btnMenuStatus = transform.Find ("Frame/MenuContents/StatusButton").GetComponent<UIButton> ();
			btnMenuItem = transform.Find ("Frame/MenuContents/ItemButton").GetComponent<UIButton> ();
			btnMenuSns = transform.Find ("Frame/MenuContents/SnsButton").GetComponent<UIButton> ();

			listContents [DebugContents.Menu] = pnlMenu;

			EventDelegate.Add (btnMenuStatus.onClick, OnClickMenuStatus);
			EventDelegate.Add (btnMenuItem.onClick, OnClickMenuItem);
			EventDelegate.Add (btnMenuSns.onClick, OnClickMenuSns);

			#endregion

			#region Status

			pnlStatus = transform.Find ("Frame/StatusContents").gameObject;
			btnCoin = transform.Find ("Frame/StatusContents/ListPanel/Grid/CoinPanel/SaveButton").GetComponent<UIButton> ();
			btnDiamond = transform.Find ("Frame/StatusContents/ListPanel/Grid/DiamondPanel/SaveButton").GetComponent<UIButton> ();
			btnLv = transform.Find ("Frame/StatusContents/ListPanel/Grid/LvPanel/SaveButton").GetComponent<UIButton> ();
			btnExp = transform.Find ("Frame/StatusContents/ListPanel/Grid/ExpPanel/SaveButton").GetComponent<UIButton> ();
			btnStamina = transform.Find ("Frame/StatusContents/ListPanel/Grid/StaminaPanel/SaveButton").GetComponent<UIButton> ();
			btnStatusBack = transform.Find ("Frame/StatusContents/BackButton").GetComponent<UIButton> ();

			listContents [DebugContents.Status] = pnlStatus;
			// Status, Item and Sns start hidden, while the menu panel keeps whatever active state
			// it has in the scene.
			pnlStatus.SetActive (false);

			EventDelegate.Add (btnCoin.onClick, OnClickStatusCoin);
			EventDelegate.Add (btnDiamond.onClick, OnClickStatusDiamond);
			EventDelegate.Add (btnLv.onClick, OnClickStatusLv);
			EventDelegate.Add (btnExp.onClick, OnClickStatusExp);
			EventDelegate.Add (btnStamina.onClick, OnClickStatusStamina);
			EventDelegate.Add (btnStatusBack.onClick, OnClickStatusBack);

			#endregion

			#region Item

			pnlItem = transform.Find ("Frame/ItemContents").gameObject;
			scrollItem = transform.Find ("Frame/ItemContents/ListPanel/").GetComponent<UIScrollView> ();
			gridItemTransform = transform.Find ("Frame/ItemContents/ListPanel/Grid");
			gridItem = gridItemTransform.GetComponent<UIGrid> ();
			txtItemAmount = transform.Find ("Frame/ItemContents/AmountInput").GetComponent<UIInput> ();
			btnItemSave = transform.Find ("Frame/ItemContents/SaveButton").GetComponent<UIButton> ();
			btnItemBack = transform.Find ("Frame/ItemContents/BackButton").GetComponent<UIButton> ();

			listContents [DebugContents.Item] = pnlItem;
			pnlItem.SetActive (false);

			EventDelegate.Add (btnItemSave.onClick, OnClickItemSave);
			EventDelegate.Add (btnItemBack.onClick, OnClickItemBack);


			#endregion

			#region Sns

			pnlSns = transform.Find ("Frame/SnsContents").gameObject;
			btnSnsMail = transform.Find ("Frame/SnsContents/MailButton").GetComponent<UIButton> ();
			btnSnsLine = transform.Find ("Frame/SnsContents/LineButton").GetComponent<UIButton> ();
			btnSnsTwitter = transform.Find ("Frame/SnsContents/TwitterButton").GetComponent<UIButton> ();
			btnSnsFacebook = transform.Find ("Frame/SnsContents/FacebookButton").GetComponent<UIButton> ();
			btnSnsBack = transform.Find ("Frame/SnsContents/BackButton").GetComponent<UIButton> ();

			listContents [DebugContents.Sns] = pnlSns;
			pnlSns.SetActive (false);

			EventDelegate.Add (btnSnsMail.onClick, OnClickSnsMail);
			EventDelegate.Add (btnSnsLine.onClick, OnClickSnsLine);
			EventDelegate.Add (btnSnsTwitter.onClick, OnClickSnsTwitter);
			EventDelegate.Add (btnSnsFacebook.onClick, OnClickSnsFacebook);
			EventDelegate.Add (btnSnsBack.onClick, OnClickSnsBack);

			#endregion

			// Runs only after all four panels are in listContents, because it attaches a tween to
			// each registered panel.
			SetAllContentsAnimation ();
		}

		/// <summary>
		/// Overrides Start without calling base.Start, so the base class's Start logic does not run
		/// for this popup.
		/// </summary>
		protected override void Start ()
		{
		}

		private void Update ()
		{
			base.Update ();
			if (pnlItem.activeSelf) {
			}
		}

		public override void Show (IStackable current, params Action[]callback)
		{
			base.Show (current, callback);
			// Set after base.Show, so local position (1, 1, 1) and unit scale win over anything
			// the base sets.
			transform.localPosition = Vector3.one;
			transform.localScale = Vector3.one;
			// Hides the scene's camera object behind the popup until Hide turns it back on.
			cameraAndSky.SetActive (false);
		}

		public override void Hide (IStackable oneBefore, params Action[]callback)
		{
			base.Hide (oneBefore, callback);
			cameraAndSky.SetActive (true);
		}

		/// <summary>
		/// Gives each panel a disabled TweenPosition that slides it from x = -600 to x = 0 at y =
		/// 250 over 0.3 s. ignoreTimeScale keeps it moving even when Time.timeScale is 0. Calling
		/// this again adds a second tween per panel, and ChangeContents plays every one.
		/// </summary>
		public void SetAllContentsAnimation ()
		{
			foreach (var item in listContents) {
				TweenPosition tw = item.Value.AddComponent<TweenPosition> ();
				tw.enabled = false;
				tw.from = new Vector3 (-600, 250, 0);
				tw.to = new Vector3 (0, 250, 0);
				tw.method = UITweener.Method.Linear;
				tw.duration = 0.3f;
				tw.ignoreTimeScale = true;
			}
		}

		/// <summary>
		/// Deactivating all panels first and activating the chosen one after means only that panel
		/// is active when its tweens start.
		/// </summary>
		public void ChangeContents (DebugContents contents)
		{
			foreach (var item in listContents) {
				if (item.Value.activeSelf) {
					item.Value.SetActive (false);
				}
			}
			listContents [contents].SetActive (true);

			// ResetToBeginning snaps the panel back to x = -600, so it slides in on every switch
			// and not only the first.
			TweenPosition[] anim = listContents [contents].GetComponents<TweenPosition> ();
			foreach (var item in anim) {
				item.ResetToBeginning ();
				item.PlayForward ();
			}

			// Only Status and Item show live data that needs reloading; Menu and Sns have nothing
			// to refresh.
			switch (contents) {
			case DebugContents.Status:
				InitContentsStatus ();
				break;
			case DebugContents.Item:
				InitContentsItem ();
				break;
			}
		}

		private void OnClickMenuStatus ()
		{
			ChangeContents (DebugContents.Status);
		}

		private void OnClickMenuItem ()
		{
			ChangeContents (DebugContents.Item);
		}

		private void OnClickMenuSns ()
		{
			ChangeContents (DebugContents.Sns);
		}

		#region Status

		/// <summary>
		/// Reads the values from the user model on every open, so text typed but not saved is
		/// replaced when the panel is left and reopened.
		/// </summary>
		private void InitContentsStatus ()
		{
			UIInput txtCoin = transform.Find ("Frame/StatusContents/ListPanel/Grid/CoinPanel/Value").GetComponent<UIInput> ();
			txtCoin.value = Model.User.Instance.Coin.Value.ToString ();

			UIInput txtDiamond = transform.Find ("Frame/StatusContents/ListPanel/Grid/DiamondPanel/Value").GetComponent<UIInput> ();
			txtDiamond.value = Model.User.Instance.Diamond.Value.ToString ();

			UIInput txtLv = transform.Find ("Frame/StatusContents/ListPanel/Grid/LvPanel/Value").GetComponent<UIInput> ();
			txtLv.value = Model.User.Instance.user_info.lv.ToString ();

			UIInput txtExp = transform.Find ("Frame/StatusContents/ListPanel/Grid/ExpPanel/Value").GetComponent<UIInput> ();
			txtExp.value = Model.User.Instance.Exp.Value.ToString ();

			UIInput txtStamina = transform.Find ("Frame/StatusContents/ListPanel/Grid/StaminaPanel/Value").GetComponent<UIInput> ();
			txtStamina.value = Model.User.Instance.Stamina.Value.ToString ();
		}

		/// <summary>
		/// Sends the raw input text, unparsed, as value together with a target name. The model
		/// changes only when the reply arrives in OnSuccessStatusSave.
		/// </summary>
		private void OnClickStatusCoin ()
		{
			UIInput txtCoin = transform.Find ("Frame/StatusContents/ListPanel/Grid/CoinPanel/Value").GetComponent<UIInput> ();
			Hashtable ht = new Hashtable ();
			ht ["target"] = "coin";
			ht ["value"] = txtCoin.value;
			API.RequestDebug ("http://debug-server.example/DebugUnity/updateUserStatus", ht)
				.Subscribe (OnSuccessStatusSave);
		}

		private void OnClickStatusDiamond ()
		{
			UIInput txtDiamond = transform.Find ("Frame/StatusContents/ListPanel/Grid/DiamondPanel/Value").GetComponent<UIInput> ();
			Hashtable ht = new Hashtable ();
			ht ["target"] = "diamond";
			ht ["value"] = txtDiamond.value;
			API.RequestDebug ("http://debug-server.example/DebugUnity/updateUserStatus", ht)
				.Subscribe (OnSuccessStatusSave);
		}

		/// <summary>
		/// Level and exp are saved by separate buttons, but the reply for either one carries both
		/// values (see OnSuccessStatusSave).
		/// </summary>
		private void OnClickStatusLv ()
		{
			UIInput txtLv = transform.Find ("Frame/StatusContents/ListPanel/Grid/LvPanel/Value").GetComponent<UIInput> ();
			Hashtable ht = new Hashtable ();
			ht ["target"] = "lv";
			ht ["value"] = txtLv.value;
			API.RequestDebug ("http://debug-server.example/DebugUnity/updateUserStatus", ht)
				.Subscribe (OnSuccessStatusSave);
		}

		private void OnClickStatusExp ()
		{
			UIInput txtExp = transform.Find ("Frame/StatusContents/ListPanel/Grid/ExpPanel/Value").GetComponent<UIInput> ();
			Hashtable ht = new Hashtable ();
			ht ["target"] = "exp";
			ht ["value"] = txtExp.value;
			API.RequestDebug ("http://debug-server.example/DebugUnity/updateUserStatus", ht)
				.Subscribe (OnSuccessStatusSave);
		}

		private void OnClickStatusStamina ()
		{
			UIInput txtStamina = transform.Find ("Frame/StatusContents/ListPanel/Grid/StaminaPanel/Value").GetComponent<UIInput> ();
			Hashtable ht = new Hashtable ();
			ht ["target"] = "stamina";
			ht ["value"] = txtStamina.value;
			API.RequestDebug ("http://debug-server.example/DebugUnity/updateUserStatus", ht)
				.Subscribe (OnSuccessStatusSave);
		}

		/// <summary>
		/// Dispatches on the target the server echoes back, not on the button that was pressed, and
		/// reads integer fields from the reply.
		/// </summary>
		private void OnSuccessStatusSave (RequestObject request)
		{
			JsonData json = request.GetJson ();
			string target = (string)json ["target"];
			if (target == "coin") {
				int coin = (int)json ["coin"];
				// Turns the server's absolute total into a delta for AddCoin: local 100 with
				// server 250 gives AddCoin(150); local 300 gives AddCoin(-50).
				Model.User.Instance.AddCoin (coin - Model.User.Instance.Coin.Value);
			} else if (target == "diamond") {
			} else if (target == "lv") {
				int exp = (int)json ["exp"];
				Model.User.Instance.AddExp (exp - Model.User.Instance.Exp.Value);
				// Level is assigned after AddExp runs, so the server's value is what remains in
				// user_info.lv.
				Model.User.Instance.user_info.lv = (int)json ["lv"];

				// The reply carries both exp and level, so the other field's input is refreshed
				// from the model: the exp input here, the level input in the exp branch.
				UIInput txtExp = transform.Find ("Frame/StatusContents/ListPanel/Grid/ExpPanel/Value").GetComponent<UIInput> ();
				txtExp.value = Model.User.Instance.Exp.Value.ToString ();
			} else if (target == "exp") {
				int exp = (int)json ["exp"];
				Model.User.Instance.AddExp (exp - Model.User.Instance.Exp.Value);
				Model.User.Instance.user_info.lv = (int)json ["lv"];

				UIInput txtLv = transform.Find ("Frame/StatusContents/ListPanel/Grid/LvPanel/Value").GetComponent<UIInput> ();
				txtLv.value = Model.User.Instance.user_info.lv.ToString ();
			} else if (target == "stamina") {
				int stamina = (int)json ["stamina"];
				// Stamina is assigned outright rather than by a delta, and its input shows the
				// server value.
				Model.User.Instance.Stamina.Value = stamina;
				UIInput txtStamina = transform.Find ("Frame/StatusContents/ListPanel/Grid/StaminaPanel/Value").GetComponent<UIInput> ();
				txtStamina.value = stamina.ToString ();
			}
		}

		private void OnClickStatusBack ()
		{
			ChangeContents (DebugContents.Menu);
		}

		#endregion

		#region Item

		/// <summary>
		/// Rebuilds the whole icon grid from the master list every time the Item panel opens.
		/// </summary>
		private void InitContentsItem ()
		{
			mItemList = Master.Item.Items.OrderBy (i => i.item_id).ToList ();
			Debug.Log ("item_id count:" + mItemList.Count ());
			itemIdList = mItemList.Select (i => i.item_id).ToList ();
			// GetComponentsInChildren includes the grid's own transform and nested children. The
			// name check spares the grid, and the null check skips entries already destroyed with
			// their parent. DestroyImmediate removes the old icons at once, before new ones are
			// created under the same parent.
			Transform[] assetTransform = gridItemTransform.gameObject.GetComponentsInChildren<Transform> ();
			foreach (var item in assetTransform) {
				if (item != null && item.gameObject.name != "Grid") {
					DestroyImmediate (item.gameObject);
				}
			}

			resourceIconList = new List<ResourceIcon> ();
			foreach (var item_id in itemIdList) {
				ItemPair ip = new ItemPair ();
				ip.item_id = item_id;
				// Amount held, or 0 when the warehouse has no entry for the id. SingleOrDefault
				// throws if two entries share the id.
				ip.amount = GlobalObject.Instance.UserWarehouse.Where (x => x.item_id == item_id).Select (x => x.amount).SingleOrDefault ();
				ResourceIcon ri = ResourceIcon.Create (gridItemTransform);
				resourceIconList.Add (ri);
				ri.gameObject.name = "item_base_" + item_id;
				ri.Render (ip);
				ri.Show ();
				// The lambda captures this iteration's ip, so each icon reports its own item. The
				// amount inside is the one read here; later saves do not change it until the grid
				// is rebuilt.
				ri.OnClick.Subscribe (a => OnTapItemBase (a, ip));
			}
			// Clears the selection, so pressing Save before any tap sends item_id 0 with amount
			// "0".
			selectedItemBaseId = 0;
			selectedItemId = 0;
			txtItemAmount.value = "0";
		}

		void OnItemPageChanged ()
		{
			Debug.Log ("OnItemPageChanged");
		}

		void OnItemScrollFinished ()
		{
		}

		/// <summary>
		/// Both ids take the tapped item's id. Every icon is deselected before the tapped one is
		/// selected, so only one stays highlighted.
		/// </summary>
		private void OnTapItemBase (ResourceIcon resource, ItemPair item)
		{
			Debug.Log ("aaaa");
			selectedItemBaseId = item.item_id;
			selectedItemId = item.item_id;
			resourceIconList.Do (x => x.Deselect ());
			resource.Select ();
			txtItemAmount.value = item.amount.ToString ();
		}

		/// <summary>
		/// Puts the frame sprite on the ItemIcon1 child ("ItemIcon" + 1) and selects this icon's
		/// item. It changes selectedItemId but not selectedItemBaseId.
		/// </summary>
		void OnTapItem (ItemIconBase icon)
		{
			Master.Item select = mItemList.Where (i => i.item_id == icon.Item.item_id).FirstOrDefault ();
			Transform parent = pnlItem.transform.Find ("ItemIcon" + 1);
			parent.gameObject.GetComponent<UISprite> ().spriteName = "frame_icon";
			selectedItemId = icon.Item.item_id;
			txtItemAmount.value = icon.Item.amount.ToString ();
		}

		/// <summary>
		/// The typed amount goes out as the absolute count wanted, not as a change.
		/// </summary>
		private void OnClickItemSave ()
		{
			string url = "http://debug-server.example/DebugUnity/updateUserItem";
			Hashtable ht = new Hashtable ();
			ht ["item_id"] = selectedItemId;
			ht ["amount"] = txtItemAmount.value;
			API.RequestDebug (url, ht)
				.Subscribe (OnSuccessItemSave);
		}

		/// <summary>
		/// Brings the warehouse to the server's amount by adding or consuming the difference.
		/// Holding 5 with a reply of 8 adds 3, a reply of 2 consumes 3, and equal amounts change
		/// nothing.
		/// </summary>
		private void OnSuccessItemSave (RequestObject request)
		{
			JsonData json = request.GetJson ();
			int item_id = (int)json ["item_id"];
			int amount = (int)json ["amount"];
			int currentItemAmount = GlobalObject.Instance.UserWarehouse.GetItemAmount (item_id);
			if (currentItemAmount < amount) {
				ItemPair ip = new ItemPair (item_id, amount - currentItemAmount);
				GlobalObject.Instance.UserWarehouse.Add (ip);
			} else if (amount < currentItemAmount) {
				ItemPair ip = new ItemPair (item_id, currentItemAmount - amount);
				GlobalObject.Instance.UserWarehouse.ConsumeItem (ip);
			} else {
				return;
			}

			if (selectedItemId == item_id) {
				Master.Item select = mItemList.Where (i => i.item_id == selectedItemId).FirstOrDefault ();
			}
		}

		private void OnClickItemBack ()
		{
			ChangeContents (DebugContents.Menu);
		}

		#endregion

		#region Sns

		/// <summary>
		/// Each share button builds an Android intent through JNI from the current Unity activity
		/// and starts it. These calls reach Android classes, so they need the Android player.
		/// </summary>
		private void OnClickSnsMail ()
		{
			string text = "Islandをよろしく。招待コードxxxxを入力するとxxxxがもらえるよ。";
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = jc.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
			AndroidJavaClass uri = new AndroidJavaClass ("android.net.Uri");
			// Intent setters return the Intent itself, which is why they are called with an
			// AndroidJavaObject return type. SENDTO with a bare mailto: address asks for a mail
			// app to compose the text.
			intent.Call<AndroidJavaObject> ("setAction", "android.intent.action.SENDTO");
			intent.Call<AndroidJavaObject> ("setData", uri.CallStatic <AndroidJavaObject> ("parse", "mailto:"));
			intent.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.TEXT", text);
			unityActivity.Call ("startActivity", intent);
		}

		private void OnClickSnsLine ()
		{
			string text = "Islandをよろしく。招待コードxxxxを入力するとxxxxがもらえるよ。";
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = jc.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
			AndroidJavaClass uri = new AndroidJavaClass ("android.net.Uri");
			intent.Call<AndroidJavaObject> ("setAction", "android.intent.action.VIEW");
			// Appends the invite text to the app's message URI; VIEW opens whichever app handles
			// that scheme.
			intent.Call<AndroidJavaObject> ("setData", uri.CallStatic <AndroidJavaObject> ("parse", "line://msg/text/" + text));
			unityActivity.Call ("startActivity", intent);
		}

		private void OnClickSnsTwitter ()
		{
			string text = "Islandをよろしく。招待コードxxxxを入力するとxxxxがもらえるよ。";
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = jc.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
			AndroidJavaClass uri = new AndroidJavaClass ("android.net.Uri");
			intent.Call<AndroidJavaObject> ("setAction", "android.intent.action.VIEW");
			// Opens the web share page with the text as its query, through whatever app handles
			// the address.
			intent.Call<AndroidJavaObject> ("setData", uri.CallStatic <AndroidJavaObject> ("parse", "http://twitter.com/share?text=" + text));
			unityActivity.Call ("startActivity", intent);
		}

		private void OnClickSnsFacebook ()
		{
			string text = "Islandをよろしく。招待コードxxxxを入力するとxxxxがもらえるよ。";
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = jc.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
			AndroidJavaClass uri = new AndroidJavaClass ("android.net.Uri");
			intent.Call<AndroidJavaObject> ("setAction", "android.intent.action.ACTION_SEND");
			intent.Call<AndroidJavaObject> ("setType", "text/plain");
			intent.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.TEXT", text);
			// setPackage limits the intent to that one app, so startActivity fails if no installed
			// app matches.
			intent.Call<AndroidJavaObject> ("setPackage", "com.facebook.katana");
			unityActivity.Call ("startActivity", intent);
		}

		/// <summary>
		/// Each Back button returns to the menu panel through ChangeContents.
		/// </summary>
		private void OnClickSnsBack ()
		{
			ChangeContents (DebugContents.Menu);
		}

		#endregion
	}
}
