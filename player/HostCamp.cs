/*
 * Builds the camp's prefabs and its two scenes, the own camp and a friend's camp, in code,
 * creating the GameObjects, child paths and components that the camp's components look up. Node
 * walks a slash path and creates each missing object, and Add attaches a component at the end of
 * such a path. Prefab hands a build callback to EngineLoop.Prefab and registers the result under
 * its path, either as a resource or as a bundle asset. RegisterCamp registers its prefabs, then
 * those of RegisterCamp2, then the scenes "Base" and "FriendBase", whose builders call BuildCamp
 * with the friend flag. BuildCamp assembles the UI root, UI camera, HUD, blocks and world objects,
 * and hands the larger blocks to helpers such as CampMenusAt, GroupCombinePopups, CombineSlotAt
 * and WorldMap. Some builders deactivate a node while they fill in component fields and reactivate
 * it afterwards.
 */
using System;
using UnityEngine;
using Island.Base;
using Island.UI;
using Island.UI.Base;

namespace Island.Player {
	/// <summary>
	/// The camp's scenes (Base, FriendBase) and prefabs: the objects, child paths and components the camp code looks up.
	/// </summary>
	public static partial class Host {
		/// <summary>Makes (or finds) the object at path under parent (a new root when parent is null), making each missing step.</summary>
		public static GameObject Node(Transform parent, string path) {
			// Each segment is looked up under the node reached so far. Example: with "Frame"
			// already under parent, "Frame/Title/Label" finds Frame, creates Title and then Label,
			// and returns Label. Calling it again with the same path under a non-null parent
			// returns that same object, so repeated Add calls on one path stack components on one
			// GameObject.
			Transform t = parent;
			foreach (var part in path.Split('/')) {
				// With no parent the lookup is skipped, so the first segment always becomes a new
				// scene root even when a root of that name already exists. BuildCamp therefore
				// checks for existing singletons before adding them under null.
				var child = t != null ? t.Find(part) : null;
				if (child == null) {
					var go = new GameObject(part);
					// Only a created child needs parenting; a found one already sits under t.
					if (t != null) go.transform.parent = t;
					child = go.transform;
				}
				t = child;
			}
			return t.gameObject;
		}

		/// <summary>
		/// Returns the new component so that callers can set its fields or keep it in a local.
		/// </summary>
		public static T Add<T>(Transform parent, string path) where T : Component {
			return Node(parent, path).AddComponent<T>();
		}

		/// <summary>
		/// One UILabel per path, each path resolved through Node, so shared prefixes such as
		/// "Frame/..." reuse the same parents.
		/// </summary>
		static void Labels(Transform root, params string[] paths) { foreach (var p in paths) Add<UILabel>(root, p); }
		/// <summary>
		/// Same as Labels but with the game's own UIButton type.
		/// </summary>
		static void Buttons(Transform root, params string[] paths) { foreach (var p in paths) Add<Island.UIButton>(root, p); }

		/// <summary>
		/// The root is named after the last path segment, so "Prefabs/Base/GridContent" gives
		/// "GridContent". A path with no '/' gives -1 + 1 = 0 and keeps the whole string as the
		/// name.
		/// </summary>
		static GameObject Prefab(string path, Action<Transform> build, bool inBundle = false) {
			var go = EngineLoop.Prefab(() => {
				var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				build(root.transform);
				return root;
			});
			// The object from EngineLoop.Prefab is built and captured once, so every later
			// request, whether from the resource or the bundle lookup, returns that same instance.
			// The bundle delegate ignores its argument.
			if (inBundle) EngineLoop.RegisterBundleAsset(path, _ => go);
			else EngineLoop.RegisterResource(path, () => go);
			return go;
		}

