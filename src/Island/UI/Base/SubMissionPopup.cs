/*
 * Shows a popup that lists a mission's sub-missions in a scrolling grid. SetMission must be called
 * before the popup is shown, because PrepareFromBeforeShow calls Render, and Render reads
 * mission.sub_missions. Item rows are kept in items and reused on later renders. Rows beyond the
 * current count are hidden rather than destroyed. The click subscription on the positive button
 * lives until OnDestroy disposes it.
 */
namespace Island.UI.Base
{
	public class SubMissionPopup : AbstractPopup
	{
		protected UIScrollView scrollView;
		protected UIGrid grid;
		protected Island.Model.Mission mission;
		protected System.IDisposable disposable;
		protected System.Collections.Generic.List<SubMissionPopupItem> items = new System.Collections.Generic.List<SubMissionPopupItem>();

		public static Island.UI.Base.SubMissionPopup Create ()
		{
			UnityEngine.GameObject go = Util.Instantiate("Prefabs/NewUI/Base/SubMissionPopup");
			return go.GetComponent<Island.UI.Base.SubMissionPopup>();
		}

		protected override void Awake ()
		{
			base.Awake();
			scrollView = cachedTransform.Find("Frame/ScrollView").GetComponent<UIScrollView>();
			grid = cachedTransform.Find("Frame/ScrollView/Grid").GetComponent<UIGrid>();
			UIButton positive = cachedTransform.Find("Frame/Positive").GetComponent<UIButton>();
			// Clicking the positive button pops one fragment. The subscription is kept in
			// disposable so that OnDestroy can release it.
			disposable = UniRx.ObservableExtensions.Subscribe(NGUIExtensions.AsClickObservable(positive), _ => Fragments.Pop(1, false));
		}

		public Island.UI.Base.SubMissionPopup SetMission (Island.Model.Mission mission)
		{
			this.mission = mission;
			return this;
		}

		protected override System.IObservable<UniRx.Unit> PrepareFromBeforeShow ()
		{
			Render();
			return base.PrepareFromBeforeShow();
		}

		protected void Render ()
		{
			// Only missing rows are created. With 5 sub-missions and 3 items, 2 rows are added.
			// With 2 sub-missions and 5 items, missing is -3, so the loop does nothing and the
			// second loop hides rows 2 to 4.
			int missing = mission.sub_missions.Count - items.Count;
			for (int i = 0; i < missing; i++)
			{
				items.Add(SubMissionPopupItem.Create(grid.transform));
			}
			for (int i = 0; i < items.Count; i++)
			{
				SubMissionPopupItem item = items[i];
				if (i < mission.sub_missions.Count)
				{
					Island.Model.Mission.SubMission subMission = mission.sub_missions[i];
					item.Render(subMission);
					item.Show();
				}
				else
				{
					item.Hide();
				}
			}
			// The grid is flagged to lay out again and the scroll view is reset after that, so
			// shown and hidden rows take their new places.
			grid.repositionNow = true;
			NGUIExtensions.ResetPositionOnNextUpdate(scrollView, 2);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			disposable.Dispose();
		}
	}
}
