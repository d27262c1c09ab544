// The host's part for the clear movie that a quest's first clear leads to, with its sets and stage tiles (PrefabsQuest); for
// the scenes the game itself never loads: the editor tools (AvatarCapture, BaseInit, MapCapture) and the project folder they
// read, the developer test scenes (named after their scripts); and the debug popup, gateway, bullet and motion effect prefabs.
using System.IO;
using System.Linq;
using UnityEngine;
using Island.Movie;
using Island.Tutorial;

namespace Island.Player {
	public static partial class Host {
		const string FakeHDRShader = "Hidden/nk_PostFX/nk_PostFX_FakeHDR";
		static readonly string[] movieTiles = { "sands_1100_1", "sands_1000_1", "cliff_1000_5", "jungle_1000_1", "lake_1010_1", "mount_1000_1", "mount_1000_0" };
		// The motion clips that the motion test player lists in the project folder: the stand and a wave.
		static readonly string[] motionClips = { "200112_Stand", "100331_Handwave" };

		static partial void RegisterTools() {
			// The project folder (Application.dataPath) holds a file for each asset the tools and test players list.
			foreach (var path in movieTiles.Select(c => TilePath(c) + ".prefab").Concat(motionClips.Select(c => "Animations/Common/Player/" + c + ".anim"))) {
				var file = Path.Combine(Application.dataPath, "BundleResources", path);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				if (!File.Exists(file)) File.WriteAllText(file, "");
			}
			EngineLoop.RegisterScene("ClearMovie", () => {
				var ui = UIScene();
				Child(ui, "Camera/ClearMovieText/Frame/Label", typeof(UILabel));
				Child(ui, "Camera/ClearMovieText/Frame/tapcol", typeof(Island.UIButton), typeof(BoxCollider));
				Child(ui, "Camera/ClearMovieText", typeof(Island.UI.ClearMovieText));
				new GameObject("Movie", typeof(MovieSelector));
			});
			foreach (var area in new[] { "Forest", "Sands", "Cliff", "Jungle", "Lake", "Mountain" }) {
				var name = "MovieSetClear" + area;
				EngineLoop.RegisterBundleAsset("Prefabs/Quest/Movies/" + name, _ => MovieSet(name));
			}
			foreach (var code in movieTiles) {
				var c = code;
				EngineLoop.RegisterBundleAsset(TilePath(c), _ => MovieTile(c));
			}
			Prefab("FX/Fx_Gateway", () => {
				var g = new GameObject("Fx_Gateway", typeof(BoxCollider), typeof(nk_Island_GatewayChange));
				g.GetComponent<BoxCollider>().isTrigger = true;
				g.AddComponent<Island.Quest.Gateway>();
				return g;
			});
			Prefab("Prefabs/Quest/AtkBullet", () => {
				var g = new GameObject("AtkBullet", typeof(SphereCollider), typeof(tkBulletShot));
				g.GetComponent<SphereCollider>().isTrigger = true;
				return g;
			});
			Prefab("Fx/Motion/1003_fx", () => new GameObject("1003_fx"));

			EngineLoop.RegisterScene("AvatarCapture", () => {
				new GameObject("Camera", typeof(Camera));
				new GameObject("Directional light", typeof(Light));
				var ui = UIScene();
				foreach (var b in new[] { "AvatarAll", "AvatarDiff" }) Child(ui, "Camera/Grid/" + b, typeof(Island.UIButton), typeof(BoxCollider)).GetComponent<Island.UIButton>().se = Island.UIButton.SE.None;
				new GameObject("AvatarCapture", typeof(Island.Tool.AvatarCapture));
			});
			EngineLoop.RegisterScene("BaseInit", () => {
				UIScene();
				var grid = new GameObject("Grid");
				Child(grid, "GridContents");
				grid.AddComponent<Island.Base.Grid>();
				var eye = new GameObject("BaseCamera");
				Get<Camera>(eye, "GameObject/Camera").transform.localRotation = Quaternion.Euler(90, 0, 0);    // looks down on the ground, as the camp's
				Get<nk_PostFX_FakeHDR>(eye, "GameObject/Camera").shader = Shader.Find(FakeHDRShader);
				eye.AddComponent<Island.Base.BaseCamera>();
				Child(new GameObject("ObjList"), "ScrollPanel/Grid");
				new GameObject("OutputButton", typeof(Island.UIButton), typeof(BoxCollider)).GetComponent<Island.UIButton>().se = Island.UIButton.SE.None;
				for (int id = 4010001; id <= 4010009; id++) new GameObject("Facility" + id, typeof(Island.UIButton), typeof(BoxCollider)).GetComponent<Island.UIButton>().se = Island.UIButton.SE.None;
				new GameObject("BaseInit", typeof(Island.Tool.BaseInit));
			});
			EngineLoop.RegisterScene("MapCapture", () => {
				CameraAndSky(null);
				// The bundles can't be read synchronously: the tiles the tool lists are cached before its first frame.
				var root = Path.Combine(Application.dataPath, "BundleResources");
				foreach (var file in Directory.GetFiles(Path.Combine(root, "Prefabs/Quest/Maps"), "*.prefab", SearchOption.AllDirectories)) {
					var path = Path.GetRelativePath(root, file);
					Pool.commonCache[Path.ChangeExtension(path, null)] = Resources.LoadAssetAtPath("Assets/BundleResources/" + path, typeof(GameObject));
				}
				new GameObject("MapCapture", typeof(Island.Tool.MapCapture));
			});

			EngineLoop.RegisterScene("TestZennelin", () => new GameObject("TestZennelin", typeof(TestZennelin)));
			EngineLoop.RegisterScene("TestZennelin2", () => new GameObject("TestZennelin2", typeof(TestZennelin2)));
			EngineLoop.RegisterScene("IxsarioTest", () => {
				var brush = Child(UIScene(), "Camera/BrushFx", typeof(UIWidget));
				Child(brush, "Mask", typeof(UIWidget));
				Child(brush, "Brush", typeof(UISprite), typeof(TweenAlpha));
				Child(brush, "Label", typeof(UILabel));
				brush.AddComponent<BrushFx>();
				new GameObject("IxsarioTest", typeof(IxsarioTest));
			});
			EngineLoop.RegisterScene("kinoutest", () => {
				UIScene();
				new GameObject("Kinou", typeof(Kinou));
				new GameObject("kinoutest", typeof(kinoutest));
			});
			// The motion test players: one playing the project's motions by number, one the emotion named in its inspector, and
			// one switching to its run clip after half a second.
			EngineLoop.RegisterScene("nk_Island_Motion_test", () => {
				var player = new GameObject("player", typeof(UnityEngine.Animation));
				Child(player, "motionFx");
				player.AddComponent<nk_Island_Motion_test>();
				var actor = new GameObject("actor", typeof(UnityEngine.Animation));
				actor.GetComponent<UnityEngine.Animation>().AddClip(new AnimationClip { name = "1003_wave", length = 1 }, "1003_wave");
				actor.GetComponent<UnityEngine.Animation>().AddClip(new AnimationClip { name = "Stand" }, "Stand");
				Child(actor, "motionFx");
				var emotion = actor.AddComponent<nk_Island_emotion_test>();
				emotion.number = "1003"; emotion.go = true;
				var changer = new GameObject("changer", typeof(UnityEngine.Animation));
				changer.SetActive(false);
				var change = changer.AddComponent<nk_Island_MotionChanger>();
				change.clip = new AnimationClip { name = "Run" }; change.startTime = 0.5f;
				changer.SetActive(true);
			});
			// The enemy test: a sheep on the ground that walks to the player, and a shooter with its attack point behind it.
			EngineLoop.RegisterScene("tkEnemy", () => {
				var ground = new GameObject("ground", typeof(BoxCollider));
				ground.transform.position = new Vector3(0, -0.5f, 0); ground.GetComponent<BoxCollider>().size = new Vector3(100, 1, 100);
				var player = new GameObject("player");
				player.transform.position = new Vector3(0, 0.01f, 10);
				var sheep = new GameObject("sheep", typeof(CharacterController), typeof(UnityEngine.Animation));
				sheep.transform.position = new Vector3(0, 0.01f, 0);
				sheep.tag = "Object";
				sheep.AddComponent<tkEnemy>().targetObj = player;
				var actor = new GameObject("actor", typeof(CharacterController), typeof(UnityEngine.Animation));
				actor.transform.position = new Vector3(0, 0, -2);
				Child(actor, "AtkPoint").transform.position = new Vector3(0, 1, -1);
				actor.AddComponent<tkActCharacter>();
			});
			// The render test: a camera lowering its resolution, with the sun and moon and the selection outline; a test camera
			// compositing its particles; and a camera with the render options.
			EngineLoop.RegisterScene("TestMainCamera", () => {
				var main = new GameObject("main", typeof(Camera));
				main.AddComponent<nk_LowerResolution>();
				main.AddComponent<nk_LowerResolution4>();
				main.AddComponent<nk_PostFX_SunAndMoon>();
				main.AddComponent<nk_PostFX_selection>().lineSize = 0.7f;
				var test = new GameObject("test", typeof(Camera)).AddComponent<TestMainCamera>();
				test.HiddenReplaceShader = Shader.Find("replace"); test.CompositeShader = Shader.Find("composite");
				test.blendMaterial = new Material(Shader.Find("blend"));
				var hdr = new GameObject("hdr", typeof(Camera), typeof(nk_PostFX_FakeHDR));
				hdr.GetComponent<nk_PostFX_FakeHDR>().shader = Shader.Find(FakeHDRShader);
				hdr.AddComponent<nk_test_RenderOption>();
			});
			// The debug observer's scene: the UI, the stage camera and sky that the debug popup hides, and the observer.
			EngineLoop.RegisterScene("DebugObserver", () => {
				UIScene();
				new GameObject("CameraAndSky");
				new GameObject("DebugObserver", typeof(DebugObserver));
			});
			Prefab("Prefabs/Debug/DebugPopup", () => {
				var g = new GameObject("DebugPopup", typeof(TweenAlpha), typeof(TweenScale));
				foreach (var b in new[] { "MenuContents/StatusButton", "MenuContents/ItemButton", "MenuContents/SnsButton", "StatusContents/BackButton",
					"ItemContents/SaveButton", "ItemContents/BackButton", "SnsContents/MailButton", "SnsContents/LineButton", "SnsContents/TwitterButton",
					"SnsContents/FacebookButton", "SnsContents/BackButton" })
					Child(g, "Frame/" + b, typeof(Island.UIButton), typeof(BoxCollider));
				foreach (var p in new[] { "Coin", "Diamond", "Lv", "Exp", "Stamina" }) {
					Child(g, "Frame/StatusContents/ListPanel/Grid/" + p + "Panel/SaveButton", typeof(Island.UIButton), typeof(BoxCollider));
					Child(g, "Frame/StatusContents/ListPanel/Grid/" + p + "Panel/Value", typeof(UIInput));
				}
				Child(g, "Frame/ItemContents/ListPanel", typeof(UIScrollView));
				Child(g, "Frame/ItemContents/ListPanel/Grid", typeof(UIGrid));
				Child(g, "Frame/ItemContents/AmountInput", typeof(UIInput));
				g.AddComponent<DebugPopup>();
				return g;
			});
		}