		static partial void RegisterCamp() {
			Prefab("Prefabs/Base/GridContent", t => {
				t.gameObject.tag = "Object";
				t.gameObject.layer = 18;                           // the layer a seedling or manure drop looks for
				t.gameObject.AddComponent<BoxCollider>().size = Vector3.zero;     // sized to each facility by GridContent.ApplyRotation
				Node(t, "Model"); Node(t, "Scaffold");
			});
			Prefab("Prefabs/Base/Character", t => {
				t.gameObject.tag = "Character";                    // what a tap on the camp looks for first
				Node(t, "MeshParent");
				var figure = t.gameObject.AddComponent<CapsuleCollider>();     // the figure standing on its cell
				figure.radius = 0.2f; figure.height = 0.8f; figure.center = new Vector3(0, 0.4f, 0);
				t.gameObject.AddComponent<AvatarLoader>();
			});
			Prefab("Models/Chr/player", t => { t.gameObject.AddComponent<nk_Island_AvatarCombine>(); t.gameObject.AddComponent<Island.Quest.CharacterAnimation>(); });
			// A pen's animal, and its model per pen (PrefabsBase): sheep and cow with a mesh a state, the hen one mesh.
			Prefab("Prefabs/Base/DomesticAnimal", t => { Node(t, "Container"); t.gameObject.AddComponent<BoxCollider>(); t.gameObject.AddComponent<DomesticAnimal>(); });
			// The closure captures each iteration's id and mesh. For example, 3060001 registers
			// "Prefabs/Base/Animals/ani_3060001_mod" with children mesh/ani_01011 to
			// mesh/ani_01013.
			foreach (var (id, mesh) in new[] { (3060001, "ani_0101"), (3060002, "ani_0201"), (3060003, "") })
				Prefab("Prefabs/Base/Animals/ani_" + id + "_mod", t => {
					t.gameObject.AddComponent<UnityEngine.Animation>();
					// The empty-mesh test sits in the loop condition, so the hen's entry fails
					// before the first pass and gets no mesh children.
					for (int i = 1; mesh != "" && i <= 3; i++) Node(t, "mesh/" + mesh + i);
				}, true);
			// The camp objects' models of the PrefabsBase bundle and the player's camp tools (PrefabsCommon): blank.
			foreach (var path in new[] { "Prefabs/Common/400101_Hoe", "Prefabs/Common/400201_Hammer" })
				Prefab(path, t => { }, true);
			// Blank bundle prefabs: only the path matters to whatever loads them.
			foreach (var path in new[] { "Prefabs/Base/Facilities/prefab_construction_2x2", "Prefabs/Base/Facilities/prefab_construction_3x3" })
				Prefab(path, t => { }, true);
			// Seventeen ids at levels 1 and 2 make 34 blank facility models, for example
			// prefab_1010001_1 and prefab_1010001_2. RegisterCamp2 adds levels 3 and 4 for
			// 8010001.
			foreach (var id in new[] { 1010001, 3040001, 3050001, 3060001, 3070001, 3090001, 4010001, 4010002, 4010003, 4010004, 4010005, 4010006, 4010007, 4010008, 4010009, 6010001, 8010001 })
				for (int lv = 1; lv <= 2; lv++) Prefab("Prefabs/Base/Facilities/prefab_" + id + "_" + lv, t => { }, true);
			Prefab("Prefabs/NewUI/Base/FacilityBuildDetailRestorePlate", t => {
				Node(t, "Container/ResourceIconContainer");
				Labels(t, "Container/Lv/Label", "Container/Cost/Value", "Container/Custom/Key", "Container/Custom/Value");
				Buttons(t, "Container/Button");
				t.gameObject.AddComponent<FacilityBuildDetailRestorePlate>();
			});
			Prefab("Prefabs/NewUI/Base/GridContentMovingMenu", t => {
				Buttons(t, "Rotation/Button", "Store/Button", "Upgrade/Button");
				t.gameObject.AddComponent<GridContentMovingMenu>();
			});
			Prefab("Prefabs/NewUI/Base/GridContentBuildingMenu", t => {
				Buttons(t, "Yes/Button", "No/Button");
				t.gameObject.AddComponent<GridContentBuildingMenu>();
			});
			// Effect roots stay empty apart from the two ActiveEffect_ entries. Because foreach
			// gives each pass its own path variable, each closure tests its own path.
			foreach (var path in new[] { "FX/801901_building_sparks", "FX/802001_build_complete", "FX/802101_build_upgraded", "FX/802901_object_remove",
				"FX/803001_GomiCleaning02", "FX/803801_gomi_item", "FX/Fx_Harvest", "FX/Fx_Harvest02", "Prefabs/UI/GomiMotion",
				"Prefabs/Effects/ActiveEffect_musicalnotes", "Prefabs/Effects/ActiveEffect_scissors", "Prefabs/Effects/Cloud_Enter", "prefabs/NewUI/Base/harvest01", "Prefabs/NewUI/Base/GomiCleaning01", "Prefabs/Effects/CompleteCombineItemBg" })
				Prefab(path, t => { if (path.Contains("ActiveEffect_")) Node(t, "total_group"); });
			Prefab("Prefabs/Effects/CompleteCombineItem", t => {              // a finished combine's products over its facility
				// The tap flash starts hidden.
				Node(t, "ItemContainer"); Node(t, "ItemTapFlash").SetActive(false);
				t.gameObject.AddComponent<CompleteCombineItem>();
			});
			Prefab("Prefabs/UI/FarmPopup", t => {
				Node(t, "Items"); Node(t, "DraggingPanel");
				t.gameObject.AddComponent<TweenAlpha>(); t.gameObject.AddComponent<TweenScale>(); t.gameObject.AddComponent<FarmPopup>();
			});
			// Each of the two quads gets a single MeshRenderer on its root.
			foreach (var path in new[] { "Prefabs/Base/CoinQuad", "Prefabs/Base/ItemQuad" }) Prefab(path, t => t.gameObject.AddComponent<MeshRenderer>());
			Prefab("Prefabs/UI/Base/NPCBillboard", t => { Node(t, "Container/ItemParent"); t.gameObject.AddComponent<NPCBillboard>(); });
			Prefab("Prefabs/NewUI/Base/DeliveryNpcPopup", t => {
				t.gameObject.AddComponent<UIWidget>(); Add<UILabel>(t, "Label"); t.gameObject.AddComponent<DeliveryNpcPopup>();
			});
			Prefab("Prefabs/NewUI/Base/BaitenDeliveryNpcPopup", t => { t.gameObject.AddComponent<UIWidget>(); t.gameObject.AddComponent<BaitenDeliveryNpcPopup>(); });
			Prefab("Prefabs/NewUI/Base/GridContentStatus", t => {
				t.gameObject.AddComponent<UILabel>(); t.gameObject.AddComponent<TweenAlpha>(); t.gameObject.AddComponent<TweenScale>();
				t.gameObject.AddComponent<GridContentStatus>();
			});
			Prefab("Prefabs/UI/RemainingTime", t => {
				Add<UISprite>(t, "Gauge/Sprite/guage_time");
				Labels(t, "Gauge/Key1", "Gauge/Key2", "Gauge/Value1", "Gauge/Value2");
				Buttons(t, "CrystalButton");
				Add<TweenAlpha>(t, "Gauge"); Add<TweenScale>(t, "Gauge"); Add<TweenAlpha>(t, "CrystalButton");
				t.gameObject.AddComponent<RemainingTime>();
			});
			Prefab("Prefabs/NewUI/Base/BuildConfirmPopup", t => {
				t.gameObject.AddComponent<UIPanel>();
				Labels(t, "Frame/Title/Label", "Frame/Label", "Frame/NeedCoin/Label", "Frame/Product/Label", "Frame/Positive/Label", "Frame/Product/Cost/Value", "Frame/Product/Time/Value");
				Buttons(t, "Frame/Positive", "Frame/Close");
				Add<UISprite>(t, "Frame/Product/Icon/Sprite"); Add<UITexture>(t, "Frame/Product/Icon/Texture");
				Add<UIWidget>(t, "Frame/Product/Icon"); Add<Icon>(t, "Frame/Product/Icon");
				for (int i = 0; i < 4; i++) Node(t, "Frame/NeedItems/ResourceIcon" + i);
				Node(t, "Frame/Plus");
				t.gameObject.AddComponent<BuildConfirmPopup>();
			});
			Prefab("Prefabs/NewUI/Base/BaseMissionResultPopup", t => {
				t.gameObject.AddComponent<UIPanel>();
				Labels(t, "Frame/Title/Label", "Frame/MissionName", "Frame/Diamond", "Frame/Button/Label");
				Buttons(t, "Frame/Close", "Frame/Button");
				t.gameObject.AddComponent<BaseMissionResultPopup>();
			});
			Prefab("Prefabs/NewUI/Base/RuckExpandPopup", t => {
				t.gameObject.AddComponent<UIWidget>(); Labels(t, "Before", "After"); t.gameObject.AddComponent<RuckExpandPopup>();
			});
			Prefab("Prefabs/NewUI/Common/ItemOrDiamondPopup", t => {
				t.gameObject.AddComponent<UIWidget>(); Add<UILabel>(t, "Label");
				// IconsOdd gets five icons (0 to 4) and IconsEven four (0 to 3), since the even
				// row skips i == 4.
				for (int i = 0; i < 5; i++) { Node(t, "IconsOdd/ItemIcon" + i); if (i < 4) Node(t, "IconsEven/ItemIcon" + i); }
				t.gameObject.AddComponent<ItemOrDiamondPopup>();
			});
			Prefab("Prefabs/NewUI/Common/SubstitutePopup", t => {
				t.gameObject.AddComponent<UIWidget>(); Add<UIWidget>(t, "Container"); Labels(t, "Container/Coin/Label", "LabelUpper", "Label");
				// The rows for one to five icons make 1 + 2 + 3 + 4 + 5 = 15 icon nodes in all.
				for (int n = 1; n <= 5; n++) for (int i = 0; i < n; i++) Node(t, "Container/Icons" + n + "/ItemIcon" + i);   // a row of icons a count of lacking items
				t.gameObject.AddComponent<SubstitutePopup>();
			});
			Prefab("Prefabs/UI/Base/ManureBillboard", t => t.gameObject.AddComponent<ManureBillboard>());
			Prefab("Prefabs/UI/Base/HomeBillboard", t => t.gameObject.AddComponent<HomeBillboard>());
			// The rest of the camp prefabs are registered before the scenes. The scene builders
			// are lambdas, so BuildCamp runs only when a scene is built, not here.
			RegisterCamp2();
			EngineLoop.RegisterScene("Base", () => BuildCamp(false));
			EngineLoop.RegisterScene("FriendBase", () => BuildCamp(true));
		}

