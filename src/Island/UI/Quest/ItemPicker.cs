/*
 * Popup that lists the items of a drop as selectable icons, preselects what the rucksack can hold,
 * and on button press asks the DropItem to pick up the selected ones. Show fills and grows a
 * reusable icon pool and plays every tweener forward. Hide plays the tweeners in reverse, and
 * OnHide, hooked to the first tweener finishing, deactivates the popup only after a reverse play.
 * Each icon click is checked against UserRucksack.CanAddItem before it becomes selected. The reset
 * flag defers centering the grid to the next LateUpdate, after the grid has repositioned.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Island.Quest;
using UniRx;

namespace Island.UI.Quest
{
	public class ItemPicker : MonoBehaviour
	{
		Camera mainCamera;
		Camera uiCamera;
		DropItem target;

		UIGridPaging grid;
		Transform gridTransform;

		Transform myTransform;
		GameObject myGameObject;
		bool isShow;
		UISprite backgroundSprite;
		UIButton button;

		/// <summary>
		/// Set by Show so CenterOn runs in LateUpdate, after the grid has laid out the new icons.
		/// </summary>
		bool reset;

		DropItemModel model;
		/// <summary>
		/// Icon at index i shows model.items[i]; the pool only grows, and extra icons are hidden.
		/// </summary>
		List<ResourceIcon> itemIcons = new List<ResourceIcon>();

		UITweener[] tweeners;

		MapManager mapManager;

		void Awake()
		{
			myGameObject = gameObject;
			myTransform = transform;
			backgroundSprite = myTransform.Find("bg_white").GetComponent<UISprite>();
			grid = myTransform.Find("Items/Grid").GetComponent<UIGridPaging>();
			button = myTransform.Find("Button").GetComponent<UIButton>();

			tweeners = myGameObject.GetComponentsInChildren<UITweener>();
			gridTransform = grid.transform;
		}

		void Start()
		{
			mainCamera = FindObjectOfType<TrackingCamera>().Camera;
			uiCamera = GameObject.Find("UI Root/Camera").GetComponent<Camera>();
			mapManager = FindObjectOfType<MapManager>();

			grid.centerOnChild.onFinished = SetSwipeIconVisibility;

			button.onClick.Add(new EventDelegate(OnClickButton));
			// Only the first tweener's completion is watched, and it also fires after a forward
			// play, which OnHide filters out.
			tweeners[0].onFinished.Add (new EventDelegate(OnHide));

			myGameObject.SetActive(false);
		}

		void LateUpdate()
		{
			if(reset){
				reset = false;
				grid.centerOnChild.CenterOn(grid.first);
				SetSwipeIconVisibility();
			}
		}

		void OnClickIcon(ResourceIcon icon)
		{
			if (icon.Selected) {
				icon.Deselect ();
			} else {
				Debug.Log(model.items.Length);
				// Counts the already selected items and then adds the clicked one; for example,
				// two selected icons of item 5 give (5,2), and clicking another 5 adds (5,1), so
				// the whole set is tested at once.
				var pairs = itemIcons.Where(i => i.Selected).Select(i => itemIcons.IndexOf(i)).Select(index => { Debug.Log(index); return model.items[index]; }).GroupBy(i => i).Select(g => new ItemPair(g.Key, g.Count())).ToList();

				pairs.Add(new ItemPair(model.items[itemIcons.IndexOf(icon)], 1));

				if (GlobalObject.Instance.UserRucksack.CanAddItem(pairs))
					icon.Select ();
				else
					MessageNotice.Instance.Show ("リュックが一杯です！");
			}
		}

		void OnClickButton()
		{
			// Item ids of the selected icons, with duplicates kept.
			var itemIds = itemIcons.Where(i => i.Selected).Select(i => itemIcons.IndexOf(i)).Select(index => model.items[index]).ToArray();
			Debug.Log(itemIds.Count());

			if (0 < itemIds.Length) {
				// The popup stays open when PickUp returns false.
				if (target.PickUp (itemIds)) {
					Hide ();
				}
			} 
		}

		public void Show(DropItem target, DropItemModel model)
		{
			// A second Show while open is ignored, even for a different drop.
			if(isShow){
				return;
			}
			isShow = true;

			this.target = target;

			foreach(var t in tweeners){
				t.ResetToBeginning();
				t.PlayForward();
			}



			this.model = model;
			Debug.Log ("Show");

			foreach (var a in model.items.GroupBy(i => i).Select(g => new ItemPair(g.Key, g.Count())))
				Debug.Log (a);

			// Number of each item id that fits in the rucksack; these counts are used up below to
			// preselect icons.
			var itemIdAmount = GlobalObject.Instance.UserRucksack.CanAddItemAmount(this.model.ItemPairs);
			foreach (var kv in itemIdAmount)
				Debug.Log (string.Format ("item_id: {0}, amount: {1}", kv.Key, kv.Value));
			
			if(itemIcons.Count < model.items.Length){
				var count = model.items.Length - itemIcons.Count;
				for(var i = 0; i < count; i++){
					var icon = ResourceIcon.Create(gridTransform);
					icon.name = i.ToString();
					itemIcons.Add(icon);
					// The lambda captures this icon, so each click reports its own icon.
					icon.OnClick.Subscribe(_ => OnClickIcon(icon));
				}
			}

			for(int i = 0; i < itemIcons.Count; i++){
				var icon = itemIcons[i];

				icon.Reuse ();
				if(i < model.items.Length){
					var item_id = model.items[i];

					icon.Reuse();
					icon.Show();
					icon.Render(new ItemPair(item_id, 1), 0, ResourceIcon.AmountType.None, false);

					// Preselects until the fitting amount runs out; for example, three icons of
					// item 7 with amount 2 leave the third unselected.
					if (0 < itemIdAmount [item_id]) {
						itemIdAmount [model.items [i]]--;
						icon.Select ();
					}
				} else {
					icon.Hide ();
				}
			}

			myGameObject.SetActive(true);

			grid.repositionNow = true;
			reset = true;
		}

		public void Hide()
		{
			if(!isShow){
				return;
			}

			foreach(var t in tweeners){
				// isShow stays true until OnHide runs, so Show is still blocked while the popup
				// fades out.
				t.PlayReverse();
			}
		}

		void OnHide()
		{
			// Show's forward play also triggers this handler, so only a reverse play hides the
			// popup.
			if(tweeners[0].direction == AnimationOrTween.Direction.Reverse){
				isShow = false;
				myGameObject.SetActive(false);
			}
		}

		void SetSwipeIconVisibility()
		{
			var n = grid.Page;
			var currentPage = grid.CurrentPage;
		}
	}
}
