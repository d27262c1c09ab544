/*
 * Shows the player's current camp mission title and progress as a tappable panel, and provides a
 * prefab-backed item icon for missions. MissionProgress waits for the base entry point's
 * LoadProgress, then follows the user's camp_mission: a mission id of 0 hides the panel, and any
 * other id fills in the title and current/clear counts and shows it. Tapping while a mission is
 * set opens MissionBlock preselected on that mission's category and entry.
 */
using UnityEngine;
using Island.Tutorial;
using Island.UI;
using System.Linq;
using UniRx;
using LitJson;

namespace Island.UI.Base
{
	public class MissionProgress : MyMonoBehaviour
	{
		public MissionProgress()
		{
		}

		protected UILabel title;
		protected UILabel progress;
		protected MissionBlock missionBlock;
		protected Island.Master.Mission mission;

		protected CompositeDisposable disposables = new CompositeDisposable();

		protected override void Awake()
		{
			base.Awake();

			title = myTransform.Find("Title").GetComponent<UILabel>();
			progress = myTransform.Find("RateValue").GetComponent<UILabel>();
			missionBlock = GameObject.FindObjectOfType<MissionBlock>();

			this.GetComponent<UIButton>().AsClickObservable().Subscribe(_ =>
			{
				if(mission != null)
				{
					missionBlock.SetCategory(GlobalObject.Instance.UserMissionCategories.SingleOrDefault(m => m.category_id == mission.category_id));
					// Single throws if the user mission list has no entry, or more than one, for
					// this id, while the category lookup passes null when none matches.
					missionBlock.SetInitSelectedMission(GlobalObject.Instance.UserMissions.Single(m => m.mission_id == mission.mission_id));
					Fragments.Push(missionBlock);
				}
			});
			GameObject.FindObjectOfType<Island.Base.BaseEntryPoint>().LoadProgress
				.Subscribe(() => 
					Singleton<Island.Model.User>.Instance.camp_mission.Subscribe( (Island.Model.User.CampMission campMission)=>{
						if( campMission.mission_id.Value == 0 ) {
							mission = null;
							Hide();
						} else {
							mission = Island.Master.Mission.Get( campMission.mission_id.Value );
							title.text = mission.sub_description;
							// e.g. current 3 of clear 10 shows "3/10".
							progress.text = string.Format("{0}/{1}",campMission.current_value.Value,campMission.clear_value);
							Show();
						}
			}).AddTo(disposables));
			// Starts hidden until a camp mission value with a non-zero id arrives.
			Hide();
		}

		protected void Show()
		{
			myGameObject.SetActive(true);
		}

		protected void Hide()
		{
			myGameObject.SetActive(false);
		}

		protected void OnDestroy()
		{
			disposables.Dispose();
		}
	}

	//ミッションで表示するアイテム
	public class MissionGetItem : MyMonoBehaviour
	{
		public static MissionGetItem Create(Transform parent)
		{
			// Instantiates the prefab under parent at unit scale and returns its component.
			var go = Util.Instantiate("Prefabs/NewUI/Base/MissionGetItem");
			go.transform.parent = parent;
			go.transform.localScale = Vector3.one;
			return go.GetComponent<MissionGetItem>();
		}

		protected Icon icon;

		protected override void Awake()
		{
			base.Awake();
			icon = myTransform.Find("Icon").GetComponent<Icon>();
		}

		public void Render(Island.Master.Item item)
		{
			icon.Render(item);
		}

		public void Show()
		{
			myGameObject.SetActive(true);
		}

		public void Hide()
		{
			myGameObject.SetActive(false);
		}
		
	}
}
