// The host's tutorial part: the guide, its balloons and effects, as the tutorial steps load them.
using System;
using UnityEngine;
using Island.Tutorial;
using Island.UI;

namespace Island.Player {
	public static partial class Host {
		/// <summary>
		/// Tip balloon names; each becomes the prefab path Prefabs/Tutorial/Tips/Tutorial_ plus the
		/// name, so TreeCut gives Prefabs/Tutorial/Tips/Tutorial_TreeCut, and all are built alike
		/// as a widget with two fading sprites.
		/// </summary>
		static readonly string[] tipNames = {
			"eatFood_camp", "eatFood_quest", "gateInfo", "koyaUp", "moveBuilding", "moveBuildingAttention", "animalGet",
			"BackPackToDepot", "DepotToBackPack", "emotion", "farm_get", "farm_make", "gousei", "itemGet", "kari",
			"Operation", "sendFood", "TreeCut", "TreeCut_Kyoten", "trush", "trushClean",
		};

		/// <summary>
		/// What the camp scene holds beside the HUD that the tutorial's camp steps use: the build block with its three
		/// categories, the account menus, the menu fan (PinterestMenu), the warehouse badge, the buttons' colliders and the
		/// camp camera (main, with its grey-scale effect). Parts the camp already has are kept.
		/// </summary>
		static void CampTutorialParts() {
			// GameObject.Find with a slash path finds only an active object at that hierarchy
			// path; every part below hangs off this camera.
			var camera = GameObject.Find("UI Root/Camera");
			var build = Child(camera, "FacilityBuildBlock", typeof(UIWidget));
			// Three build categories, Category0 to Category2; each name label takes the string at
			// the same index, so Category1 gets the second of the three.
			for (int i = 0; i < 3; i++) {
				Child(build, "Frame/Categories/Category" + i, typeof(Island.UIButton), typeof(UISprite), typeof(BoxCollider));
				Child(build, "Frame/Categories/Category" + i + "/Name", typeof(UILabel)).GetComponent<UILabel>().text = new[] { "はたけ", "いえ", "かざり" }[i];
			}
			Child(build, "Frame/List/Title/Label", typeof(UILabel));
			Child(build, "Frame/List/ScrollView", typeof(UIScrollView));
			Child(build, "Frame/List/ScrollView/Grid", typeof(UIGrid));
			// The FacilityBuildBlock component is attached only after its categories, list title,
			// scroll view and grid, so those children already exist when it is added.
			Child(camera, "FacilityBuildBlock", typeof(Island.UI.Base.FacilityBuildBlock));
			Child(camera, "FacilityBuildDetailBlock/Frame/Container/Bg/Sprite/Label", typeof(UILabel));
			// A CoinListBlock under the camera is taken to mean the account menus are there, and
			// AccountBlocks is then skipped so they are not built twice.
			if (camera.transform.Find("CoinListBlock") == null) AccountBlocks(camera.transform);
			var pin = Child(camera, "BaseUI/PinterestMenu", typeof(UIWidget));
			Child(pin, "Trigger", typeof(Island.UIButton), typeof(BoxCollider));
			foreach (var b in new[] { "WorldMap", "Friend", "Home", "Option" }) Child(pin, "Buttons/" + b + "/Button", typeof(Island.UIButton), typeof(BoxCollider));
			Child(pin, "Buttons", typeof(TweenScale));
			// As with the build block, the PinterestMenu component comes after its trigger, its
			// four buttons and the tweened Buttons group.
			Child(camera, "BaseUI/PinterestMenu", typeof(Island.UI.PinterestMenu));
			foreach (var b in new[] { "Information", "Friend", "Gift" }) Child(camera, "InformationBlock/Frame/Buttons/" + b, typeof(Island.UIButton), typeof(BoxCollider));
			Child(camera, "InformationBlock", typeof(UIWidget), typeof(InformationBlock));
			Child(camera, "BaseUI/Warehouse/InventoryNotification", typeof(UISprite), typeof(Island.UI.InventoryNotification));
			// The BaseCamera's inner camera gets the grey-scale effect and the MainCamera tag,
			// which is what Unity's Camera.main looks for.
			Child(GameObject.Find("BaseCamera"), "GameObject/Camera", typeof(GrayscaleEffect)).tag = "MainCamera";
			// The buttons' colliders, which the steps turn off and on.
			foreach (var b in new[] { "Build", "Info", "DreamNote", "Warehouse", "Home" }) Child(camera, "BaseUI/" + b + "/Button", typeof(BoxCollider));
			foreach (var b in new[] { "Coin", "Diamond" }) { Child(camera, "Header/" + b + "/Button", typeof(BoxCollider)); Child(camera, "Header/" + b + "/Icon"); }
			// The build list's icons show a facility through the icon prefab's Facility parts.
			var icon = Pool.Load<GameObject>("Prefabs/NewUI/Common/ResourceIcon");
			// When the icon prefab cannot be loaded, icon is null and the four Facility parts are
			// simply not added.
			if (icon != null) foreach (var part in new[] { "Background", "NameBg", "Label", "Question" }) Child(icon, "Container/SubComponents/Facility/" + part);
		}