		/// <summary>The camp scene: the UI root with the HUD and blocks, the header, the grid, camera, weather, input and entry point.</summary>
		static void BuildCamp(bool friend) {
			// Node(null, ...) would always add a second root, so the observer is created only when
			// no instance exists. This lets the scene be built more than once.
			if (OrientationObserver.Instance == null) Add<OrientationObserver>(null, "OrientationObserver");
			// The UI root sits at scene level, and the UI camera and everything under it hang
			// below it.
			var ui = Node(null, "UI Root").transform;
			ui.gameObject.AddComponent<UIRoot>();
			var camera = Node(ui, "Camera");
			var uiCamera = camera.AddComponent<Camera>();
			uiCamera.orthographic = true;                      // one UI unit to a screen pixel, centred
			// For example, a 1080-pixel-high screen gives a size of 540, so the camera spans 1080
			// units vertically.
			uiCamera.orthographicSize = Screen.height / 2f;
			camera.AddComponent<UICamera>();
			// The HUD's name is the one place the two camps' UI trees differ at the top.
			// Friend-only and own-only parts are branched below.
			var hud = Node(camera.transform, friend ? "FriendBaseUI" : "BaseUI").transform;
			Buttons(hud, "Build/Button", "Info/Button", "DreamNote/Button", "Warehouse/Button", "Home/Button");
			Node(hud, "Info/Unread"); Node(hud, "DreamNote/Balloon"); Node(hud, "FeverTimeText"); Node(hud, "FeverTimeScreen");
			Labels(hud, "LoginBonus/Label", "UserLevelUp/Level");
			Buttons(hud, "LoginBonus/Close/Button", "UserLevelUp/Close/Button");
			Add<LoginBonus>(hud, "LoginBonus");
			Add<UserLevelUp>(hud, "UserLevelUp");
			// The blocks have no separate container: every block is a direct child of the UI
			// camera object.
			var blocks = camera.transform;
			TitlePlate<Island.UI.TitlePlate>(blocks);
			Labels(blocks, "FriendDetailBlock/Name", "FriendDetailBlock/Level", "FriendDetailBlock/Comment");
			Add<FriendDetailBlock>(blocks, "FriendDetailBlock");
			DressingBlock(blocks);
			StatusBlock(blocks);
			GroupCombinePopups(blocks);
			// Guarded like the orientation observer, so building the scene again does not add a
			// second AccidentManager root.
			if (UnityEngine.Object.FindObjectOfType<AccidentManager>() == null) Add<AccidentManager>(null, "AccidentManager");
			var fan = Node(blocks, "FanMenu");
			// The fan menu gets its widget and tween before FanMenu itself is added.
			fan.AddComponent<UIWidget>(); fan.AddComponent<TweenAlpha>(); fan.AddComponent<Island.UI.Quest.FanMenu>();
			CombineSlotAt(blocks);
			Node(blocks, "FriendListBlock/NoFriend"); Node(blocks, "FriendListBlock/List");
			Add<FriendListBlock>(blocks, "FriendListBlock");
			// A separate scene root with its own Camera, outside the UI root, holds the page-turn
			// textures.
			var note = Node(null, "DreamNotePaginationCamera").transform;
			note.gameObject.AddComponent<Camera>();
			Node(note, "DreamNoteBg");
			// Each side is one object carrying both a MeshRenderer and a MegaPageFlip, because
			// both Add calls resolve the same path.
			foreach (var side in new[] { "Right", "Left" }) { Add<MeshRenderer>(note, "DreamNotePaginationTexture/" + side); Add<MegaPageFlip>(note, "DreamNotePaginationTexture/" + side); }
			note.gameObject.AddComponent<DreamNotePaginationCamera>();
			// Both pages get a panel and a fade tween. Only MissionBlock gets labels, a mission
			// list and a quest button, and the other page gets a Categories node.
			foreach (var name in new[] { "MissionCategoryBlock", "MissionBlock" }) {
				var page = Node(blocks, name);
				page.AddComponent<UIPanel>(); page.AddComponent<TweenAlpha>();
				if (name == "MissionBlock") {
					Labels(page.transform, "Category", "Mission/Name", "Mission/Description"); Node(page.transform, "Missions"); Node(page.transform, "Mission/SubMissions");
					Buttons(page.transform, "Quest/Button");            // on to the selected mission's quest
					page.AddComponent<MissionBlock>();
				} else { Node(page.transform, "Categories"); page.AddComponent<MissionCategoryBlock>(); }
			}
			// Only the own camp gets the dream note, news, account and item-book menus. The friend
			// camp skips them.
			if (!friend) CampMenusAt(blocks, hud);
			var inventory = Node(blocks, "InventoryBlock").transform;
			Buttons(inventory, "Frame/Rucksack/Button");
			Labels(inventory, "Frame/Rucksack/CurrentValue", "Frame/Rucksack/ExtendMaxValue", "Frame/Rucksack/Button/Diamond/Label",
				"Frame/Detail/Name", "Frame/Detail/Effect/Label", "Frame/Detail/Description/Text");
			// Five rarity nodes, Rarity0 to Rarity4.
			for (int i = 0; i < 5; i++) Node(inventory, "Frame/Detail/Rarity/Rarity" + i);
			Node(inventory, "Frame/Detail/ResourceIconContainer");
			// Only the warehouse's scroll view is set up here, with its own TFScrollView.
			Add<TFScrollView>(inventory, "Frame/Warehouse/Panel/ScrollView");
			inventory.gameObject.AddComponent<InventoryBlock>();
			var detail = Node(blocks, "FacilityBuildDetailBlock").transform;
			Labels(detail, "Frame/Container/Title/Label", "Frame/Container/Paper/Description", "Frame/Container/Coin/Value",
				"Frame/Container/Cost/Value", "Frame/Container/Time/Value", "Frame/Info/CostValue", "Frame/Info/PlaceCountValue");
			Node(detail, "Frame/Container/Paper/ResourceIconContainer"); Node(detail, "Frame/Container/NoItems");
			Add<UIGrid>(detail, "Frame/Container/Items");
			Add<UIScrollView>(detail, "Frame/List/ScrollView");
			Add<UIGrid>(detail, "Frame/List/ScrollView/Grid");
			// A single new-facility plate, with its button, sits inside the list grid.
			Buttons(detail, "Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button");
			detail.gameObject.AddComponent<FacilityBuildDetailBlock>();
			var header = Node(camera.transform, "Header").transform;
			Buttons(header, "Coin/Button", "Diamond/Button");
			Node(header, "Level"); Node(header, "Exp"); Node(header, "Params");
			header.gameObject.AddComponent<Header>();
			// The world map and its HUD menu exist only in the own camp.
			if (!friend) WorldMap(camera.transform, hud);
			if (!friend) MatchingRoomAt(blocks);
			// The UI root gets the manager that matches the camp.
			if (friend) ui.gameObject.AddComponent<FriendBaseUIManager>(); else ui.gameObject.AddComponent<BaseUIManager>();

			if (friend) {
				// Only a friend's camp gets the trash panel.
				var dump = Node(hud, "DumpTrash").transform;
				dump.localPosition = new Vector3(-250, 0, 0);      // the trash panel at the left edge
				// Five trash slots, Trash1 to Trash5. The listener goes on each slot's Container
				// and the TrashIcon on the slot itself, so both objects exist after the Labels
				// call.
				for (int i = 1; i <= 5; i++) {
					Labels(dump, "Grid/Trash" + i + "/Container/Amount", "Grid/Trash" + i + "/Container/CategoryType");
					Add<UIEventListener>(dump, "Grid/Trash" + i + "/Container");
					Add<Island.UI.Quest.TrashIcon>(dump, "Grid/Trash" + i);
				}
				dump.gameObject.AddComponent<DumpTrash>();
			}
			var ground = Node(null, "Ground");
			// The tag lets this collider be told apart from camp objects and characters.
			ground.tag = "Ground";
			var floor = ground.AddComponent<BoxCollider>();
			// A 64 by 64 floor only 0.02 thick. With a centre of -0.01, the box spans y -0.02 to
			// 0, so its top face lies at ground level.
			floor.size = new Vector3(64, 0.02f, 64);
			floor.center = new Vector3(0, -0.01f, 0);
			var grid = Node(null, "Grid");
			// The grid's contents hang under a GridContents child, made before Grid is attached.
			Node(grid.transform, "GridContents");
			grid.AddComponent<Grid>();
			Add<WeatherManager>(null, "WeatherManager");
			var baseCamera = Node(null, "BaseCamera");
			// The camera sits two levels down, under BaseCamera/GameObject. The next line resolves
			// the same path, so the post effect shares the camera's object.
			Add<Camera>(baseCamera.transform, "GameObject/Camera").transform.localRotation = Quaternion.Euler(90, 0, 0);    // looks down on the camp
			Add<nk_PostFX_FakeHDR>(baseCamera.transform, "GameObject/Camera").shader = Shader.Find(FakeHDRShader);
			baseCamera.AddComponent<BaseCamera>();
			// Input and entry-point components differ by camp. Both are scene roots with the same
			// names in either case.
			if (friend) {
				Add<FriendBaseInputManager>(null, "InputManager");
				Add<Island.Base.Friend.FriendBaseEntryPoint>(null, "BaseEntryPoint");
			} else {
				Add<InputManager>(null, "InputManager");
				Add<BaseEntryPoint>(null, "BaseEntryPoint");
			}
		}

