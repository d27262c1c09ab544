using LitJson;
using Island.Model;
using Island.Model.Quest;

namespace Island
{
	/// <summary>
	/// Session state handed between the camp, a friend's camp, the matching room and the quest:
	/// the player's stock, camp models, missions and the quest being played.
	/// </summary>
	public class GlobalObject
	{
		static GlobalObject instance;

		public static GlobalObject Instance
		{
			get { return instance ?? (instance = new GlobalObject()); }
		}

		public Warehouse UserWarehouse { get; private set; }
		public Rucksack UserRucksack { get; private set; }
		public MapModel<Content> UserMapModel { get; set; }
		/// <summary>
		/// Facilities put away in storage.
		/// </summary>
		public MapModel<Content> UserStoreMapModel { get; private set; }
		public Recipes<Recipe> UserRecipeModel { get; set; }
		public Trashs<Trash> UserTrash { get; private set; }
		/// <summary>
		/// Trash of the friend whose camp is being visited.
		/// </summary>
		public Trashs<Trash> FriendTrash { get; set; }
		public Missions UserMissions { get; private set; }
		public MissionCategories UserMissionCategories { get; private set; }
		public DeliveryNpcs<DeliveryNpc> UserDeliveryNpcs { get; private set; }
		public DeliveryNpcs<BaitenDeliveryNpc> UserBaitenDeliveryNpcs { get; private set; }
		public Informations Informations { get; private set; }
		public ReactiveProperty<int> GiftCount { get; private set; }
		public ReactiveProperty<int> NewFollowerCount { get; private set; }

		public int UserNextMissionId { get; set; }
		public int SelectQuestMissionId { get; set; }
		public Master.Mission SelectMission { get { return Master.Mission.Get(SelectQuestMissionId); } }
		public StageStart NextQuestData { get; set; }
		public StageClear ClearedQuestData { get; set; }
		public int ClearedQuestMissionId { get; set; }
		public RoomData CurrentRoomData { get; set; }
		/// <summary>
		/// User whose camp is being visited; 0 in the own camp.
		/// </summary>
		public int UserIdForFriendBase { get; set; }
		/// <summary>
		/// Set by the title's cache-clear button; the download scene clears the caches once.
		/// </summary>
		public bool ForceCacheClear { get; set; }

		GlobalObject()
		{
			UserWarehouse = new Warehouse();
			UserRucksack = new Rucksack(-1);
			UserMissions = new Missions();
			UserMissionCategories = new MissionCategories();
			UserDeliveryNpcs = new DeliveryNpcs<DeliveryNpc>();
			UserBaitenDeliveryNpcs = new DeliveryNpcs<BaitenDeliveryNpc>();
			Informations = new Informations();
			GiftCount = new ReactiveProperty<int>(0);
			NewFollowerCount = new ReactiveProperty<int>(0);
			UserStoreMapModel = new MapModel<Content>();
			UserRecipeModel = new Recipes<Recipe>();
			ResetCamp(User.Instance.user_info);
			// Entering the camp reads its map and trash again from Camp/index.
			SceneManager.OnChangeScene += scene => {
				if (scene == "Base") ResetCamp(User.Instance.user_info);
			};
		}

		/// <summary>
		/// Starts the player's session models from the top data: a warehouse that follows the
		/// equipped avatar, a rucksack of item_cnt_max_quest slots and, where the answer has
		/// them, both stocks, stored facilities and running combines.
		/// </summary>
		public void Import(JsonData json, User user)
		{
			UserWarehouse.Dispose();
			UserWarehouse = new Warehouse(user.user_info.avatar);
			UserRucksack.Dispose();
			UserRucksack = new Rucksack(user.item_cnt_max_quest);
			UserStoreMapModel = new MapModel<Content>();
			UserStoreMapModel.SetUser(user.user_info);
			UserRecipeModel = new Recipes<Recipe>();
			if (Util.JsonDataContainsKey(json, "camp_item_list")) UserWarehouse.Import(json["camp_item_list"]);
			if (Util.JsonDataContainsKey(json, "quest_item_list")) UserRucksack.Import(json["quest_item_list"]);
			if (Util.JsonDataContainsKey(json, "store_obj_list")) UserStoreMapModel.Import(json["store_obj_list"]);
			if (Util.JsonDataContainsKey(json, "obj_combine_list")) UserRecipeModel.Import(json["obj_combine_list"]);
			ResetCamp(user.user_info);
		}

		/// <summary>
		/// Empties the camp map and trash.
		/// </summary>
		void ResetCamp(UserInfo userInfo)
		{
			UserMapModel = new MapModel<Content>();
			UserMapModel.SetUser(userInfo);
			UserTrash = new Trashs<Trash>();
		}
	}
}
