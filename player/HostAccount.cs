// The host's account part: the shop, option and item-book blocks of the camp menus, their prefabs, and the scenes
// Register and Esthetic.
using System;
using UnityEngine;
using Island.UI;

namespace Island.Player {
	public static partial class Host {
		/// <summary>
		/// Adds a UILabel at each given path under g, one Child call per label, in the order given.
		/// </summary>
		static void Items(GameObject g, params string[] labels) { foreach (var p in labels) Child(g, p, typeof(UILabel)); }

		/// <summary>
		/// Builds a named block under the UI camera. The callback lays out the block's children
		/// first and T is added after them, so when Unity runs T's Awake on AddComponent for an
		/// active object, the children already exist. Returns the block's object, not the
		/// component.
		/// </summary>
		static GameObject Block<T>(Transform camera, string name, Action<GameObject> build) where T : Component {
			var g = Child(camera.gameObject, name, typeof(UIWidget));
			build(g);
			g.AddComponent<T>();
			return g;
		}

		/// <summary>The title plate (Container/Title/Label, Container/BackButton/Label) of type T under the UI camera.</summary>
		public static T TitlePlate<T>(Transform camera) where T : Island.UI.TitlePlate {
			// GetComponent<T> picks up the component Block has just added, so a subclass such as
			// RegisterTitlePlate comes back typed as the caller asked.
			return Block<T>(camera, "TitlePlate", g => {
				Items(g, "Container/Title/Label", "Container/BackButton/Label");
				// The back button goes on the Container/BackButton node whose Label was made on
				// the line above, so the label ends up under the button.
				Child(g, "Container/BackButton", typeof(Island.UIButton));
			}).GetComponent<T>();
		}

		/// <summary>
		/// The account menus of the camp's UI camera: title plate, coin and diamond shops, age check, options with their
		/// settings and web page, and the item book.
		/// </summary>
		public static Transform AccountMenus() {
			// Transform.Find returns null when the UI scene has no child named Camera, and Block
			// would then throw on camera.gameObject, so the menus need that camera to exist.
			var camera = UIScene().transform.Find("Camera");
			TitlePlate<Island.UI.TitlePlate>(camera);
			AccountBlocks(camera);
			// Returns the camera so the caller can reach the blocks just built under it.
			return camera;
		}