		/// <summary>
		/// The own camp's menus: the dream note (covers, belt, the cleared categories' count, and the current, choose-a-category
		/// and next mission panels), the news, followers and gifts block with its tabs, the account menus, and on the HUD the
		/// camp mission's progress and the item book button.
		/// </summary>
		static void CampMenusAt(Transform blocks, Transform hud) {
			var note = Node(blocks, "DreamNoteBlock").transform;
			// The cover dummy's open button and the belt button are the note's two controls
			// outside its panels.
			Buttons(note, "Frame/CoverDummy/OpenButton", "Frame/Belt/Button"); Node(note, "Frame/Cover");
			Labels(note, "Frame/Container/Balloon/ClearCategoryCount/Count", "Frame/Container/NextMission/Title/Label");
			// All three panels have the same shape: a button and a sprite on the panel object, a
			// title sprite, a label, and TypeQuest and TypeCamp markers.
			foreach (var panel in new[] { "CurrentMission", "NoMissionCategorySelected", "NextMission" }) {
				var p = "Frame/Container/" + panel;
				Buttons(note, p); Add<UISprite>(note, p); Add<UISprite>(note, p + "/Title"); Labels(note, p + "/Label");
				Node(note, p + "/TypeQuest"); Node(note, p + "/TypeCamp");
			}
			note.gameObject.AddComponent<DreamNoteBlock>();
			// The progress element's button and its MissionProgress component share the same
			// object.
			Labels(hud, "MissionProgress/Title", "MissionProgress/RateValue"); Buttons(hud, "MissionProgress"); Add<MissionProgress>(hud, "MissionProgress");
			var info = Node(blocks, "InformationBlock").transform;
			Buttons(info, "Frame/Buttons/Information", "Frame/Buttons/Friend", "Frame/Buttons/Gift"); Node(info, "Frame/List");
			info.gameObject.AddComponent<UIWidget>(); info.gameObject.AddComponent<InformationBlock>();
			AccountBlocks(blocks);
			// An ItemBook child must already be under blocks when this runs. Otherwise Find
			// returns null and GetComponent throws.
			var book = blocks.Find("ItemBook").GetComponent<ItemBook>();
			// The click delegate captures the ItemBook found above and calls PushTo on it when
			// pressed.
			EventDelegate.Add(Add<Island.UIButton>(hud, "ItemBook/Button").onClick, () => book.PushTo());
		}

