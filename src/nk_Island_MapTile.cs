/*
 * Copies a map tile's inspector settings for fog, tone, heat haze, sun flare and cave lighting
 * into the camera's post effect and the sky controller when the tile wakes. It then loads the
 * tile's optional world particle from an asset bundle in a coroutine. Each frame it keeps the
 * sea-of-clouds materials' shadow colour in step with the sky's cloud material, and it can animate
 * the fog height.
 */
using UnityEngine;
using System.Collections;
using Island;
using UniRx;
using System.Linq;

public class nk_Island_MapTile : MonoBehaviour {
	
	public GameObject CameraAndSky;
	
	public float fog;
	public bool fogHDR;
	
	public bool fogHeightAnime;
	public float fogHeight = 1.5f;
	
	public bool cave;
	public Color globalColor = new Color(0,0,0,0);
	public bool heatHaze;
	public bool SunFLare;
	
	[Range(0, 2)]
	public float tone;
	
	public GameObject seaOfClouds1;
	public GameObject seaOfClouds2;
	public Material NoDepthCloudsMaterial;
	private Material seaOfCloudsMaterial1;
	private Material seaOfCloudsMaterial2;
	
	private GameObject cam;
	private GameObject SkyAndLight;
	
	//クエスト追加
	private GameObject LandMarkObject;
	private GameObject landMark;
	private GameObject worldParticlePrefab;
	private GameObject worldParticle;
	
	private nk_PostFX_FakeHDR nk_PostFX_FakeHDR;
	private nk_Island_SkyTime nk_Island_SkyTime;
	
	void Awake(){

		// Without an inspector reference the rig is looked up by name, and both branches below
		// expect the camera and the Sky and Light children at these paths.
		if (CameraAndSky == null)
		{
			CameraAndSky = GameObject.Find("CameraAndSky").gameObject;
		}

		if (CameraAndSky == null)
		{
			cam = GameObject.Find("/CameraAndSky/Camera_root/GameObject/Camera");
			SkyAndLight = GameObject.Find("/CameraAndSky/Sky and Light");
		}
		else
		{
			cam = CameraAndSky.transform.Find("Camera_root/GameObject/Camera").gameObject;
			SkyAndLight = CameraAndSky.transform.Find("Sky and Light").gameObject;
		}

		nk_PostFX_FakeHDR = cam.GetComponent<nk_PostFX_FakeHDR>();
		nk_Island_SkyTime = SkyAndLight.GetComponent<nk_Island_SkyTime>();

		//ゾーン01から強制的にAIRモードを適用
		nk_PostFX_FakeHDR.AirDistance = true;

		nk_PostFX_FakeHDR.heatHazeShader = heatHaze;
		
		nk_PostFX_FakeHDR.tone = tone;
		
		// Fog density, HDR fog, cave mode, global colour and sun flare are pushed here once, so
		// later changes to these fields are not forwarded.
		nk_Island_SkyTime.globalDensity = fog;
		nk_Island_SkyTime.fogHDR = fogHDR;
		nk_Island_SkyTime.cave = cave;
		nk_Island_SkyTime.globalColor = globalColor;
		nk_Island_SkyTime.SunFLareChk = SunFLare;
		
		//Island07などの雲
		if(seaOfClouds1 != null){
			// The material swap runs before the materials are cached, so the cache holds what the
			// renderers use after the swap. seaOfClouds2 must be set whenever seaOfClouds1 is.
			changeCloudMaterial();
			seaOfCloudsMaterial1 = seaOfClouds1.renderer.material;
			seaOfCloudsMaterial2 = seaOfClouds2.renderer.material;
		}
		
		//クエスト追加 ワールドパーティクル読み込み
		MainThreadDispatcher.StartCoroutine(SetWorldParticle());
	}
	
	private IEnumerator SetLandMarkObj(){
		// The map prefix is the object name up to its first underscore, so a tile named Zone01_A
		// uses Zone01_LandMark.
		string[] mapName = this.name.Split('_');
		string path = "Prefabs/Quest/LandMark/"+mapName[0]+"_LandMark";
		yield return MainThreadDispatcher.StartCoroutine(Pool.CreateTempCacheFromBundleCoroutine(Pool.AssetBundles.SingleOrDefault(m => m.name == "Prefabs/Quest/LandMark"), new []{path}));
		LandMarkObject = Pool.LoadFromBundle<GameObject>(path);
		//ランドマークを表示
		landMark = nk_Island_SkyTime.landMark;

		// すでにあるランドマークを削除
		for(int i = 0 ; i < landMark.transform.childCount ; i++){
			// Destroy is deferred to the end of the frame, so childCount and the indices stay
			// stable while the loop clears the old landmarks.
			GameObject child = landMark.transform.GetChild(i).gameObject;
			Destroy(child);
		}
		// ランドマーク設置
		if(LandMarkObject != null){
			LandMarkObject = Instantiate(LandMarkObject) as GameObject;
			LandMarkObject.transform.parent = landMark.transform;
			LandMarkObject.transform.localPosition = Vector3.zero;
			LandMarkObject.transform.localEulerAngles = Vector3.zero;
		}
	}
	
