using System;
using System.Linq;
using UnityEngine;
using UniRx;
using LitJson;
using Island.Base;
using Island.Model;

namespace Island.UI.Base
{
	/// <summary>
	/// A visiting NPC's delivery request: hand over the asked items for coins, experience (and a rare item), or refuse.
	/// </summary>
	public class DeliveryNpcPopup : PopupContent<DeliveryNpcPopup>
	{
		public CampDeliveryNPC Npc { get; private set; }

		public static DeliveryNpcPopup Create()
		{
			return CreateInstance<DeliveryNpcPopup>("Prefabs/NewUI/Base/DeliveryNpcPopup");
		}

		public DeliveryNpcPopup SetNPC(CampDeliveryNPC npc)
		{
			Npc = npc;
			var model = npc.Model;
			var label = myTransform.Find("Label");
			if (label != null) {
				label.GetComponent<UILabel>().text = string.Join("\n", model.request_item.Select(p => string.Format("{0} x{1}", Island.Master.Item.Get(p.item_id).name, p.amount)).ToArray());
			}
			SetTitle("おとどけ");
			SetPositive("わたす", Accept);
			SetNegative("ことわる", Reject);
			return this;
		}

		void Accept()
		{
			var model = Npc.Model;
			var warehouse = GlobalObject.Instance.UserWarehouse;
			if (!warehouse.CanConsumeItem(model.request_item)) {
				MessageNotice.Instance.Show("アイテムが足りません");
				return;
			}
			model.Accept().Subscribe(_ => {
				warehouse.ConsumeItem(model.request_item);
				User.Instance.AddCoin(model.coin);
				User.Instance.AddExp(model.exp);
				if (model.rare_item_id != 0) warehouse.Add(new ItemPair(model.rare_item_id, model.rare_item_amount));
			});
			Fragments.Pop();
		}

		void Reject()
		{
			Npc.Model.Reject().Subscribe(_ => { });
			Fragments.Pop();
		}
	}

	/// <summary>
	/// The kiosk NPC's shop: one buy button per thing it sells, paid in coins.
	/// </summary>
	public class BaitenDeliveryNpcPopup : PopupContent<BaitenDeliveryNpcPopup>
	{
		public BaitenDeliveryNpc Model { get; private set; }
		public CampBaitenDeliveryNPC Npc { get; private set; }

		public static BaitenDeliveryNpcPopup Create()
		{
			return CreateInstance<BaitenDeliveryNpcPopup>("Prefabs/NewUI/Base/BaitenDeliveryNpcPopup");
		}

		public BaitenDeliveryNpcPopup Init(BaitenDeliveryNpc model, CampBaitenDeliveryNPC npc)
		{
			Model = model;
			Npc = npc;
			SetTitle("ばいてん");
			var items = myTransform.Find("Items") ?? myTransform;
			for (int i = 0; i < model.sell_item.Count; i++) {
				var resource_id = model.sell_item[i].resource_id;
				var go = new GameObject("Item" + i);
				go.transform.parent = items;
				EventDelegate.Add(go.AddComponent<UIButton>().onClick, () => Buy(resource_id).Subscribe(_ => { }, e => MessageNotice.Instance.Show(e.Message)));
			}
			return this;
		}

		/// <summary>
		/// Buys one of the resource; when all is sold the popup closes.
		/// </summary>
		public IObservable<RequestObject> Buy(int resource_id)
		{
			return Model.Buy(resource_id, Npc.transform.position).Do(_ => {
				if (Model.IsSoldOut) Fragments.Pop();
			});
		}
	}

	/// <summary>
	/// The login bonus of the day; its stream ends when the player closes it.
	/// </summary>
	public class LoginBonus : MyMonoBehaviour
	{
		Subject<Unit> closed;

		protected override void Awake()
		{
			base.Awake();
			var close = myTransform.Find("Close/Button");
			if (close != null) EventDelegate.Add(close.GetComponent<UIButton>().onClick, Close);
		}

		/// <summary>
		/// Hidden once the scene has found it (after every Awake), unless already showing.
		/// </summary>
		protected void Start()
		{
			if (closed == null) myGameObject.SetActive(false);
		}

		public IObservable<Unit> InitAndShow(JsonData login_bonus)
		{
			closed = new Subject<Unit>();
			var label = myTransform.Find("Label");
			if (label != null) label.GetComponent<UILabel>().text = login_bonus.ToJson();
			myGameObject.SetActive(true);
			return closed;
		}

		public void Close()
		{
			myGameObject.SetActive(false);
			if (closed == null) return;
			var c = closed;
			closed = null;
			c.OnNext(Unit.Default);
			c.OnCompleted();
		}
	}

	/// <summary>
	/// The mark over a farm that can take manure.
	/// </summary>
	public class ManureBillboard : MyMonoBehaviour
	{
		public void Show() { myGameObject.SetActive(true); }
		public void Hide() { myGameObject.SetActive(false); }
	}