		/// <summary>
		/// Registers the second batch of camp prefabs: drag icons, popups, joint-workbench list
		/// items, matching-room entries and more facility models.
		/// </summary>
		static void RegisterCamp2() {
			Prefab("Prefabs/UI/ItemIconDraggable", t => {
				Add<UISprite>(t, "Sprite"); Add<UILabel>(t, "Label"); t.gameObject.AddComponent<BoxCollider>(); t.gameObject.AddComponent<ItemIconDraggable>();
			});
			Prefab("Prefabs/UI/YesNoPopup", t => {                              // the workbench's cancel and kick ask with it
				t.gameObject.AddComponent<UIPanel>(); t.gameObject.AddComponent<TweenAlpha>(); t.gameObject.AddComponent<TweenScale>();
				Buttons(t, "Frame/Close", "Frame/Yes", "Frame/No"); Labels(t, "Frame/Message", "Frame/Yes/Label", "Frame/No/Label");
				t.gameObject.AddComponent<Island.UI.YesNoPopup>();
			});
			Prefab("Prefabs/UI/GroupCombineListIcon", t => {
				Add<UISprite>(t, "Sprite"); Add<UILabel>(t, "Label"); Buttons(t, "btn_reject"); t.gameObject.AddComponent<GroupCombineListIcon>();
			});
			Prefab("Prefabs/UI/FaceIconCoCombine", t => {
				Add<UITexture>(t, "Texture"); Add<UILabel>(t, "Name"); Buttons(t, "btn_reject", "btn_friend"); Add<UISprite>(t, "icon_tention_3");
				t.gameObject.AddComponent<FaceIconCoCombine>();
			});
			Prefab("Prefabs/UI/GroupCombineList", t => {
				t.gameObject.AddComponent<BoxCollider>();
				Labels(t, "Label_hostName", "Label_time_1", "Label_time_text_1", "Label_time_2", "Label_time_text_2", "Label_timeType", "mark_status/Label");
				Node(t, "mark_ishost"); Node(t, "mark_isfriend"); Add<UIGrid>(t, "Grid");
				t.gameObject.AddComponent<GroupCombineList>();
			});
			Prefab("Prefabs/NewUI/Common/InputPopup", t => {
				t.gameObject.AddComponent<UIWidget>();
				Labels(t, "SubMessage", "Message");
				// Label and input share one object. The input's label field is pointed at the
				// UILabel that was just added there.
				Add<UILabel>(t, "Input/Label"); Add<UIInput>(t, "Input/Label").label = t.Find("Input/Label").GetComponent<UILabel>();
				t.gameObject.AddComponent<InputPopup>();
			});
			Prefab("Prefabs/NewUI/Base/MatchingRobbyRoom", t => {
				Labels(t, "Title/Label", "RemainingTime/Value"); Buttons(t, "Join"); MembersAt(t);
				t.gameObject.AddComponent<MatchingRobbyRoom>();
			});
			Prefab("Prefabs/NewUI/WorldMap/WorldMapMessagePopup", t => {
				t.gameObject.AddComponent<UIPanel>();
				Labels(t, "Frame/Title/Label"); Buttons(t, "Frame/Close");
				// The message popup's fields are filled straight from the Add results rather than
				// looked up by path later.
				var m = t.gameObject.AddComponent<WorldMapMessage>();
				m.m_lblName = Add<UILabel>(t, "Frame/Name"); m.m_lblMessage = Add<UILabel>(t, "Frame/Guide/Message");
				m.m_objOk = Add<Island.UIButton>(t, "Frame/Ok").gameObject; m.m_objNg = Add<Island.UIButton>(t, "Frame/Ng").gameObject;
				m.m_objNext = Add<Island.UIButton>(t, "Frame/Next").gameObject; m.m_objLock = Node(t, "Frame/Lock"); m.m_objGuide = Node(t, "Frame/Guide");
			});
			Prefab("Prefabs/UI/ReelNumber", t => { t.gameObject.AddComponent<UILabel>(); t.gameObject.AddComponent<UIDragScrollView>(); });
			// Unlike Prefab, this delegate calls EngineLoop.Prefab on every request instead of
			// once at registration.
			EngineLoop.RegisterResource("Prefabs/NewUI/Base/CombineSlotLine", () => EngineLoop.Prefab(() => {   // built on load: it holds the common icon
				var t = new GameObject("CombineSlotLine").transform;
				t.gameObject.AddComponent<UIWidget>();
				// The created icon is renamed so that it can be found by the name "ResourceIcon".
				ResourceIcon.Create(Node(t, "ResourceIconContainer").transform).name = "ResourceIcon";
				Buttons(t, "Billing", "ShorterTimes"); Labels(t, "Billing/Label", "RemainingTime");
				t.gameObject.AddComponent<CombineSlotLine>();
				return t.gameObject;
			}));
			Prefab("Prefabs/NewUI/Base/SubMissionPopupItem", t => { t.gameObject.AddComponent<UILabel>(); Node(t, "Clear"); Node(t, "Diamond"); t.gameObject.AddComponent<SubMissionPopupItem>(); });
			Prefab("Prefabs/NewUI/Base/SlotBox", t => { IconAt(t, "Icon"); t.gameObject.AddComponent<SlotBox>(); });
			Prefab("Prefabs/NewUI/Base/HangerIcon", t => {
				t.gameObject.AddComponent<BoxCollider>(); t.gameObject.AddComponent<UIEventListener>();
				IconAt(t, "Pivot/Container/Icon"); Node(t, "Pivot/Container/Equipped");
				t.gameObject.AddComponent<HangerIcon>();
			});
			Prefab("Prefabs/UI/GetDiaOrCoin", t => {
				Add<UISprite>(t, "Texture"); Add<UILabel>(t, "Label");
				// Two keys at value 0 give a curve that stays at zero from time 0 to 1.
				t.gameObject.AddComponent<GetDiaOrCoin>().curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
			});
			// Levels 3 and 4 of facility 8010001 and four farm levels, all blank bundle prefabs.
			foreach (var path in new[] { "Prefabs/Base/Facilities/prefab_8010001_3", "Prefabs/Base/Facilities/prefab_8010001_4",
				"Prefabs/Base/Farms/farm_1050001_1", "Prefabs/Base/Farms/farm_1050001_2", "Prefabs/Base/Farms/farm_1050001_3", "Prefabs/Base/Farms/farm_1050001_4" })
				Prefab(path, t => { }, true);
			Prefab("Prefabs/Effects/PlantCrop", t => { Add<MeshRenderer>(t, "ItemContainer/Quad"); t.gameObject.AddComponent<PlantCrop>(); });
			Prefab("Prefabs/UI/Accident", t => {
				t.gameObject.AddComponent<BoxCollider>();
				// Labels are placed under accident_2, accident_3 and accident_4 before the loop
				// below, so those Node calls find the existing objects rather than create them.
				foreach (var path in new[] { "accident_2/obi_top/warning/Label", "accident_2/obi_btm/warning/Label", "accident_2/Label_text", "accident_3/Label", "accident_4/Label" })
					Add<UILabel>(t, path);
				// All four accident variants, accident_1 to accident_4, start hidden.
				for (int i = 1; i <= 4; i++) Node(t, "accident_" + i).SetActive(false);
				t.gameObject.AddComponent<Island.UI.Accident>();
			});
			Prefab("Prefabs/NewUI/Common/InputConfirmPopup", t => {
				t.gameObject.AddComponent<UIWidget>();
				Labels(t, "Message", "TopMessage", "BottomMessage");
				// As in InputPopup, the UIInput is linked to the UILabel on the same object.
				Add<UILabel>(t, "Input/Label"); Add<UIInput>(t, "Input/Label").label = t.Find("Input/Label").GetComponent<UILabel>();
				t.gameObject.AddComponent<InputConfirmPopup>();
			});
		}

