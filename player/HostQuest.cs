// The host's quest part: the Quest scene's objects, the quest prefabs (art blank) and, as the asset bundles would,
// the stage's map chips, nav meshes, motion clips and object prefabs in Pool's cache; the room server's stage data from
// the master data.
using System;
using System.Linq;
using UnityEngine;
using Island.Master;
using Island.Quest;
using Island.UI.Quest;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Player {
	public static partial class Host {
		static partial void RegisterQuest() {
			RoomServer.StageData = MasterStage;
			// An item id missing from the master data gives 0 stamina instead of failing; the
			// tension lookup below does the same.
			RoomServer.ItemStamina = id => { var item = Island.Master.Item.Get(id); return item == null ? 0 : item.stamina; };
			RoomServer.ItemTension = id => { var item = Island.Master.Item.Get(id); return item == null ? 0 : item.tension; };
			// QuestScene calls RoomServer.StageData, so the stage data above must be set before
			// the Quest scene is built.
			EngineLoop.RegisterScene("Quest", QuestScene);
			EngineLoop.RegisterScene("QuestResult", QuestResultScene);
			// The players' motion clips and tools (bundles AnimationsCommon and PrefabsCommon), blank.
			EngineLoop.RegisterBundleAsset("Animations/Common/Player/", path => {
				// Cuts the 25 characters of the "Animations/Common/Player/" prefix, so a request
				// for that prefix followed by "Run" gives a clip named "Run".
				var clip = path.Substring(25);
				// Every clip lasts one second. Names containing Stand, Walk or Run loop, and every
				// other clip holds its last frame.
				return new AnimationClip { name = clip, length = 1f, wrapMode = clip.Contains("Stand") || clip.Contains("Walk") || clip.Contains("Run") ? WrapMode.Loop : WrapMode.ClampForever };
			});
			// Each tool is a bare GameObject named after the last part of its path. The factory
			// captures this iteration's tool, so each prefab keeps its own name.
			foreach (var tool in new[] { "600101_Axe", "600201_Pickaxe", "600401_Spear", "600501_FishingRod" })
				Bundle("Prefabs/Common/" + tool, EngineLoop.Prefab(() => new GameObject(tool)));
			// The bow prefab is the only tool with children, a bow and an arrow.
			Bundle("Prefabs/Common/600301_BowAndArrow", EngineLoop.Prefab(() => {
				var g = new GameObject("600301_BowAndArrow");
				Child(g, "bow");
				Child(g, "arrow");
				return g;
			}));
			foreach (var fx in new[] { "FX/tension_hi", "FX/tention_low_3d", "FX/tention_up_3d", "FX/tention_dw_3d", "FX/stamina_up",
				"FX/Fx_Gateway_start", "FX/Fx_Gateway_goal", "FX/Fx_Gateway_arrow_White", "FX/Fx_Gateway_arrow", "FX/Fx_Gateway_exclamation",
				"FX/Fx_GateChange", "FX/Fx_GateChange2" }) {
				// The factory runs later, so it captures this iteration's copy of the path.
				var name = fx;
				Prefab(name, () => {
					// Drops the "FX/" prefix, so "FX/stamina_up" makes an object named
					// "stamina_up".
					var g = new GameObject(name.Substring(3));
					// A gateway's effect comes in with its first animation and goes (killed) with its last.
					if (name.Contains("Gate")) {
						// Every Fx_Gateway and Fx_GateChange path contains "Gate"; the tension and
						// stamina effects do not, so they stay empty objects. Both animations
						// start disabled, so neither runs until something enables it.
						g.AddComponent<nk_MeshAnime>().enabled = false;
						var leave = g.AddComponent<nk_MeshAnime>();
						leave.EndMode = nk_MeshAnime.Mode.Kill;
						leave.enabled = false;
					}
					return g;
				});
			}
			// The components and child paths are all in place before CharacterAnimation and Player
			// are added, so both scripts find them when they first wake. The other prefabs below
			// also add their script last.
			Prefab("Prefabs/Quest/Player", () => {
				var g = new GameObject("Player", typeof(PhotonView), typeof(CharacterController), typeof(BoxCollider), typeof(UnityEngine.Animation));
				Child(g, "MeshParent/SkillParent");
				Child(g, "motionFx");
				Child(g, "MeshParent/Avatar/loc_R_hand");
				Child(g, "MeshParent/Avatar/loc_L_hand");
				g.AddComponent<CharacterAnimation>();
				g.AddComponent<Island.Quest.Player>();
				return g;
			});
			Prefab("Prefabs/UI/Quest/PlayerBillboard", () => {
				// Name, tension, talk, remaining time and the three rating children exist before
				// PlayerBillboard is added.
				var g = new GameObject("PlayerBillboard", typeof(PhotonView), typeof(UIBillboard));
				Child(g, "Container/Name", typeof(UILabel));
				foreach (var s in new[] { "Container/Tension", "Container/Talk" }) Child(g, s, typeof(UISprite));
				Child(g, "Container/RemainingTime", typeof(UILabel));
				foreach (var s in new[] { "Container/disp_great", "Container/disp_good", "Container/disp_excellent" }) Child(g, s);
				g.AddComponent<PlayerBillboard>();
				return g;
			});
			Prefab("Prefabs/Quest/QuestItem", () => {
				var g = new GameObject("QuestItem", typeof(SphereCollider));
				Child(g, "fx");
				g.AddComponent<QuestItem>();
				return g;
			});
			Prefab("Prefabs/Quest/DropItem", () => {
				var g = new GameObject("DropItem", typeof(SphereCollider));
				g.AddComponent<DropItem>();
				return g;
			});
			Prefab("Prefabs/UI/Quest/TimelineLog", () => {
				var g = new GameObject("TimelineLog");
				Child(g, "Container/Message/Label", typeof(UILabel));
				g.AddComponent<TimelineLog>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/ResourceIcon", () => {
				var g = new GameObject("ResourceIcon", typeof(UIWidget), typeof(Island.UIButton), typeof(BoxCollider), typeof(UIStretch));
				// The path's suffix picks the component: the Sprite child gets a UISprite and the
				// Texture child gets a UITexture.
				foreach (var s in new[] { "Container/Icon/Sprite", "Container/Icon/Texture" }) Child(g, s, s.EndsWith("Sprite") ? typeof(UISprite) : typeof(UITexture));
				// The icon's own widget and Icon script are added only after its Sprite and
				// Texture children exist.
				Child(g, "Container/Icon", typeof(UIWidget), typeof(Island.UI.Icon));
				foreach (var s in new[] { "Container/Name", "Container/Amount" }) Child(g, s, typeof(UILabel));
				Child(g, "Container/Selected");
				Child(g, "Container/SubComponents/Item/Background/Color", typeof(UISprite));
				Child(g, "Container/SubComponents/Item/SubAmount", typeof(UILabel));
				Child(g, "Container/SubComponents/Item/New");
				// Four bare facility children are made, from
				// "Container/SubComponents/Facility/Background" through ".../Question".
				foreach (var part in new[] { "Background", "NameBg", "Label", "Question" }) Child(g, "Container/SubComponents/Facility/" + part);
				Child(g, "Container/SubComponents/DiamondCoin");
				return g;
			});
			Prefab("Prefabs/UI/Quest/FanLine", () => {
				var g = new GameObject("FanLine", typeof(BoxCollider), typeof(TweenAlpha), typeof(UIWidget), typeof(UIPanel));
				g.AddComponent<FanLine>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/FanIcon", () => {
				var g = new GameObject("FanIcon", typeof(UISprite));
				foreach (var s in new[] { "Container/CategoryType", "Container/Amount" }) Child(g, s, typeof(UILabel));
				Child(g, "Container/CoolTime", typeof(UISprite));
				Child(g, "Container/Icon/Sprite", typeof(UISprite));
				Child(g, "Container/Icon/Texture", typeof(UITexture));
				// As in ResourceIcon, the Icon script comes after its Sprite and Texture children.
				Child(g, "Container/Icon", typeof(UIWidget), typeof(Island.UI.Icon));
				// Container gets its UIEventListener after all its children are made.
				Child(g, "Container", typeof(UIEventListener));
				Child(g, "Arrow");
				g.AddComponent<FanIcon>();
				return g;
			});
			Prefab("Prefabs/UI/Quest/PresentBoxItem", () => {
				var g = new GameObject("PresentBoxItem", typeof(UIWidget));
				Child(g, "Icon", typeof(UIWidget));
				Child(g, "PlayerName", typeof(UILabel));
				Child(g, "Button", typeof(Island.UIButton));
				g.AddComponent<PresentBoxItem>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/ErrorPopup", () => {
				var g = new GameObject("ErrorPopup", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel));
				g.AddComponent<Island.UI.ErrorPopup>();
				return g;
			});
		}

		/// <summary>
		/// The stage a room plays, built from the master data: the stage's tiles, the gather objects and field items on each,
		/// the drops of each object and the mission's sub-missions (for the room).
		/// </summary>
		public static Hashtable MasterStage(int mission_id) {
			// An unknown mission id returns null before any stage query runs.
			var mission = Island.Master.Mission.Get(mission_id);
			if (mission == null) return null;
			// Single throws unless exactly one stage row matches the mission's stage_id.
			var stage = DB.Query("select * from m_stage where stage_id=$1", mission.stage_id).Single();
			// The stage's gather objects are read once and reused, both for each tile's list and
			// for m_gather_object.
			var objects = DB.Query("select * from m_gather_object where stage_id=$1", mission.stage_id);
			// One Hashtable is built per tile of the stage's tile set, each cast to object so the
			// arrays are object[]. Each tile runs its own query for its field items. The rotation
			// in degrees becomes quarter turns, so 270 gives 3. A gather object goes only into the
			// list of the tile with its x and y. Its id is unboxed as int and then widened to
			// long.
			var tiles = DB.Query("select * from m_stage_tile where tile_set_id=$1", stage["tile_set_id"]).Select(t => (object)new Hashtable {
				{ "x", t["x"] }, { "y", t["y"] }, { "tile_code", t["tile_code"] }, { "start_flag", t["start_flag"] }, { "goal_flag", t["goal_flag"] },
				{ "rotation", (int)t["rotation"] / 90 },
				{ "drop_item_list", DB.Query("select * from m_stage_item where tile_set_id=$1 and x=$2 and y=$3", stage["tile_set_id"], t["x"], t["y"]).Select(i => (object)new Hashtable {
					{ "item_id", i["item_id"] }, { "amount", i["amount"] }, { "area_index", i["area_index"] }, { "x", i["item_x"] }, { "y", i["item_y"] } }).ToArray() },
				{ "gather_object_list", objects.Where(o => (int)o["x"] == (int)t["x"] && (int)o["y"] == (int)t["y"]).Select(o => (object)new Hashtable {
					{ "obj_id", (long)(int)o["gather_object_id"] }, { "place", o["place"] }, { "x", o["x"] }, { "y", o["y"] }, { "rank", 1 }, { "max_hp", o["hp"] }, { "hp", o["hp"] },
					{ "combo", 0 }, { "animal_id", o["animal_id"] }, { "attack", 0 }, { "guard_gateway", 0 }, { "gather_type", o["gather_type"] } }).ToArray() },
			}).ToArray();
			// A nonzero clear_type wins. Otherwise a nonzero clear_item_id makes it GatherItem,
			// and if both are 0 it is GoalGate. For example, clear_type 0 with clear_item_id 5
			// gives GatherItem.
			int clearType = (int)stage["clear_type"] != 0 ? (int)stage["clear_type"] : (int)stage["clear_item_id"] != 0 ? (int)QuestMissionType.GatherItem : (int)QuestMissionType.GoalGate;
			// mission_time_fixed and stage_first_flag are always 0, and every object and gather
			// item gets rank 1. m_gather_item joins each drop to its object's gather_type, so
			// drops are listed by type, not by object.
			return new Hashtable {
				{ "mission_id", mission_id }, { "clear_type", clearType }, { "tile_set_id", stage["tile_set_id"] }, { "mission_time", stage["mission_time"] }, { "mission_time_fixed", 0 },
				{ "stage_first_flag", 0 }, { "tile_list", tiles },
				{ "clear_item", new Hashtable { { "item_id", stage["clear_item_id"] }, { "amount", stage["clear_item_amount"] } } },
				{ "m_gather_object", objects.Select(o => (object)new Hashtable { { "gather_type", o["gather_type"] }, { "animal_id", o["animal_id"] }, { "prefab_name", o["prefab_name"] } }).ToArray() },
				{ "m_gather_item", DB.Query("select o.gather_type, i.item_id, i.amount from m_gather_item i join m_gather_object o using (gather_object_id) where o.stage_id=$1", mission.stage_id)
					.Select(r => (object)new Hashtable { { "gather_type", r["gather_type"] }, { "rank", 1 }, { "item_id", r["item_id"] }, { "amount", r["amount"] } }).ToArray() },
				{ "m_mission_sub", DB.Query("select * from m_mission_sub where mission_id=$1", mission_id)
					.Select(r => (object)new Hashtable { { "sub_mission_id", r["sub_mission_id"] }, { "target_cd", r["target_cd"] }, { "target_id", r["target_id"] }, { "clear_value", r["clear_value"] } }).ToArray() },
			};
		}

		/// <summary>The result scene: its manager and the ranking block, a board for each of five players.</summary>
		static void QuestResultScene() {
			// The result UI hangs under the "Camera" child of UIScene's object.
			var ui = UIScene().transform.Find("Camera").gameObject;
			TitlePlate<Island.UI.TitlePlate>(ui.transform);
			var block = Child(ui, "RankingResultBlock");
			Child(block, "Frame/Button", typeof(Island.UIButton));
			// Five boards, Player0 to Player4, each get two containers, a texture, four labels, a
			// friend mark and a tension sprite.
			for (int i = 0; i < 5; i++) {
				var board = Child(block, "Frame/Player" + i);
				foreach (var s in new[] { "Container0", "Container1" }) Child(board, s, typeof(UIWidget));
				Child(board, "Texture", typeof(UITexture));
				foreach (var s in new[] { "Plate/PlayerName", "Plate/Lv", "Plate/Sprite/Stamina/Label", "Plate/Sprite/Item/Label" }) Child(board, s, typeof(UILabel));
				Child(board, "Plate/Friend");
				Child(board, "Plate/Tension/Sprite", typeof(UISprite));
			}
			// The guide: the bird (a child a pose), its line, the scenario's items and the tap overlay; the scenario the scene sets.
			var guide = Child(ui, "GuideScenario");
			// The guide is built inactive so the scripts added to it do not wake while their
			// fields are still unset. It is activated only after the bird, items, text and
			// scenario id are assigned.
			guide.SetActive(false);
			Child(guide, "Overlay", typeof(Island.UIButton));
			var bird = Child(guide, "Bird").AddComponent<Island.Tutorial.Bird>();
			// Seven pose children, Pose0 to Pose6, each with a sprite and a scale tween, become
			// the bird's objs in index order.
			bird.objs = Enumerable.Range(0, 7).Select(i => Child(bird.gameObject, "Pose" + i, typeof(SpriteRenderer), typeof(TweenScale))).ToArray();
			var items = Child(guide, "Items").AddComponent<Island.UI.GuideScenarioItemView>();
			// Fills slots 0 to 4 of the item view's two arrays with Items/Item0 to Item4 and the
			// Texture under each.
			for (int i = 0; i < 5; i++) {
				items.m_objItem[i] = Child(guide, "Items/Item" + i);
				items.m_itemTexture[i] = Get<UITexture>(guide, "Items/Item" + i + "/Texture");
			}
			var scenario = guide.AddComponent<Island.UI.QuestResult.GuideScenarioManager>();
			// The label and the typewriter share the Text child; the scenario keeps the
			// typewriter.
			scenario.m_textPlane = Child(guide, "Text", typeof(UILabel), typeof(Island.Tutorial.TypeWriterFx)).GetComponent<Island.Tutorial.TypeWriterFx>();
			scenario.m_viewItem = items;
			scenario.m_clsBird = bird;
			scenario.m_scenarioID = 1;
			guide.SetActive(true);
			// The manager is made last, so the ranking block and the guide it is given are already
			// built.
			var manager = new GameObject("QuestResultManager").AddComponent<Island.UI.QuestResult.QuestResultManager>();
			manager.ranking = block.AddComponent<Island.UI.QuestResult.RankingResultBlock>();
			manager.guide = scenario;
		}

		/// <summary>What the Quest scene holds, and what the stage's bundles hold.</summary>
		static void QuestScene() {
			// Registers the bundle assets of every mission that has a stage, each built through
			// the same StageData the room server uses. This way any mission's maps and objects can
			// load.
			foreach (var mission in DB.Query("select mission_id from m_mission where stage_id<>0"))
				StageAssets(new Island.Model.Quest.StageStart(RoomServer.StageData((int)mission["mission_id"])));
			var cameraRoot = new GameObject("TrackingCamera");
			var camera = Child(cameraRoot, "GameObject/Camera", typeof(Camera));
			// The tag lets Camera.main find this camera.
			camera.tag = "MainCamera";
			cameraRoot.AddComponent<TrackingCamera>();
			new GameObject("CameraCutManager", typeof(CameraCutManager));
			// The pad gets its own orthographic camera, separate from the tracking camera.
			var punicon = new GameObject("Punicon", typeof(Camera));
			punicon.GetComponent<Camera>().orthographic = true;
			Child(punicon, "GameObject/circle", typeof(MeshFilter));
			punicon.transform.Find("GameObject").localRotation = Quaternion.Euler(0, 180, 0);   // the pad faces the camera, as in the scene
			punicon.AddComponent<Punicon>();
			new GameObject("ObjectPool");
			new GameObject("RecastNavMeshQuery", typeof(RecastNavMeshQuery));
			new GameObject("EnemyPositionHolder", typeof(EnemyPositionHolder));
			new GameObject("MapManager", typeof(MapManager));
			new GameObject("InputManager", typeof(Island.Quest.InputManager));
			new GameObject("EasyTouch", typeof(EasyTouch));
			new GameObject("WeatherManager", typeof(WeatherManager));
			new GameObject("LeaderManager", typeof(LeaderManager));
			new GameObject("EffectManager", typeof(EffectManager));
			new GameObject("WinningCut1", typeof(CameraCut));
			new GameObject("WinningCut2", typeof(CameraCut));
			new GameObject("PresentManager", typeof(PresentManager));

			// An observer is made only when there is neither the singleton nor any observer in the
			// scene, so building the scene again adds no second one.
			if (OrientationObserver.Instance == null && UnityEngine.Object.FindObjectOfType<OrientationObserver>() == null)
				new GameObject("OrientationObserver", typeof(OrientationObserver));
			var root = new GameObject("UI Root", typeof(UIRoot));
			var ui = Child(root, "Camera", typeof(Camera), typeof(UICamera));
			foreach (var s in new[] { "FeverTimeText", "FeverTimeScreen", "CrisisScreen", "MissionComplete", "MissionFailure", "MissionFailureMulti", "Congratulations" })
				Child(ui, s);
			Child(ui, "MissionCompleteMulti/RemainingTime", typeof(UILabel));
			Child(ui, "MissionCompleteMulti", typeof(MissionCompleteMulti));
			foreach (var s in new[] { "Header/Coin/Button", "Header/Diamond/Button" }) Child(ui, s, typeof(Island.UIButton));
			Child(ui, "Header", typeof(Island.UI.Header));
			Child(ui, "Retire", typeof(Island.UIButton));
			// An orthographic size of 1 shows two units of height, which the root's scale below
			// maps to 640 pixels.
			ui.GetComponent<Camera>().orthographic = true;
			ui.GetComponent<Camera>().orthographicSize = 1;
			var chat = Child(ui, "Chat");
			Child(chat, "ScrollView/Label", typeof(UILabel));
			// The label under the scroll view is made before the scroll view's own component is
			// added.
			Child(chat, "ScrollView", typeof(UIScrollView));
			Child(chat, "Input/Container", typeof(UILabel), typeof(UIInput));
			chat.AddComponent<Chat>();
			Get<UIWidget>(ui, "CameraSliderBar").width = 400;
			Child(ui, "CameraSliderBar/Slider", typeof(BoxCollider), typeof(CameraSlider));
			Child(ui, "MessageNotice/Label", typeof(UILabel));
			Child(ui, "MessageNotice", typeof(Island.UI.MessageNotice));
			var start = Child(ui, "QuestStart");
			Child(start, "Label", typeof(UILabel));
			Child(start, "Exit");
			Child(start, "Icon");
			start.AddComponent<QuestStart>();
			var picker = Child(ui, "ItemPicker", typeof(UIWidget));
			Child(picker, "bg_white", typeof(UISprite));
			// The picker's grid pages four items per line and one item per column.
			var grid = Get<Island.UI.UIGridPaging>(picker, "Items/Grid");
			grid.maxPerLine = 4;
			grid.maxPerColumn = 1;
			Child(picker, "Button", typeof(Island.UIButton));
			Child(picker, "Tween", typeof(TweenAlpha));
			picker.AddComponent<ItemPicker>();
			var lockOn = Child(ui, "LockOnCircle");
			Child(lockOn, "Cancel", typeof(Island.UIButton));
			// Each lock-on circle the component makes comes from a bare "Circle" object.
			lockOn.AddComponent<LockOnCircle>().Prefab = EngineLoop.Prefab(() => new GameObject("Circle"));
			Child(ui, "FanMenu", typeof(UIWidget), typeof(TweenAlpha), typeof(FanMenu));
			var disconnected = Child(ui, "QuestDisconnected");
			foreach (var s in new[] { "Reconnect", "GoCamp" }) Child(disconnected, s, typeof(Island.UIButton));
			Child(disconnected, "Bg", typeof(TweenScale));
			disconnected.AddComponent<QuestDisconnected>();
			Child(ui, "ContributionRateList/Label", typeof(UILabel));
			Child(ui, "ContributionRateList", typeof(ContributionRateList));
			Child(ui, "Timeline", typeof(Timeline));
			var presents = Child(ui, "PresentBox");
			Child(presents, "ScrollView/Grid", typeof(UIGrid));
			Child(presents, "ScrollView", typeof(UIScrollView));
			Child(presents, "Label");
			presents.AddComponent<PresentBox>();
			var billboard = Child(ui, "GatherObjectBillboard");
			Child(billboard, "Container/Combo/ComboText", typeof(UILabel));
			Child(billboard, "Container/Combo/ComboCount", typeof(UILabel));
			Child(billboard, "Container/Hp/Sprite", typeof(UISprite));
			Child(billboard, "Container/Rank/Label", typeof(UILabel));
			// Five bare rank children are made, named 0 to 4.
			for (int i = 0; i < 5; i++) Child(billboard, "Container/Rank/" + i);
			billboard.AddComponent<GatherObjectBillboard>();
			// With the camera's size of 1, 640 pixels span the two units in view.
			root.transform.localScale = Vector3.one * (2f / 640);               // NGUI's pixel scale for a 640 high screen
			root.AddComponent<QuestUIManager>();

			// The stage effect and quest managers are made after the whole UI exists.
			new GameObject("StageEffectManager", typeof(StageEffectManager));
			new GameObject("QuestManager", typeof(QuestManager));
		}

		/// <summary>
		/// What the stage's bundles hold: a map chip per tile code (a gateway on each side, two units from the centre, with
		/// the placeholders), its nav mesh, the gather objects' prefabs.
		/// </summary>
		public static void StageAssets(Island.Model.Quest.StageStart stage) {
			// A null stage registers nothing.
			if (stage == null) return;
			foreach (var tile in stage.tile_list) {
				// The tile code is copied so each map chip's factory builds its own tile's code.
				var code = tile.tile_code;
				Bundle(tile.MapPath, EngineLoop.Prefab(() => QuestMapChip(code)));
				// Every nav mesh is the same text, an empty JSON object.
				Bundle(tile.NavMeshPath, new TextAsset("{}"));
			}
			// A hunting object with a prefab path gets three kinds of asset: the enemy prefab at
			// that path, a model prefab named "mod_" plus its animal id, and one clip for each
			// path EnemyAnimation gives for that animal.
			foreach (var master in stage.m_gather_object.Where(m => m.PrefabPath != null && m.gather_type == GatherType.Hunting)) {
				var animal = master.animal_id;
				Bundle(master.PrefabPath, EngineLoop.Prefab(() => {
					var g = new GameObject("Enemy", typeof(PhotonView), typeof(CharacterController), typeof(GatherObjectComposition), typeof(CustomDetourActor), typeof(Animal));
					Child(g, "MeshParent/SkillParent");
					Child(g, "TargetPoint", typeof(TargetPoint));
					g.AddComponent<Island.Quest.Enemy>();
					return g;
				}));
				Bundle("Prefabs/Quest/Objects/Animals/mod_" + animal, EngineLoop.Prefab(() => {
					var g = new GameObject("mod_" + animal, typeof(SphereCollider), typeof(UnityEngine.Animation));
					Child(g, "Look_Rot_01");
					return g;
				}));
				foreach (var path in EnemyAnimation.GetAnimationPath(animal))
					Bundle(path, new AnimationClip { name = path, length = 1f, wrapMode = path.EndsWith("01") || path.EndsWith("02") || path.EndsWith("08") ? WrapMode.Loop : WrapMode.ClampForever });
			}
			foreach (var master in stage.m_gather_object.Where(m => m.PrefabPath != null && m.gather_type != GatherType.Hunting)) {
				// Tree and Mine map to their own scripts, and every other non-hunting type gets
				// Fish. parts pairs each type's whole model with its second model.
				var kind = master.gather_type == GatherType.Tree ? typeof(Island.Quest.Tree) : master.gather_type == GatherType.Mine ? typeof(Mine) : typeof(Fish);
				var parts = master.gather_type == GatherType.Tree ? new[] { "broadleaf_B2_c1", "Tree_CutDown" } : master.gather_type == GatherType.Mine ? new[] { "Mine", "Mine_Broken" } : new[] { "FishSilhouette", "FishSilhouette_FX" };
				Bundle(master.PrefabPath, EngineLoop.Prefab(() => {
					var g = new GameObject(master.prefab_name);
					Child(g, "Model/" + parts[0], typeof(BoxCollider));             // gathered, it hides with its collider
					// The second model starts hidden.
					Child(g, "Model/" + parts[1]).SetActive(false);
					g.AddComponent(kind);
					return g;
				}));
			}
		}

		/// <summary>An asset that the stage's bundles hold.</summary>
		static void Bundle(string path, UnityEngine.Object asset) {
			// The asset is made once, and every load of the path returns that same object whatever
			// argument is passed.
			EngineLoop.RegisterBundleAsset(path, _ => asset);
		}

		static GameObject QuestMapChip(string code) {
			var map = new GameObject(code);
			// The sides run -z, +x, +z, -x, so Gateway1 sits at (0,0,-8) and Gateway4 at (-8,0,0).
			var sides = new[] { new Vector3(0, 0, -8), new Vector3(8, 0, 0), new Vector3(0, 0, 8), new Vector3(-8, 0, 0) };
			for (int i = 0; i < 4; i++) {
				var gate = Child(map, "Gateway" + (i + 1), typeof(BoxCollider), typeof(nk_Island_GatewayChange));
				gate.transform.localPosition = sides[i];
				// Trigger colliders report a player entering without blocking movement.
				gate.GetComponent<BoxCollider>().isTrigger = true;
				gate.AddComponent<Gateway>().GatewayId = i + 1;
			}
			// For i from 1 to 3, trees sit at x -4 and rocks at x 4, both with z at -2, 0 and 2.
			// Fish sit at z 5 and nav points at z 4, with x at -2, 0, 2 and 2, 0, -2. Each PlaceId
			// and NavPointId equals i.
			for (int i = 1; i <= 3; i++) {
				Child(map, "Tree" + i, typeof(TreePlaceholder)).GetComponent<TreePlaceholder>().PlaceId = i;
				Child(map, "Rock" + i, typeof(RockPlaceholder)).GetComponent<RockPlaceholder>().PlaceId = i;
				Child(map, "Fish" + i, typeof(FishPlaceholder)).GetComponent<FishPlaceholder>().PlaceId = i;
				Child(map, "Tree" + i).transform.localPosition = new Vector3(-4, 0, 2 * i - 4);
				Child(map, "Rock" + i).transform.localPosition = new Vector3(4, 0, 2 * i - 4);
				Child(map, "Fish" + i).transform.localPosition = new Vector3(2 * i - 4, 0, 5);
				var point = Child(map, "NavPoint" + i, typeof(NavTargetPoint));
				point.GetComponent<NavTargetPoint>().NavPointId = i;
				point.transform.localPosition = new Vector3(4 - 2 * i, 0, 4);
			}
			return map;
		}
	}
}