		static partial void RegisterTutorial() {
			Prefab("Prefabs/Tutorial/NaviCharaL", () => {
				var g = new GameObject("NaviCharaL", typeof(UIWidget), typeof(BoxCollider));
				Child(g, "Bg", typeof(UISprite), typeof(BoxCollider));
				Child(g, "Balloon/Label", typeof(UILabel), typeof(TypeWriterFx));
				Child(g, "Tip");
				// The NaviCharaL script is added after its backdrop, its balloon label with the
				// typewriter effect and its tip, as every builder here adds its script last.
				g.AddComponent<NaviCharaL>();
				return g;
			});
			Prefab("Prefabs/Tutorial/Headline", () => {
				var g = new GameObject("Headline", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel));
				g.AddComponent<Headline>();
				return g;
			});
			Prefab("Prefabs/Tutorial/Yajirushi2d", () => {
				var g = new GameObject("Yajirushi2d", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel));
				Child(g, "TapNavi/tapAnimation_3_0", typeof(UISprite), typeof(UISpriteAnimation));
				Child(g, "TapNavi/tap_target", typeof(UISprite));
				g.AddComponent<Yajirushi2d>();
				return g;
			});
			// The two billboard arrows share one layout under Container and differ only in name
			// and script.
			foreach (var name in new[] { "CampBillboardYajirushi", "QuestBillboardYajirushi" }) {
				// Each lambda captures its own copy n, so each registered builder keeps the name
				// from its own pass through the loop.
				var n = name;
				Prefab("Prefabs/Tutorial/" + n, () => {
					var g = new GameObject(n, typeof(UIWidget));
					Child(g, "Container/Label", typeof(UILabel));
					Child(g, "Container/TapNavi/tapAnimation_3_0", typeof(UISprite), typeof(UISpriteAnimation));
					Child(g, "Container/TapNavi/tap_target", typeof(UISprite));
					// The script is picked from the captured name: CampBillboardYajirushi gets its
					// like-named class, and any other name gets QuestBillboardYajirushi.
					g.AddComponent(n == "CampBillboardYajirushi" ? typeof(CampBillboardYajirushi) : typeof(QuestBillboardYajirushi));
					return g;
				});
			}
			Prefab("Prefabs/Tutorial/TutorialFxCamera", () => {
				var g = new GameObject("TutorialFxCamera");
				g.AddComponent<TutorialFx>();
				return g;
			});
			Prefab("Prefabs/Tutorial/Animation/pageChange", () => {
				var g = new GameObject("pageChange", typeof(UIWidget));
				Child(g, "bg_pageChange_1", typeof(UISprite), typeof(TweenScale));
				return g;
			});
			Prefab("Prefabs/Tutorial/TutorialLongTapNotify", () => {
				var g = new GameObject("TutorialLongTapNotify", typeof(UIWidget));
				Child(g, "Sprite", typeof(UISprite)); Child(g, "Label", typeof(UILabel)); Child(g, "LabelBg", typeof(UISprite));
				g.AddComponent<TutorialLongTapNotify>();
				return g;
			});
			Prefab("Prefabs/Tutorial/TutorialFlashFx06", () => {
				var g = new GameObject("TutorialFlashFx06", typeof(UIWidget));
				Child(g, "Label", typeof(UILabel)); Child(g, "LabelBg", typeof(UISprite));
				g.AddComponent<TutorialFlashFx06>();
				return g;
			});
			Prefab("Prefabs/Tutorial/Dreamnote/Dreamnote", () => new GameObject("Dreamnote", typeof(UIWidget), typeof(TweenScale), typeof(NGUITweenAnimation)));
			Prefab("Prefabs/Tutorial/Dreamnote/flash02", () => new GameObject("flash02", typeof(UISprite)));
			Prefab("Prefabs/Tutorial/Dreamnote/TutorialYumenoteButton", () => {
				var g = new GameObject("TutorialYumenoteButton", typeof(UISprite), typeof(Island.UIButton), typeof(BoxCollider));
				g.AddComponent<TutorialYumenoteButton>().curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));   // an arc up
				return g;
			});
			Prefab("Prefabs/Tutorial/Dreamnote/ItemDrag", () => new GameObject("ItemDrag"));
			Prefab("Fx/FX_IntensiveLine", () => new GameObject("FX_IntensiveLine"));
			Prefab("Prefabs/Tutorial/TutorialGetDiaOrCoin", () => {
				var g = new GameObject("TutorialGetDiaOrCoin", typeof(UIWidget));
				Child(g, "Sprite", typeof(UISprite));
				Child(g, "Label", typeof(UILabel));
				g.AddComponent<TutorialGetDiaOrCoin>().curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.01f), new Keyframe(1, 0));   // a slight sideways arc
				return g;
			});
			Prefab("Prefabs/Tutorial/Animation/AvatarGetFx", () => {
				var g = new GameObject("AvatarGetFx", typeof(UIWidget));
				Child(g, "makimono", typeof(TweenScale));
				Child(g, "makimono/bg_paperMaki_center", typeof(UISprite), typeof(TweenScale));
				Child(g, "Label_get", typeof(UILabel));
				// Five avatar sprites, img_avatar0 to img_avatar4, under makimono.
				for (int i = 0; i < 5; i++) Child(g, "makimono/img_avatar" + i, typeof(UISprite));
				g.AddComponent<AvatarGetFx>();
				return g;
			});
			for (int i = 0; i < 3; i++) {
				// i is copied into n because a for-loop variable is one variable shared by all
				// passes; without the copy every texture builder would read i after the loop
				// ended, 3, and all three would be named 3.
				var n = i.ToString();
				// Each resource is a 4 by 4 Texture2D named after its index, so BrushFx/0, /1 and
				// /2 differ only by name.
				EngineLoop.RegisterResource("Atlas/Textures/BrushFx/" + n, () => new Texture2D(4, 4) { name = n });
			}
			// The first tutorial scene: the island seen from the guide's fly-over, the camp HUD locked.
			EngineLoop.RegisterScene("TutorialQuestion", () => {
				var ui = UIScene();
				var cam = Child(ui, "Camera");
				Child(cam, "FadeTexture", typeof(UITexture), typeof(TweenAlpha));
				// Six colliders: four BaseUI parts and the Diamond and Coin header buttons.
				foreach (var b in new[] { "BaseUI/Info", "BaseUI/Build", "BaseUI/PinterestMenu", "BaseUI/DreamNote", "Header/Diamond/Button", "Header/Coin/Button" })
					Child(cam, b, typeof(BoxCollider));
				var brush = Child(cam, "BrushFx", typeof(UIWidget));
				Child(brush, "Mask", typeof(UIWidget));
				Child(brush, "Brush", typeof(UISprite), typeof(TweenAlpha));
				Child(brush, "Label", typeof(UILabel));
				// BrushFx is added after its mask, brush sprite and label.
				brush.AddComponent<BrushFx>();
				// The scene holds two cameras: this plain main camera with JitterMotion, tagged so
				// Camera.main returns it, and the tracking rig below with its own inner Camera.
				var main = new GameObject("Main Camera", typeof(Camera), typeof(JitterMotion)) { tag = "MainCamera" };
				var tracking = new GameObject("TrackingCamera");
				Child(tracking, "GameObject/Camera", typeof(Camera));
				tracking.AddComponent<Island.Quest.TrackingCamera>();
			});
			// CampTutorialParts finds UI Root/Camera and BaseCamera by name, so in this scene it
			// is called after BuildCamp(false).
			EngineLoop.RegisterScene("Base", () => { BuildCamp(false); CampTutorialParts(); });
			foreach (var name in tipNames) {
				// n is taken inside the loop body, so each builder keeps its own tip name.
				var n = "Tutorial_" + name;
				Prefab("Prefabs/Tutorial/Tips/" + n, () => {
					var g = new GameObject(n, typeof(UIWidget));
					Child(g, "bg_balloon", typeof(UISprite), typeof(TweenAlpha));
					Child(g, "bg_tips_right", typeof(UISprite), typeof(TweenAlpha));
					return g;
				});
			}
		}
	}
}