		/// <summary>The own profile: avatar picture, id, name, comment, cost, follows, level, and the two change buttons.</summary>
		static void StatusBlock(Transform blocks) {
			// A panel with a fade tween. The avatar picture gets both a texture and an
			// AvatarCameraTexture on one object.
			var b = Node(blocks, "StatusDetailBlock").transform;
			b.gameObject.AddComponent<UIPanel>(); b.gameObject.AddComponent<TweenAlpha>();
			Add<UITexture>(b, "Frame/Texture"); Add<AvatarCameraTexture>(b, "Frame/Texture");
			// Seven value labels, one under each named field in Frame/Container.
			foreach (var name in new[] { "ID", "Name", "Comment", "Cost", "Follow", "Follower", "Lv" }) Add<UILabel>(b, "Frame/Container/" + name + "/Value");
			Buttons(b, "Frame/Texture/UserChange", "Frame/Container/Comment/Button");
			b.gameObject.AddComponent<StatusDetailBlock>();
		}
	
		/// <summary>
		/// The common popup shape is a panel with fade and scale tweens and a close button. The
		/// transform is returned so that callers can add their own parts.
		/// </summary>
		static Transform Popup(Transform blocks, string name) {
			var p = Node(blocks, name).transform;
			p.gameObject.AddComponent<UIPanel>(); p.gameObject.AddComponent<TweenAlpha>(); p.gameObject.AddComponent<TweenScale>();
			Buttons(p, "Frame/Close");
			return p;
		}