	/// <summary>
	/// The light over the home while the player stands on trash there.
	/// </summary>
	public class HomeBillboard : MyMonoBehaviour
	{
		public void Init()
		{
			myGameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The dream note's page of mission categories: the open ones by name; a tap opens its missions.
	/// </summary>
	public class MissionCategoryBlock : AbstractDreamNoteBlock
	{
		protected MissionBlock missionBlock;

		protected override void Awake()
		{
			base.Awake();
			missionBlock = FindObjectOfType<MissionBlock>();
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			var list = myTransform.Find("Categories");
			Rows.Clear(list);
			foreach (var category in GlobalObject.Instance.UserMissionCategories.Where(c => c.Opened)) {
				var c = category;
				Rows.Add(list, c.Master.name, () => {
					missionBlock.SetCategory(c);
					missionBlock.PushTo(true);
				});
			}
			return base.PrepareFromBeforeShow();
		}
	}

	/// <summary>
	/// The dream note's page of one category's missions (of the stage chosen, when the world map pushed it), with one mission
	/// selected (or just cleared).
	/// </summary>
	public class MissionBlock : AbstractDreamNoteBlock
	{
		public MissionCategory Category { get; private set; }
		public Mission SelectedMission { get; private set; }
		public Mission ClearMission { get; private set; }

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			Render();
			return base.PrepareFromBeforeShow();
		}

		/// <summary>
		/// The category's name and missions (a tap selects one), and the selected mission's name, description and
		/// sub-missions; a selection the list does not hold is dropped.
		/// </summary>
		void Render()
		{
			Transform missions = myTransform.Find("Missions"), subs = myTransform.Find("Mission/SubMissions");
			Rows.Clear(missions);
			Rows.Clear(subs);
			var list = (WorldMapManager.swWorldMap ? GlobalObject.Instance.UserMissions.Where(m => m.Master.stage_id == WorldMapManager.selStageId)
				: Category != null ? Category.Missions : Enumerable.Empty<Mission>()).ToList();
			if (SelectedMission != null && !list.Any(m => m.mission_id == SelectedMission.mission_id)) SelectedMission = null;
			var selected = SelectedMission != null ? SelectedMission.Master : null;
			myTransform.Find("Category").GetComponent<UILabel>().text = Category != null ? Category.Master.name : "";
			myTransform.Find("Mission/Name").GetComponent<UILabel>().text = selected != null ? selected.name : "";
			myTransform.Find("Mission/Description").GetComponent<UILabel>().text = selected != null ? selected.description : "";
			foreach (var mission in list) {
				var m = mission;
				Rows.Add(missions, m.Master.name, () => { SelectedMission = m; Render(); });
			}
			foreach (var sub in SelectedMission != null ? SelectedMission.sub_missions : Enumerable.Empty<Mission.SubMission>())
				SubMissionPopupItem.Create(subs).Render(sub);
		}

		public void SetCategory(MissionCategory category)
		{
			Category = category;
			SelectedMission = null;
			ClearMission = null;
		}

		public void SetInitSelectedMission(Mission mission)
		{
			SelectedMission = mission;
		}

		public void SetClearMission(Mission mission)
		{
			ClearMission = mission;
			SelectedMission = mission;
		}

		/// <summary>
		/// The quest button goes on with the selected mission; when a matching room's stage starts, every member takes the
		/// stage and the room into the quest.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			EventDelegate.Add(myTransform.Find("Quest/Button").GetComponent<UIButton>().onClick, OnClickQuest);
			NetworkManager.OnEventCall.Where(e => e.eventCode == CustomEventCode.StageStart)
				.Do(_ => { if (PhotonNetwork.isMasterClient) NetworkManager.PreloadStage(); })
				.SelectMany(_ => NetworkManager.OnEventCall.Where(e => e.eventCode == CustomEventCode.PreloadStage).Take(1))
				.Subscribe(e => {
					GlobalObject.Instance.NextQuestData = new Island.Model.Quest.StageStart(e.GetHash());
					GlobalObject.Instance.CurrentRoomData = NetworkManager.Room.Value;
					SceneManager.Instance.ChangeToQuestScene();
				}).AddTo(disposables);
		}

		/// <summary>
		/// With nothing selected nothing happens; a quest for one starts at once; one for more opens the matching room,
		/// which connects and lists the mission's rooms.
		/// </summary>
		void OnClickQuest()
		{
			if (SelectedMission == null) return;
			var mission = SelectedMission.Master;
			if (mission.stage_id == 0) return;
			GlobalObject.Instance.SelectQuestMissionId = mission.mission_id;
			if (mission.max_player == 1) {
				SceneManager.Instance.ChangeToQuestScene();
				return;
			}
			var rooms = myTransform.parent.Find("MatchingRoom/Rooms");
			rooms.parent.gameObject.SetActive(true);
			foreach (Transform row in rooms) Destroy(row.gameObject);
			NetworkManager.Connect().SelectMany(_ => NetworkManager.GetRoomList(mission.mission_id)).Subscribe(list => {
				foreach (var room in list) {
					var row = MatchingRobbyRoom.Create(rooms);
					row.Render(room);
					row.Show();
				}
			});
		}
	}
}