		/// <summary>The account menus' blocks (all but the title plate) under a UI camera.</summary>
		public static void AccountBlocks(Transform camera) {
			// The coin and diamond lists share one layout: a UIScrollView with a UIGrid under it,
			// and the grid holds the list's rows.
			Block<CoinListBlock>(camera, "CoinListBlock", g => { Child(g, "Frame/Container/ScrollView", typeof(UIScrollView)); Child(g, "Frame/Container/ScrollView/Grid", typeof(UIGrid)); });
			Block<DiamondListBlock>(camera, "DiamondListBlock", g => { Child(g, "Frame/Container/ScrollView", typeof(UIScrollView)); Child(g, "Frame/Container/ScrollView/Grid", typeof(UIGrid)); });
			// Three age choices, Age1 to Age3, as i runs from 1 to 3, each with its own button.
			Block<SelectAgeBlock>(camera, "SelectAgeBlock", g => { for (int i = 1; i <= 3; i++) Child(g, "Frame/Container/Ages/Age" + i + "/Button", typeof(Island.UIButton)); });
			// WebViewBlock gets no children, only its component.
			Block<WebViewBlock>(camera, "WebViewBlock", g => { });
			Block<AdvancedSettingsBlock>(camera, "AdvancedSettingsBlock", g => {
				// For each of the four settings, the On and Off children are made before the
				// ToggleButton is put on their parent. For BGM the order is
				// Frame/Container/BGM/On, then BGM/Off, then BGM itself.
				foreach (var n in new[] { "BGM", "SE", "Push", "Graphic" }) { Child(g, "Frame/Container/" + n + "/On"); Child(g, "Frame/Container/" + n + "/Off"); Child(g, "Frame/Container/" + n, typeof(ToggleButton)); }
			});
			Block<OptionMenu>(camera, "OptionMenu", g => {
				Child(g, "Frame/Container/ScrollView", typeof(UIScrollView));
				Child(g, "Frame/Container/ScrollView/Grid", typeof(UIGrid));
				// Nine option buttons, each a row made under the grid built just above.
				foreach (var n in new[] { "AdvancedSettings", "Support", "Help", "Policy", "PresentCode", "Invite", "GameCenter", "DiamondNum", "Lobi" })
					Child(g, "Frame/Container/ScrollView/Grid/" + n, typeof(Island.UIButton));
				// Only one of the nine rows gets a UILabel of its own under it.
				Child(g, "Frame/Container/ScrollView/Grid/GameCenter/Label", typeof(UILabel));
			});
			// ItemBookBg is a plain sibling made before ItemBook, so it comes earlier in the
			// camera's child order.
			Child(camera.gameObject, "ItemBookBg");
			Block<ItemBook>(camera, "ItemBook", g => {
				Child(g, "Frame/ScrollView", typeof(UIScrollView)); Child(g, "Frame/ScrollView/Grid", typeof(UIGrid)); Child(g, "Frame/Check");
				// The page object holds both tabs, TabInfo and TabAchieve, and each tab's hide
				// button.
				var page = Child(g, "Frame/Page");
				Items(page, "TabInfo/CategoryName", "TabInfo/SubName", "TabInfo/SubNum", "TabInfo/Detail/Name", "TabInfo/Detail/Effect/Label", "TabInfo/Detail/Description/Text");
				// Five rarity marks, Rarity0 to Rarity4.
				for (int i = 0; i < 5; i++) Child(page, "TabInfo/Detail/Rarity/Rarity" + i);
				Child(page, "TabInfo/Detail/ResourceIconContainer");
				Child(page, "TabInfo/Grid", typeof(UIGrid)); Child(page, "TabAchieve/Grid", typeof(UIGrid));
				Child(page, "HideTabInfo", typeof(Island.UIButton)); Child(page, "HideTabAchieve", typeof(Island.UIButton));
				// ItemBookPage is added inside the build callback, so it exists before Block adds
				// ItemBook to the parent object.
				var view = page.AddComponent<ItemBookPage>();
				// The three fields are wired to labels made by the Items call above. The Find
				// paths must match those paths, or GetComponent is called on null and throws.
				view.CategoryName = page.transform.Find("TabInfo/CategoryName").GetComponent<UILabel>();
				view.subName = page.transform.Find("TabInfo/SubName").GetComponent<UILabel>();
				view.subNum = page.transform.Find("TabInfo/SubNum").GetComponent<UILabel>();
			});
		}

		/// <summary>
		/// Avatar ids as strings. AvatarArt registers one bundle asset per entry under
		/// Avatars/Avatar/ followed by the id.
		/// </summary>
		static readonly string[] avatarIds = {
			"301000000", "302000000", "304000000", "308000000", "105000000", "106000000", "205000000", "206000000",
			"105000001", "106000001", "207000001", "308000001", "301000001", "305000001", "306000001", "304000001", "308000002",
			"103000001", "103000002", "201000003", "202000001", "201000004", "303000001", "303000002", "109000001", "209000018",
			"309000002", "309000035",
		};
		/// <summary>
		/// Face ids. Each id yields two bundle assets: the face and its mask.
		/// </summary>
		static readonly string[] faceIds = { "1030001", "1030002", "2010003", "2020001", "2010004", "3030001", "3030002" };