		/// <summary>The joint workbench's popups: the craft, its request and confirm steps, the lists, members, input and pick-up.</summary>
		static void GroupCombinePopups(Transform blocks) {
			var p = Popup(blocks, "Popup_g_combine");
			// The five action buttons of the main workbench popup sit directly under Frame.
			Buttons(p, "Frame/btn_irai", "Frame/btn_start", "Frame/btn_quit", "Frame/btn_blue", "Frame/btn_crystal");
			Labels(p, "Frame/btn_crystal/Label", "Frame/plate_s_2/Label_time_type", "Frame/plate_s_2/Label_time_hour", "Frame/plate_s_2/Label_tx_hour",
				"Frame/plate_s_2/Label_time_minute", "Frame/plate_s_2/Label_tx_minute");
			// The locker goes on the same object as the material scroll view.
			Add<UIScrollView>(p, "Frame/ScrollViewItemOrigin"); Add<ScrollViewLocker>(p, "Frame/ScrollViewItemOrigin");
			var paging = Add<UIGridPaging>(p, "Frame/ScrollViewItemOrigin/UnderGrid");
			paging.maxPerLine = 4; paging.maxPerColumn = 2;                   // a page of eight materials
			Add<UIGrid>(p, "Frame/UpperGrid"); Add<UIGrid>(p, "Frame/FaceGrid");
			var pot = Add<BoxCollider>(p, "Frame/OnCombineArea");             // the pot the materials are dragged up to, in front of the UI camera
			pot.size = new Vector3(400, 300, 1);
			// The box is centred 200 units up and 5 units in z. With its 400 by 300 size it spans
			// x -200 to 200 and y 50 to 350.
			pot.transform.localPosition = new Vector3(0, 200, 5);
			p.gameObject.AddComponent<Popup_g_combine>();
			// p is reassigned to the new popup before its buttons are added, so each following
			// pair builds on the popup it names.
			Buttons(p = Popup(blocks, "Popup_g_combine_irai"), "Frame/btn_tofriend", "Frame/btn_togeneral");
			p.gameObject.AddComponent<Popup_g_combine_irai>();
			Buttons(p = Popup(blocks, "Popup_g_combine_confirm1"), "Frame/btn_send");
			p.gameObject.AddComponent<Popup_g_combine_confirm1>();
			Buttons(p = Popup(blocks, "Popup_g_combine_confirm2"), "Frame/btn_send");
			p.gameObject.AddComponent<Popup_g_combine_confirm2>();
			p = Popup(blocks, "Popup_g_combine_lists");
			// For "Combine" this makes ScrollViewCombineList with its Grid, bg_combineList,
			// TabBgCombine, Tab/combine_on, and a button at Tab/combine_off. "Irai" follows the
			// same pattern.
			foreach (var list in new[] { "Combine", "Irai" }) {
				Add<UIScrollView>(p, "Frame/ScrollView" + list + "List"); Add<UIGrid>(p, "Frame/ScrollView" + list + "List/Grid");
				Node(p, "Frame/bg_" + list.ToLower() + "List"); Node(p, "Frame/TabBg" + list);
				Node(p, "Frame/Tab/" + list.ToLower() + "_on"); Buttons(p, "Frame/Tab/" + list.ToLower() + "_off");
			}
			Node(p, "Frame/Tab/icon_import");
			p.gameObject.AddComponent<Popup_g_combine_lists>();
			Popup(blocks, "Popup_g_combine_members").gameObject.AddComponent<Popup_g_combine_members>();
			p = Popup(blocks, "CombineInputPopup");
			Add<UISprite>(p, "Frame/ItemIcon"); Add<ItemIcon>(p, "Frame/ItemIcon");
			Buttons(p, "Frame/BtnOk", "Frame/BtnCancel"); Labels(p, "Frame/PlateTitle/Label");
			// Three reels, each with a panel, a vertical-only scroll view on Scroll, a grid under
			// it, and a Reel component on the reel object itself.
			foreach (var reel in new[] { "Reel1", "Reel10", "Reel100" }) {
				Add<UIPanel>(p, "Frame/" + reel + "/Scroll"); Add<UIScrollView>(p, "Frame/" + reel + "/Scroll").movement = UIScrollView.Movement.Vertical; Add<UIGrid>(p, "Frame/" + reel + "/Scroll/Grid"); Add<Reel>(p, "Frame/" + reel);
			}
			p.gameObject.AddComponent<CombineInputPopup>();
			p = Popup(blocks, "Popup_g_combine_itemget");
			// The pick-up popup shows a count label, an item icon and a single get button.
			Labels(p, "Frame/SelectNum/number"); Add<UISprite>(p, "Frame/ItemIcon"); Add<ItemIcon>(p, "Frame/ItemIcon"); Buttons(p, "Frame/btn_itemget");
			p.gameObject.AddComponent<Popup_g_combine_itemget>();
		}

		/// <summary>
		/// A sprite child and a texture child, with a widget and an Icon on the path's own object.
		/// </summary>
		static void IconAt(Transform parent, string path) {
			Add<UISprite>(parent, path + "/Sprite"); Add<UITexture>(parent, path + "/Texture"); Add<UIWidget>(parent, path); Add<Icon>(parent, path);
		}

		/// <summary>The dressing screen: slot tabs, the hanger list, the avatar picture with emotions, and the worn slots.</summary>
		static void DressingBlock(Transform blocks) {
			var b = Node(blocks, "AvatarEquipmentBlock").transform;
			b.gameObject.AddComponent<UIPanel>(); b.gameObject.AddComponent<TweenAlpha>();
			// Six slot types. Each has a tab button with a label, and a worn-slot button with a
			// remove mark and an icon.
			foreach (var type in new[] { "Hat", "Face", "Tops", "Bottoms", "Shoes", "Accessory" }) {
				Buttons(b, "Frame/Selector/Types/" + type); Labels(b, "Frame/Selector/Types/" + type + "/Label");
				Buttons(b, "Frame/View/Equipments/" + type); Node(b, "Frame/View/Equipments/" + type + "/Remove"); IconAt(b, "Frame/View/Equipments/" + type + "/Icon");
			}
			// The avatar view gets a texture and an AvatarCameraTexture on one object, as in the
			// profile block.
			Add<UITexture>(b, "Frame/View/Avatar"); Add<AvatarCameraTexture>(b, "Frame/View/Avatar");
			Add<UIScrollView>(b, "Frame/Selector/List/Container/ScrollView"); Add<UIGrid>(b, "Frame/Selector/List/Container/ScrollView/Grid");
			Node(b, "Frame/Selector/List/Container/NoAvatarMessage");
			Buttons(b, "Frame/View/Emotions/Joy", "Frame/View/Esthetic");
			b.gameObject.AddComponent<AvatarEquipmentBlock>();
		}