		static string TilePath(string code) { return "Prefabs/Quest/Maps/" + code.Split('_')[0] + "/" + code; }

		/// <summary>A clear movie's set: the stage's camera and sky, five places for the party, and the set's own parts.</summary>
		static GameObject MovieSet(string name) {
			var set = new GameObject(name, typeof(MovieSound));
			var rig = CameraAndSky(set);
			if (name == "MovieSetClearForest") {
				for (int i = 1; i <= 5; i++) Child(set, "Locater/Character0" + i, typeof(MovieCharacter));
				Child(set, "RockAnimation/Rock", typeof(UnityEngine.Animation));
				Child(set, "SmokeEffect").SetActive(false);
				var cut = Child(set, "CameraAnimation").AddComponent<nk_Island_EventCamAnime>();
				cut.SkyAndLight = rig;
				cut.animationClip = new AnimationClip { name = "ForestClearCamera", length = 8f };
			} else {
				set.AddComponent<Animator>();
				for (int i = 1; i <= 5; i++) Child(set, "Player0" + i, typeof(MovieCharacter));
			}
			return set;
		}

		/// <summary>A stage tile as the movies show it: its fog and tone for the sky, and a gateway marker on each side.</summary>
		static GameObject MovieTile(string code) {
			var tile = new GameObject(code);
			var environment = tile.AddComponent<nk_Island_MapTile>();
			environment.fog = 0.05f;
			environment.fogHeightAnime = true;
			environment.tone = 0.8f;
			var sides = new[] { new Vector3(0, 0, -8), new Vector3(8, 0, 0), new Vector3(0, 0, 8), new Vector3(-8, 0, 0) };
			for (int i = 0; i < 4; i++) {
				var marker = Child(tile, "Gateway" + (i + 1));
				marker.transform.localPosition = sides[i];
				marker.AddComponent<nk_Island_FxGateway>().ID = i + 1;
			}
			return tile;
		}