	//クエスト追加 ワールドパーティクル読み込み
	private IEnumerator SetWorldParticle(){

		string[] mapName = this.name.Split('_');
		string path;
		// For a tile named Zone01_A, the path is
		// Prefabs/Quest/MapObjects/Zone01/Zone01_worldParticle.
		path = "Prefabs/Quest/MapObjects/"+mapName[0]+"/"+mapName[0]+"_worldParticle";

		// SingleOrDefault returns null when no bundle matches, which ends the coroutine without a
		// particle. More than one match throws.
		var ab = Pool.AssetBundles.SingleOrDefault(m => m.name == ("Prefabs/Quest/MapObjects/"+mapName[0]));

		if(ab == null) yield break;

		// Single needs exactly one path-info entry for the bundle. The coroutine also stops if
		// that entry does not list the particle path.
		if(!Pool.AssetPathInfos.Single(info => info.name == ab.name).assets.Contains(path)) yield break;

		yield return MainThreadDispatcher.StartCoroutine(Pool.CreateTempCacheFromBundleCoroutine(ab, new []{path}));

		// The particle is created at the scene root rather than under this tile, so it outlives
		// the tile unless OnDestroy removes it.
		worldParticle = Instantiate(Pool.LoadFromBundle<GameObject>(path)) as GameObject;
		nk_cameraConstraint nk_cameraConstraint = worldParticle.GetComponent<nk_cameraConstraint>();
		if(nk_cameraConstraint != null){
			// The constraint is given the camera that Awake found.
			nk_cameraConstraint.CameraObj = cam;
		}
	}

	// Update is called once per frame
	void Update () {
		//Island07などの雲
		if(seaOfClouds1 != null){
			// This is copied every frame so the clouds follow the sky's changing shadow colour.
			seaOfCloudsMaterial1.SetColor("_ShadowColor", nk_Island_SkyTime.cloudMaterial.GetColor("_ShadowColor"));
			seaOfCloudsMaterial2.SetColor("_ShadowColor", nk_Island_SkyTime.cloudMaterial.GetColor("_ShadowColor"));
		}
		//高さフォグを常時変化させておく
		if(fogHeightAnime == true){
			// The height swings between fogHeight − 1 and fogHeight + 1 over about 12.6 seconds
			// (2π / 0.5), which is 0.5 to 2.5 with the default of 1.5.
			nk_Island_SkyTime.height = fogHeight - Mathf.Sin(Time.time * 0.5f);
		}
	}

	void changeCloudMaterial(){
	
		//Nvidia Tager3の場合のみ雲の映り込みをOFFにする
		if(SystemInfo.graphicsDeviceName == "NVIDIA Tegra 3"){
			if(NoDepthCloudsMaterial != null){
				//雲の素材
				Material m =  seaOfClouds1.renderer.material;
				Texture2D _Cloud = m.GetTexture("_Cloud") as Texture2D;
				float _Strength = m.GetFloat("_Strength");
				float _Amount = m.GetFloat("_Amount");
				float _BumpStrength = m.GetFloat("_BumpStrength");
				float _BumpSize = m.GetFloat("_BumpSize");
				Texture2D _Ramp = m.GetTexture("_Ramp") as Texture2D;
				float _Brightness = m.GetFloat("_Brightness");
				Color _ShadowColor = m.GetColor("_ShadowColor");
				float _Speed = m.GetFloat("_Speed");
				Color _FogColor = m.GetColor("_FogColor");
				float _CaveAdjustment = m.GetFloat("_CaveAdjustment");
				
				//反映
				seaOfClouds1.renderer.material = NoDepthCloudsMaterial;
				seaOfClouds2.renderer.material = NoDepthCloudsMaterial;
				
				NoDepthCloudsMaterial.SetTexture("_Cloud", _Cloud);
				NoDepthCloudsMaterial.SetFloat("_Strength", _Strength);
				NoDepthCloudsMaterial.SetFloat("_Amount", _Amount);
				NoDepthCloudsMaterial.SetFloat("_BumpStrength", _BumpStrength);
				NoDepthCloudsMaterial.SetFloat("_BumpSize", _BumpSize);
				NoDepthCloudsMaterial.SetTexture("_Ramp", _Ramp);
				NoDepthCloudsMaterial.SetFloat("_Brightness", _Brightness);
				NoDepthCloudsMaterial.SetColor("_ShadowColor", _ShadowColor);
				NoDepthCloudsMaterial.SetFloat("_Speed", _Speed);
				NoDepthCloudsMaterial.SetColor("_FogColor", _FogColor);
				NoDepthCloudsMaterial.SetFloat("_CaveAdjustment", _CaveAdjustment);
			}
		}
	}

	void OnDestroy()
	{
		Destroy (worldParticle);
	}
}