		/// <summary>The combine slots over a converting facility: spot, recipe tip, lines, ten slots, the tower and its anchors.</summary>
		static void CombineSlotAt(Transform blocks) {
			var c = Node(blocks, "CombineSlot");
			c.SetActive(false);                                // the inspector fields are set before Awake, as a prefab has them
			var t = c.transform;
			Node(t, "Container/Spot");
			Node(t, "Container/Detail/Target");
			// Five recipe icon containers, numbered 0 to 4.
			for (int i = 0; i < 5; i++) Node(t, "Container/Detail/Recipe/Grid/ResourceIconContainer" + i);
			Add<RecipeDetailTip>(t, "Container/Detail");
			Add<UIGrid>(t, "Container/Lines"); Node(t, "Container/DraggingPanel");
			Labels(t, "Container/Slots/NeedTime");
			// Ten slots, numbered 0 to 9. Each has a sprite, an icon, an Over marker, a SlotItem
			// and a box collider on the slot object.
			for (int i = 0; i < 10; i++) {
				var slot = "Container/Slots/Grid/Slot" + i;
				Add<UISprite>(t, slot); IconAt(t, slot + "/Icon"); Node(t, slot + "/Over"); Add<SlotItem>(t, slot);
				var box = Add<BoxCollider>(t, slot);                // the drop target, in a row in front of the UI camera
				box.size = new Vector3(100, 100, 1);
				box.gameObject.layer = 8;
				// Slots are spaced 200 units apart, so slot 9 sits at x 1800. With 100-wide boxes,
				// this leaves 100-unit gaps between neighbours.
				box.transform.localPosition = new Vector3(200 * i, 0, 5);
			}
			// The anchors and the tower are assigned while the object is still inactive.
			var slots = c.AddComponent<CombineSlot>();
			slots.destinationAnchor = Node(t, "Container/Destination").transform;
			slots.boxAnchor = Node(t, "Container/BoxAnchor").transform;
			slots.tower = Add<SlotTower>(t, "Container/Tower");
			slots.tower.PopTarget = Node(t, "Container/Tower/PopTarget").transform;
			// Activation comes only after every field is set.
			c.SetActive(true);
		}

		/// <summary>
		/// Holds the eleven stage names. WorldMap reads stageNames[i] for each pointer hook, so the
		/// hook array must not be longer than this one or indexing throws.
		/// </summary>
		static readonly string[] stageNames = { "はじまりの森", "かがやく海岸", "鉄壁の崖", "霧の密林", "虹の湖", "夢の山路", "凍える洞窟", "洗礼の滝", "ステージＩ", "ステージＪ", "ステージＫ" };

		/// <summary>The menu fan's world map button and the world map: its screen, scale, scroll view and the eleven named stage pointers.</summary>
		static void WorldMap(Transform camera, Transform hud) {
			var pin = Node(hud, "PinterestMenu").transform;
			Buttons(pin, "Trigger", "Buttons/WorldMap/Button", "Buttons/Friend/Button", "Buttons/Home/Button", "Buttons/Option/Button");
			Add<TweenScale>(pin, "Buttons");
			pin.gameObject.AddComponent<PinterestMenu>();
			// Guarded against adding a second EasyTouch root when the scene is built again.
			if (UnityEngine.Object.FindObjectOfType<EasyTouch>() == null) Add<EasyTouch>(null, "EasyTouch");
			var map = Node(camera, "WorldMap");
			map.SetActive(false);                              // the inspector fields come before Awake and OnEnable
			map.AddComponent<UIPanel>(); map.AddComponent<TweenAlpha>();
			// The manager's fields below are filled from the nodes created here while the map is
			// inactive.
			var w = map.AddComponent<WorldMapManager>();
			w.m_objMapScreen = Node(map.transform, "Screen"); w.m_objMapScale = Node(map.transform, "Screen/Scale");
			w.m_objScrollView = Node(map.transform, "Screen/Scale/ScrollView");
			w.m_objScrollView.AddComponent<UIPanel>(); w.m_uiScrollView = w.m_objScrollView.AddComponent<UIScrollView>();
			var press = Add<checkPress>(w.m_objScrollView.transform, "Map");              // the map's background
			(press.m_uiBoxCollider = w.m_uiBoxCollider = press.gameObject.AddComponent<BoxCollider>()).size = new Vector3(2048, 2048, 0);
			// The background's press handler gets its drag-scroll component and a reference back
			// to the map manager.
			press.m_uiDragScrollView = press.gameObject.AddComponent<UIDragScrollView>(); press.m_parent = w;
			// One hook per entry of the manager's hook array. Each gets a Pointer view with its
			// name label, lock mark, pointer sprite, two buttons and a position tween.
			for (int i = 0; i < w.m_objPointerHook.Length; i++) {
				var hook = w.m_objPointerHook[i] = Node(w.m_objScrollView.transform, "Map/Point" + i);
				var v = Add<WorldMapPointView>(hook.transform, "Pointer");
				var p = v.transform;
				v.m_lblStageName = Add<UILabel>(p, "NamePlate/Label");
				// Each label's text is set here from the table above, matched by index.
				v.m_lblStageName.text = stageNames[i];
				v.m_objNamePlate = Node(p, "NamePlate"); v.m_objLock = Node(p, "Lock"); v.m_SprPointer = Add<UISprite>(p, "Pointer");
				v.m_btnPointer = Add<Island.UIButton>(p, "Pointer"); v.m_btnMessage = Add<Island.UIButton>(p, "NamePlate");
				v.m_twnPointer = Add<TweenPosition>(p, "Pointer");
			}
			// The map is reactivated only after every hook and pointer view is wired.
			map.SetActive(true);
		}

		/// <summary>Five seats of a matching room, each a player's level, name, follow mark, tension, picture and waiting mark.</summary>
		static void MembersAt(Transform t) {
			// Five seats, player_0 to player_4. The PlayerAvatar goes on the seat object, and the
			// labels, sprites and texture go on its children.
			for (int i = 0; i < 5; i++) {
				var seat = "Members/player_" + i;
				Labels(t, seat + "/Lv", seat + "/Name"); Add<UISprite>(t, seat + "/Friend/Sprite"); Add<UISprite>(t, seat + "/Tension");
				Add<UITexture>(t, seat + "/Avatar"); Node(t, seat + "/Wait"); Add<PlayerAvatar>(t, seat);
			}
			// MatchingRoomMembers is added after the seats, on their common Members parent.
			Add<MatchingRoomMembers>(t, "Members");
		}

		/// <summary>The matching room for a multiplayer quest (closed until opened): its message, members, remaining time, the create, exit and
		/// start buttons and the list of the mission's rooms.</summary>
		static void MatchingRoomAt(Transform blocks) {
			// The matching room reuses the seat layout of the room-list prefab through MembersAt.
			var t = Node(blocks, "MatchingRoom").transform;
			Labels(t, "Title/Label", "RemainingTime/Value"); MembersAt(t);
			Buttons(t, "ExitHost", "ExitMember", "Start", "Create"); Node(t, "TextNotSelectRoom"); Node(t, "Rooms");
			t.gameObject.AddComponent<MatchingRoom>();
			// The component is added while the object is active, so Unity runs its Awake before
			// this deactivation.
			t.gameObject.SetActive(false);
		}
}
}