		/// <summary>
		/// A stage's camera and sky ("CameraAndSky", under parent or at the root): the camera with its fog and post effects;
		/// the sky and light in the afternoon, a light rain, with sun, moon, stars, clouds, flare and the landmark point.
		/// </summary>
		static GameObject CameraAndSky(GameObject parent) {
			var rig = parent == null ? new GameObject("CameraAndSky") : Child(parent, "CameraAndSky");
			var cam = Child(rig, "Camera_root/GameObject/Camera", typeof(Camera), typeof(GlobalFog), typeof(nk_PostFX_SunAndMoon), typeof(nk_PostFX_FakeHDR));
			var sky = Child(rig, "Sky and Light");
			Child(sky, "LandMark");
			var hdr = cam.GetComponent<nk_PostFX_FakeHDR>();
			hdr.shader = Shader.Find(FakeHDRShader);
			hdr.SkyAndLight = sky;
			var s = sky.AddComponent<nk_Island_SkyTime>();
			s.CameraObj = cam;
			s.LightObj = Get<Light>(sky, "Light");
			s.SunAndMoon = Child(sky, "SunAndMoon");
			s.Sun = Child(sky, "SunAndMoon/Sun", typeof(MeshRenderer), typeof(LensFlare));
			s.Moon = Child(sky, "SunAndMoon/Moon", typeof(MeshRenderer));
			s.Star = Child(sky, "Star", typeof(MeshRenderer));
			s.Sky = Child(sky, "BG", typeof(MeshRenderer));
			s.Cloud = Child(sky, "Cloud", typeof(MeshRenderer));
			s.SunFLare = Child(sky, "SunFlare/Flare");
			s.SunFLareChase = Child(sky, "SunFlare/Chase");
			s.SunFLareTemp = Child(sky, "SunFlare/Temp");
			s.Rain = Child(sky, "Rain", typeof(nk_IslandRain));
			s.LightColor = new Gradient(); s.sunColor = new Gradient(); s.moonColor = new Gradient();
			s.LightColor_Results = new Gradient(); s.sunColor_Results = new Gradient(); s.moonColor_Results = new Gradient();
			for (int i = 0; i < 5; i++) { s.skyColor[i] = new Gradient(); s.skyColor_Results[i] = new Gradient(); }
			s.time = 15;
			s.rainDrops = 250;
			return rig;
		}
	}
}