		/// <summary>
		/// The avatar art of the Avatars bundle: one blank part (a triangle) per avatar id of the master data and one blank
		/// texture (and mask) per face part.
		/// </summary>
		static void AvatarArt() {
			// Each part is built once through EngineLoop.Prefab. The registered loader ignores its
			// argument and returns that same object on every load.
			foreach (var id in avatarIds) {
				var i = id;
				var part = EngineLoop.Prefab(() => {
					var g = new GameObject(i, typeof(MeshFilter), typeof(MeshRenderer));
					// The mesh gets three vertices: the origin, one unit up and one unit right.
					g.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right } };
					return g;
				});
				// For the first id the asset path is Avatars/Avatar/301000000.
				EngineLoop.RegisterBundleAsset("Avatars/Avatar/" + i, _ => part);
			}
			foreach (var id in faceIds)
				foreach (var path in new[] { "Avatars/Face/" + id, "Avatars/Face/mask/" + id + "_mask" }) {
					var name = id;
					// Unlike the parts, a new 2×2 texture is made on every load. The face and its
					// mask are both named by the bare id.
					EngineLoop.RegisterBundleAsset(path, _ => new Texture2D(2, 2) { name = name });
				}
		}

		/// <summary>
		/// The scenes Register and Esthetic: the main camera, the figures Man and Woman, the wizard's manager and its UI
		/// (title plate, Next, Turn, name entry, sex notice and confirm, emotions, looks selector; for Esthetic the diamond
		/// counters and the diamond shop blocks).
		/// </summary>
		static void LooksScene(bool esthetic) {
			var main = new GameObject("Main Camera", typeof(Camera));
			main.tag = "MainCamera";
			// The main camera is placed at (0, 0.5, 0.91), looking along its default forward axis.
			main.transform.position = new Vector3(0, 0.5f, 0.91f);
			foreach (var name in new[] { "Man", "Woman" }) {
				var g = new GameObject(name, typeof(CapsuleCollider), typeof(AvatarLoader));
				// Man stands at x = -3 and Woman at x = 3, both at z = 3, on either side of the
				// origin.
				g.transform.position = new Vector3(name == "Man" ? -3 : 3, 0, 3);
				// MeshParent is made before the Character component is added.
				Child(g, "MeshParent");
				g.AddComponent<Character>();
			}
			// The UI camera is looked up under UIScene()'s root by the same name as in
			// AccountMenus.
			var camera = UIScene().transform.Find("Camera");
			TitlePlate<Island.UI.Register.RegisterTitlePlate>(camera);
			var ui = camera.gameObject;
			Child(ui, "Next", typeof(Island.UIButton)); Child(ui, "Turn", typeof(Island.UIButton));
			Items(ui, "NameInput/Error", "SexConfirm/Label");
			Child(ui, "NameInput/Input", typeof(UIInput));
			Child(ui, "NameInput/OK", typeof(Island.UIButton));
			// SexNotice starts hidden. SexConfirm is hidden only after its Yes and No buttons are
			// made under it, so both exist inside the inactive panel.
			Child(ui, "SexNotice").SetActive(false);
			Child(ui, "SexConfirm/Yes", typeof(Island.UIButton)); Child(ui, "SexConfirm/No", typeof(Island.UIButton));
			Child(ui, "SexConfirm").SetActive(false);
			foreach (var e in new[] { "Joy", "Angry", "Handwave", "Clap", "Sad" }) Child(ui, "Emotions/" + e, typeof(Island.UIButton));
			// The looks selector has five part tabs, each with a sprite and a label, a scrollable
			// part list and a scrollable colour list.
			var selector = Child(ui, "LooksSelector", typeof(UIWidget));
			foreach (var t in new[] { "Hair", "Eye", "Eyebrow", "Mouth", "SkinColor" }) { Child(selector, "Types/" + t, typeof(UISprite)); Items(selector, "Types/" + t + "/Label"); }
			Child(selector, "List", typeof(UISprite)); Child(selector, "List/Container/ScrollView", typeof(UIScrollView)); Child(selector, "List/Container/ScrollView/Grid", typeof(UIGrid));
			Child(selector, "ColorSelector", typeof(UISprite)); Child(selector, "ColorSelector/ScrollView", typeof(UIScrollView)); Child(selector, "ColorSelector/ScrollView/Grid", typeof(UIGrid));
			// Only Esthetic shows the diamond counters and builds the diamond shop and age check,
			// laid out as in AccountBlocks.
			if (esthetic) {
				Items(selector, "TotalDiamond/Sprite/Label", "Diamond/Label");
				Child(selector, "Diamond/Button", typeof(Island.UIButton));
				Block<DiamondListBlock>(camera, "DiamondListBlock", g => { Child(g, "Frame/Container/ScrollView", typeof(UIScrollView)); Child(g, "Frame/Container/ScrollView/Grid", typeof(UIGrid)); });
				Block<SelectAgeBlock>(camera, "SelectAgeBlock", g => { for (int i = 1; i <= 3; i++) Child(g, "Frame/Container/Ages/Age" + i + "/Button", typeof(Island.UIButton)); });
			}
			// IsOnlyInitialParts is set after AddComponent, so after any Awake Unity runs there.
			// Register gets true and Esthetic gets false.
			selector.AddComponent<LooksSelector>().IsOnlyInitialParts = !esthetic;   // the looks shop lists every part
			// The manager comes last, after the figures, the title plate and every UI node. The
			// esthetic flag alone picks which manager is made.
			if (esthetic) new GameObject("EstheticManager", typeof(Island.Esthetic.EstheticManager));
			else new GameObject("RegisterManager", typeof(Island.Register.RegisterManager));
		}

		static partial void RegisterAccount() {
			// The avatar art is registered first. The two scene builders are passed as lambdas, so
			// LooksScene runs only when EngineLoop calls them, not here.
			AvatarArt();
			EngineLoop.RegisterScene("Register", () => LooksScene(false));
			EngineLoop.RegisterScene("Esthetic", () => LooksScene(true));
			// These prefabs use the Prefab overload whose builder makes and returns the root
			// object itself.
			Prefab("Prefabs/Common/AvatarCamera", () => {
				var g = new GameObject("AvatarCamera", typeof(Camera));
				g.AddComponent<AvatarCamera>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/LooksSelectorIcon", () => {
				var g = new GameObject("LooksSelectorIcon", typeof(UISprite), typeof(TweenAlpha));
				Child(g, "Icon/Sprite", typeof(UISprite)); Child(g, "Icon/Texture", typeof(UITexture));
				Child(g, "Icon", typeof(UIWidget), typeof(Icon));
				Child(g, "Check"); Items(g, "Diamond/Label");
				g.AddComponent<LooksSelectorIcon>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/LooksSelectorColor", () => {
				var g = new GameObject("LooksSelectorColor", typeof(UISprite), typeof(TweenAlpha));
				Child(g, "Check"); Child(g, "Color", typeof(UISprite)); Items(g, "Diamond/Label");
				g.AddComponent<LooksSelectorColor>();
				return g;
			});
			// The character-making model: fifteen jt_ joints, the body's parts, the face under the head and the facial controller.
			Prefab("Models/Chr/playerMake", () => {
				var g = new GameObject("playerMake");
				// The face and the facial controller hang under jt_head. The arm chains reuse the
				// joint/jt_pelvis/jt_spine steps of this same path.
				var head = "joint/jt_pelvis/jt_spine/jt_head";
				Child(g, head + "/loc_face/face", typeof(MeshRenderer));
				Child(g, head + "/ctr_facial");
				// For side L the two templates give
				// joint/jt_pelvis/jt_spine/jt_L_shoulder/jt_L_elbow/jt_L_hand and
				// joint/jt_pelvis/jt_L_hip/jt_L_knee/jt_L_foot. R gives the same paths with jt_R_.
				foreach (var side in new[] { "L", "R" })
					foreach (var j in new[] { "/jt_spine/jt_{0}_shoulder/jt_{0}_elbow/jt_{0}_hand", "/jt_{0}_hip/jt_{0}_knee/jt_{0}_foot" })
						Child(g, "joint/jt_pelvis" + string.Format(j, side));
				foreach (var part in new[] { "body", "arms", "hands", "legs", "feet" }) Child(g, part, typeof(MeshRenderer));   // the bare body's parts
				// Both components are added only after the joints and the body parts exist.
				g.AddComponent<nk_Island_AvatarMake>();
				g.AddComponent<Island.Quest.CharacterAnimation>();
				return g;
			});
			// The thumbnail studios: an off-screen camera looking at its AvatarContainer.
			Prefab("Prefabs/Common/AvatarStudio", () => { var g = new GameObject("AvatarStudio", typeof(Camera)); Child(g, "AvatarContainer"); g.AddComponent<AvatarStudio>(); return g; });
			// PartsStudio has the same layout as AvatarStudio: a camera with an AvatarContainer
			// child. The two differ only in the component added.
			Prefab("Prefabs/Common/PartsStudio", () => { var g = new GameObject("PartsStudio", typeof(Camera)); Child(g, "AvatarContainer"); g.AddComponent<PartsStudio>(); return g; });
			// A panel with one UITexture child and an alpha tween on the root.
			Prefab("Prefabs/UI/TextureBg", () => {
				var g = new GameObject("TextureBg", typeof(UIPanel), typeof(TweenAlpha));
				Child(g, "Texture", typeof(UITexture));
				g.AddComponent<TextureBg>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/DiamondPopup", () => {
				var g = new GameObject("DiamondPopup", typeof(UIWidget));
				// The number and the text labels come before the DiamondPopup component.
				Items(g, "Dia/LabelNum", "LabelText");
				g.AddComponent<DiamondPopup>();
				return g;
			});
			// The coin and diamond rows share a layout. Only the price label's path differs:
			// PriceLabel/Price here, and Price for diamonds.
			Prefab("Prefabs/NewUI/Billing/CoinListBlockItem", () => {
				var g = new GameObject("CoinListBlockItem", typeof(UIWidget));
				Items(g, "PriceLabel/Price", "Title", "Discount/Label");
				Child(g, "Button", typeof(Island.UIButton)); Child(g, "Image/Sprite", typeof(UISprite));
				g.AddComponent<CoinListBlockItem>();
				return g;
			});
			Prefab("Prefabs/NewUI/Billing/DiamondListBlockItem", () => {
				var g = new GameObject("DiamondListBlockItem", typeof(UIWidget));
				Items(g, "Price", "Title", "Discount/Label");
				Child(g, "Button", typeof(Island.UIButton)); Child(g, "Image/Sprite", typeof(UISprite));
				g.AddComponent<DiamondListBlockItem>();
				return g;
			});
			// A notice row holding a single label and its component.
			Prefab("Prefabs/NewUI/Billing/DiamondListBlockItemNotice", () => {
				var g = new GameObject("DiamondListBlockItemNotice", typeof(UIWidget));
				Items(g, "Label");
				g.AddComponent<DiamondListBlockItemNotice>();
				return g;
			});
			Prefab("Prefabs/NewUI/Common/IconPopup", () => {
				var g = new GameObject("IconPopup", typeof(UIWidget));
				Items(g, "Frame/Label");
				Child(g, "Frame/Icon");
				g.AddComponent<IconPopup>();
				return g;
			});
			// The news row carries its button on the root, beside the widget, plus an Unread mark.
			Prefab("Prefabs/NewUI/Base/InformationItem", () => {
				var g = new GameObject("InformationItem", typeof(UIWidget), typeof(Island.UIButton));
				Items(g, "Type/Label", "Title", "Date");
				Child(g, "Unread");
				g.AddComponent<Island.UI.Base.InformationItem>();
				return g;
			});
			Prefab("Prefabs/NewUI/Base/InformationPopup", () => {
				var g = new GameObject("InformationPopup", typeof(UIWidget));
				// The message label sits under ScrollView/Anchor, so it lies inside the scroll
				// view given its component on the next line.
				Items(g, "Date", "Title", "ScrollView/Anchor/Message");
				Child(g, "ScrollView", typeof(UIScrollView));
				g.AddComponent<Island.UI.Base.InformationPopup>();
				return g;
			});
			Prefab("Prefabs/NewUI/ItemBook/ItemBookGenre", () => {
				var g = new GameObject("ItemBookGenre", typeof(UIWidget), typeof(BoxCollider));
				Items(g, "Header/Label_title", "Header/Label_amount");
				Child(g, "Header/CompIcon", typeof(UISprite));
				// Five sub buttons, btn_sub_0 to btn_sub_4. Each gets its Label child first, then
				// its collider, button and ItemBookGenreButton together.
				for (int i = 0; i < 5; i++) { Child(g, "btn_sub_" + i + "/Label", typeof(UILabel)); Child(g, "btn_sub_" + i, typeof(BoxCollider), typeof(Island.UIButton), typeof(ItemBookGenreButton)); }
				g.AddComponent<ItemBookGenre>();
				return g;
			});
			Prefab("Prefabs/NewUI/ItemBook/ItemBookAchieve", () => {
				var g = new GameObject("ItemBookAchieve", typeof(UIWidget));
				// The achievement row has four labels, a button with its own sprite, a progress
				// sprite, and completion and perfect marks.
				Items(g, "Frame/Label_title", "Frame/Label_reward", "Frame/Label_btn", "Frame/Progress/Value");
				Child(g, "Frame/Button", typeof(Island.UIButton), typeof(UISprite));
				Child(g, "Frame/Progress/Sprite", typeof(UISprite));
				Child(g, "Frame/ProgressComplete"); Child(g, "Frame/PerfectMark");
				g.AddComponent<ItemBookAchieve>();
				return g;
			});
		}
	}
}
