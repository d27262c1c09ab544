// The host's tutorial-quest part: the TutorialQuest scene (the quest scene's objects, the tutorial's stage effects,
// header and fade) and the tutorial player, fixed item, boar and smoke prefabs; map chips of the tutorial tiles.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Island.Tutorial;

namespace Island.Player {
	public static partial class Host {
		static partial void RegisterTutorialQuest() {
			EngineLoop.RegisterScene("TutorialQuest", () => {
				QuestScene();
				foreach (var n in new[] { "QuestManager", "StageEffectManager" }) UnityEngine.Object.DestroyImmediate(GameObject.Find(n));
				new GameObject("TutorialStageEffectManager", typeof(TutorialStageEffectManager));
				// The movie's cuts, in the inspector's order.
				var cuts = new[] { "Cut1", "Cut2", "Cut3" }.Select(n => new GameObject(n).AddComponent<CameraCut>()).ToArray();
				typeof(CameraCutManager).GetField("cuts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(UnityEngine.Object.FindObjectOfType<CameraCutManager>(), cuts);
				var ui = GameObject.Find("UI Root/Camera");
				Child(ui, "FadeTexture", typeof(UITexture), typeof(TweenAlpha));
				foreach (var s in new[] { "Diamond", "Coin", "Tension", "Stamina" }) Child(ui, "Header/" + s);
				var main = GameObject.Find("TrackingCamera/GameObject/Camera");
				main.AddComponent<JitterMotion>();
				Child(main, "lowerResolutionCamera", typeof(GlobalFog));
				main.AddComponent<TutorialEffectCamera>();
				// The tutorial tiles' chips as for a quest stage, each with its start and goal gateway effects.
				var tiles = new[] { "tutorial_1010_0", "tutorial_1000_0" }.Select(c => new Island.Quest.QuestMapTile { tile_code = c }).ToList();
				StageAssets(new Island.Model.Quest.StageStart { tile_list = tiles, m_gather_object = new System.Collections.Generic.List<Island.Master.GatherObject>() });
				foreach (var tile in tiles) {
					var c = tile.tile_code;
					Bundle(tile.MapPath, EngineLoop.Prefab(() => {
						var map = QuestMapChip(c);
						Child(map, "Fx_Gateway_start");
						Child(map, "Gateway3/Fx_Gateway_arrow_White");
						return map;
					}));
				}
				// Item images carry their asset's name (the coconut step looks its icon up by it).
				foreach (var item in Island.Master.DB.Query("select item_id from m_item")) {
					var path = Util.GetItemTexturePath((int)item["item_id"]);
					Bundle(path, new Texture2D(1, 1) { name = path.Substring(path.LastIndexOf('/') + 1) });
				}
				Bundle("Prefabs/Quest/Objects/Animals/mod_100301", EngineLoop.Prefab(() => {
					var g = new GameObject("mod_100301", typeof(UnityEngine.Animation));
					Child(g, "Mouth");
					return g;
				}));
			});
			Prefab("Prefabs/Tutorial/TutorialPlayer", () => {
				var g = new GameObject("TutorialPlayer", typeof(PhotonView), typeof(CharacterController), typeof(BoxCollider), typeof(UnityEngine.Animation));
				Child(g, "MeshParent/SkillParent");
				Child(g, "motionFx");
				Child(g, "MeshParent/Avatar/jt_head");
				Child(g, "MeshParent/Avatar/loc_R_hand");
				Child(g, "MeshParent/Avatar/loc_L_hand");
				g.AddComponent<Island.Quest.CharacterAnimation>();
				g.AddComponent<TutorialPlayer>();
				return g;
			});
			Prefab("Prefabs/Tutorial/QuestFixedItem", () => {
				var g = new GameObject("QuestFixedItem", typeof(PhotonView), typeof(BoxCollider));
				Child(g, "Fx_Item");
				g.AddComponent<QuestFixedItem>();
				return g;
			});
			Prefab("Prefabs/UI/InventoryNotificationQuest", () => new GameObject("InventoryNotificationQuest", typeof(UIWidget)));
			Prefab("Prefabs/Effects/Fx_Smoke", () => new GameObject("Fx_Smoke"));
		}
	}
}
