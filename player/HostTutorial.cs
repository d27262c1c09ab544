// The host's tutorial part: the guide, its balloons and effects, as the tutorial steps load them.
using System;
using UnityEngine;
using Island.Tutorial;

namespace Island.Player {
	public static partial class Host {
		static readonly string[] tipNames = {
			"eatFood_camp", "eatFood_quest", "gateInfo", "koyaUp", "moveBuilding", "moveBuildingAttention", "animalGet",
			"BackPackToDepot", "DepotToBackPack", "emotion", "farm_get", "farm_make", "gousei", "itemGet", "kari",
			"Operation", "sendFood", "TreeCut", "TreeCut_Kyoten", "trush", "trushClean",
		};

		static partial void RegisterTutorial() {
			Prefab("Prefabs/Tutorial/NaviCharaL", () => {
				var g = new GameObject("NaviCharaL", typeof(UIWidget), typeof(BoxCollider));
				Child(g, "Bg", typeof(UISprite), typeof(BoxCollider));
				Child(g, "Balloon/Label", typeof(UILabel), typeof(TypeWriterFx));
				Child(g, "Tip");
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
			foreach (var name in new[] { "CampBillboardYajirushi", "QuestBillboardYajirushi" }) {
				var n = name;
				Prefab("Prefabs/Tutorial/" + n, () => {
					var g = new GameObject(n, typeof(UIWidget));
					Child(g, "Container/Label", typeof(UILabel));
					Child(g, "Container/TapNavi/tapAnimation_3_0", typeof(UISprite), typeof(UISpriteAnimation));
					Child(g, "Container/TapNavi/tap_target", typeof(UISprite));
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
			Prefab("Prefabs/Tutorial/Dreamnote/ItemDrag", () => new GameObject("ItemDrag"));
			Prefab("Fx/FX_IntensiveLine", () => new GameObject("FX_IntensiveLine"));
			Prefab("Prefabs/Tutorial/TutorialGetDiaOrCoin", () => {
				var g = new GameObject("TutorialGetDiaOrCoin", typeof(UIWidget));
				Child(g, "Sprite", typeof(UISprite));
				Child(g, "Label", typeof(UILabel));
				g.AddComponent<TutorialGetDiaOrCoin>();
				return g;
			});
			Prefab("Prefabs/Tutorial/Animation/AvatarGetFx", () => {
				var g = new GameObject("AvatarGetFx", typeof(UIWidget));
				Child(g, "makimono", typeof(TweenScale));
				Child(g, "Label_get", typeof(UILabel));
				for (int i = 0; i < 5; i++) Child(g, "makimono/img_avatar" + i, typeof(UISprite));
				g.AddComponent<AvatarGetFx>();
				return g;
			});
			for (int i = 0; i < 3; i++) {
				var n = i.ToString();
				EngineLoop.RegisterResource("Atlas/Textures/BrushFx/" + n, () => new Texture2D(4, 4) { name = n });
			}
			// The first tutorial scene: the island seen from the guide's fly-over, the camp HUD locked.
			EngineLoop.RegisterScene("TutorialQuestion", () => {
				var ui = UIScene();
				var cam = Child(ui, "Camera");
				Child(cam, "FadeTexture", typeof(UITexture), typeof(TweenAlpha));
				foreach (var b in new[] { "BaseUI/Info", "BaseUI/Build", "BaseUI/PinterestMenu", "BaseUI/DreamNote", "Header/Diamond/Button", "Header/Coin/Button" })
					Child(cam, b, typeof(BoxCollider));
				var brush = Child(cam, "BrushFx", typeof(UIWidget));
				Child(brush, "Mask", typeof(UIWidget));
				Child(brush, "Brush", typeof(UISprite), typeof(TweenAlpha));
				Child(brush, "Label", typeof(UILabel));
				brush.AddComponent<BrushFx>();
				var main = new GameObject("Main Camera", typeof(Camera), typeof(JitterMotion)) { tag = "MainCamera" };
				var tracking = new GameObject("TrackingCamera");
				Child(tracking, "GameObject/Camera", typeof(Camera));
				tracking.AddComponent<Island.Quest.TrackingCamera>();
			});
			foreach (var name in tipNames) {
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
