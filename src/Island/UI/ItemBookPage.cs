/*
 * The detail page beside the genre list, with an info tab of item icons and an achievement tab of
 * ItemBookAchieve rows. ItemBook calls ShowIcons to list the owned items of one sub-category and
 * SetAchieveList to rebuild the achievement rows; switchTab swaps tabs, and tapping an icon shows
 * its details. Items shown as new are marked checked in the warehouse and their ids gathered in
 * checkedItems, which ItemBook sends to the server on hide.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Island;
using Island.UI;
using Island.Master;
using DG.Tweening;
using System.Linq;
using UniRx;

namespace Island.UI
{
	public class ItemBookPage : MonoBehaviour
	{
		protected Transform myTransform;
		protected GameObject myGameObject;
		/// <summary>
		/// 0 while the info tab is selected, 1 for the achievement tab.
		/// </summary>
		public ReactiveProperty<int> CurrentTab { get; private set;}

		protected GameObject TabInfo;
		protected GameObject TabAchieve;
		protected UIButton HideTabInfo;
		protected UIButton HideTabAchieve;
		public UILabel CategoryName;
		public UILabel subName;
		public UILabel subNum;
		protected UIGrid infoGrid;
		protected List<ResourceIcon> icons;
		protected ItemPair[] currentPairs;

		protected UILabel achieveNum;
		protected UIGrid achieveGrid;
		protected GameObject achieveListPrefab;
		protected List<ItemBookAchieve> achieves;

		protected Island.UI.Base.InventoryBlock.ItemDetailTip Detail;

		/// <summary>
		/// Comma-terminated list of item ids such as "12,34,", reset by each ShowIcons call.
		/// </summary>
		public string checkedItems = string.Empty;

		protected CompositeDisposable disposables = new CompositeDisposable();
		private void Awake(){
			myTransform = transform;
			myGameObject = gameObject;
			CurrentTab = new ReactiveProperty<int>(0);
			TabInfo = myTransform.Find("TabInfo").gameObject;
			TabAchieve = myTransform.Find("TabAchieve").gameObject;
			HideTabInfo = myTransform.Find("HideTabInfo").GetComponent<UIButton>();
			HideTabAchieve = myTransform.Find("HideTabAchieve").GetComponent<UIButton>();
			HideTabInfo.AsClickObservable().Subscribe(b => switchTab(b)).AddTo(disposables);
			HideTabAchieve.AsClickObservable().Subscribe(b => switchTab(b)).AddTo(disposables);
			infoGrid = myTransform.Find("TabInfo/Grid").GetComponent<UIGrid>();
			Detail = new Island.UI.Base.InventoryBlock.ItemDetailTip(myTransform.Find("TabInfo/Detail"));
			achieveGrid = myTransform.Find("TabAchieve/Grid").GetComponent<UIGrid>();
			achieveListPrefab = Pool.Load<GameObject>("Prefabs/NewUI/ItemBook/ItemBookAchieve");
			icons = new List<ResourceIcon>();
			achieves = new List<ItemBookAchieve>();
			// The info tab is the starting tab, matching CurrentTab's initial 0.
			TabAchieve.SetActive(false);
 		}

		protected void switchTab(UIButton btn){
			// Clicking the tab that is already shown does nothing.
			if (btn == HideTabInfo && TabInfo.activeSelf) return;
			if (btn == HideTabAchieve && TabAchieve.activeSelf) return;

			CurrentTab.Value = btn == HideTabInfo ? 0 : 1;

			TabInfo.SetActive(btn == HideTabInfo);
			TabAchieve.SetActive(btn == HideTabAchieve);
		}
		public void switchTab(){
			switchTab(HideTabInfo);	//posible to run when infomation tab is active
		}
		public void ShowIcons(int genre_id, int sub_id){
			// Previous icons and any open detail tip are cleared before the new sub-category is
			// drawn.
			if (icons.Count > 0) {
				Detail.Hide ();
				removeInfoIcons ();
			}
			// Only warehouse items are listed; genre_id and sub_id are zero-based, so (0, 0) lists
			// category1 1, category2 1.
			var itemOfSubset = GlobalObject.Instance.UserWarehouse
				.GetReadOnlySubset(item => (item.category1 == genre_id + 1 && item.category2 == sub_id + 1), true);


			currentPairs = itemOfSubset.GetIntegratedItemList(true);
			bool isNew = false;
			checkedItems = string.Empty;
			foreach (ItemPair ip in currentPairs) {
				ResourceIcon icon = ResourceIcon.Create (infoGrid.transform, false, false, false,false);

				//new!!用
				isNew = itemOfSubset.IsNewItems (ip.item_id);
				icon.Render (ip, 0, ResourceIcon.AmountType.None, isNew);
				icon.OnClick.Subscribe (ic => OnTapItemIcon (ic)).AddTo (disposables);

				icons.Add(icon);

				//new!!
				if (isNew) {
					GlobalObject.Instance.UserWarehouse.CheckItem (ip.item_id);
					checkedItems += ip.item_id.ToString () + ",";
				}
			}
			infoGrid.Reposition ();
		}
		private void removeInfoIcons(){
			foreach (ResourceIcon icon in icons) {
				// Icons are detached before Destroy, which Unity defers to the end of the frame,
				// so Reposition lays out only the remaining children.
				if (icon.transform.parent != null) icon.transform.parent = null;
				Destroy (icon.gameObject);
			}
			infoGrid.Reposition ();
			icons = new List<ResourceIcon> ();
		}
		private void clearAchieveGrid(){
			foreach (ItemBookAchieve achieve in achieves) {
				if (achieve.transform.parent != null) achieve.transform.parent = null;
				Destroy (achieve.gameObject);
			}
			achieveGrid.Reposition ();
			achieves = new List<ItemBookAchieve> ();
		}
		public void SetAchieveList(List<Dictionary<string,string>> list, List<ResourcePair> rPairs, List<Dictionary<string,int>> keys){
			if (achieves.Count > 0) {
				clearAchieveGrid ();
			}
			// The three lists are read by the same index, so they must have equal length; rows are
			// placed 120 units apart.
			for(int i = 0; i < list.Count; i++) {
				GameObject obj = Instantiate (achieveListPrefab) as GameObject;
				obj.transform.parent = achieveGrid.transform;
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = new Vector3 (0, -120 * i, 0);
				ItemBookAchieve achieve = obj.GetComponent<ItemBookAchieve> ();
				achieve.SetData (list[i], rPairs[i],keys[i]);
				achieves.Add (achieve);
			}
		}

		/**
     * アイテムアイコンタップ時の処理
     * @param ResourceIcon resourceIcon
     */
		public void OnTapItemIcon(ResourceIcon icon){
			// icons and currentPairs are filled in the same loop, so an icon's index in one is its
			// pair's index in the other.
			int index = icons.FindIndex (i => i == icon);

			Item item = Item.Get (currentPairs [index].item_id);

			Detail.Show (item);
		}

		protected void OnDestroy(){
			disposables.Dispose ();
		}
	}
}
