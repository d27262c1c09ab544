/*
 * Lists received presents and lets the player claim one. Render grows a pool of PresentBoxItem
 * rows from a prefab to match manager.Presents, draws each row and hides the rest. It runs on
 * enable and on every manager.OnChange, and a second OnChange subscription toggles the empty-list
 * label. A row's OnSelect leads to OnSelectItem, which checks that the inventory can take the item
 * before calling Get. isRunning blocks a second claim until that request finishes. OnDestroy
 * removes the row handlers and disposes all subscriptions.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using Island.Quest;

namespace Island.UI.Quest
{
	public class PresentBox : MyMonoBehaviour
	{
		protected GameObject prefab;

		protected PresentManager manager;
		
		protected UIScrollView scrollView;

		protected UIGrid grid;
		protected Transform gridTransform;

		protected List<PresentBoxItem> items = new List<PresentBoxItem>();

		protected GameObject noPresent;

		protected bool isRunning;

		protected CompositeDisposable disposables = new CompositeDisposable();

		protected override void Awake ()
		{
			base.Awake ();

			prefab = Pool.Load<GameObject> ("Prefabs/UI/Quest/PresentBoxItem");

			manager = FindObjectOfType<PresentManager> ();

			grid = cachedTransform.Find ("ScrollView/Grid").GetComponent<UIGrid> ();
			gridTransform = grid.transform;
			scrollView = cachedTransform.Find ("ScrollView").GetComponent<UIScrollView> ();

			noPresent = cachedTransform.Find ("Label").gameObject;

			manager.OnChange
				.Subscribe (e => Render ())
				.AddTo (disposables);

			manager.OnChange
				.Select (_ => manager.Presents)
				.Select (p => p.Count == 0)
				.Subscribe (isNoPresent => noPresent.SetActive (isNoPresent))
				.AddTo (disposables);
		}

		protected void OnEnable ()
		{
			Render ();
			scrollView.ResetPosition ();
		}

		protected void Render ()
		{
			// For example, 5 presents and 3 rows create 2 more rows; with fewer presents, the
			// extra rows are only deactivated.
			var diff = manager.Presents.Count - items.Count;
			if (0 < diff) {
				for (int i = 0; i < diff; i++) {
					var go = GameObject.Instantiate (prefab) as GameObject;
					go.transform.parent = gridTransform;
					go.transform.localScale = Vector3.one;
					var item = go.GetComponent<PresentBoxItem> ();
					item.OnSelect += OnSelectItem;

					items.Add (item);
				}
			}

			for (int i = 0; i < items.Count; i++) {
				var item = items [i];
				if (i < manager.Presents.Count) {
					var model = manager.Presents [i];
					item.Render (model);
					item.gameObject.SetActive (true);
				} else {
					item.gameObject.SetActive (false);
				}
			}

			grid.repositionNow = true;
			// The scroll reset waits for the next update, because the grid repositions then.
			scrollView.ResetPositionOnNextUpdate ();
		}

		protected void OnSelectItem(Model.Quest.Present model){
			if (isRunning) {
				return;
			}

			// A full inventory stops the claim before any request is made.
			if (!Island.Quest.QuestManager.Instance.Inventory.CanAddItem (model.item.ToArray ())) {
				MessageNotice.Instance.Show ("リュックが一杯です！");
				return;
			}

			isRunning = true;
			model.Get()
				.Finally(() => isRunning = false)
				.Subscribe (e => {
				})
				.AddTo (disposables);
		}

		protected void OnDestroy()
		{
			foreach (var item in items) {
				item.OnSelect -= OnSelectItem;
			}
			items.Clear ();
			disposables.Dispose ();
		}
	}
}
