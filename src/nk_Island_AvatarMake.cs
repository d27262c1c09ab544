/*
 * Builds and dresses a character avatar at runtime. Parts are loaded by ID from the "Avatars"
 * asset bundle through Pool, copied onto new objects and stored by part type in avatarObj, with a
 * second mesh layer kept in avatarObjChild. Head parts (types 1–4) are parented to the face
 * locator as plain meshes. Body parts (types 5–9) become skinned meshes bound to the joints that
 * Awake collects, so Awake must run before any AvatarChange. FaceChange swaps the eyebrow, eye and
 * mouth textures on the face material, the color methods repaint the stored parts, and Update
 * passes settled expression changes to the face shader.
 */
using UnityEngine;
using System.Collections;
using Island;
using Island.Model;
using System.Linq;

public class nk_Island_AvatarMake : nk_Island_Avatar
{
	public Texture2D		ramp;							//テクスチャのランプ

	private GameObject		loc_face;						//顔全体のオブジェクト
	private GameObject		ctr_facial;						//表情コントローラのオブジェクト
	private Transform		facialTransform;				//表情が変化するTransform	
	/// <summary>
	/// Last expression value sent to the shader; FacialAnimation replaces it only after the
	/// controller position has held still for one frame.
	/// </summary>
	private float			facial;							//表情の度合　0：笑顔　1：怒り顔
	private float			facial_temp;					//表情比較用一時保存
	private GameObject		faceObj;						//顔のオブジェクト
	/// <summary>
	/// Instantiated copy of the loaded prefab; during the layer loop it is switched to the copy's
	/// first child, which is why cleanup then destroys its parent.
	/// </summary>
	private GameObject		avatarObj_temp;					//アバターの一時保存
	private float			eyebrowsOffset;					//テクスチャのオフセット(眉毛の)
		
	private MeshFilter		avatarMf;						//メッシュのフィルタ
	private MeshFilter		avatarMf2;						//メッシュのフィルタ
	private MeshRenderer	avatarMr;						//メッシュのレンダラ
	private MeshRenderer	avatarMr2;						//顔隠し用
	private Material		avatarMat;						//メッシュのマテリアル
	private Material		faceMaterial;					//顔のマテリアル
	private SkinnedMeshRenderer skinMeshRenderer;			//スキンメッシュのレンダラ

	private Texture2D		faceTex;						//顔のテクスチャ

	/// <summary>
	/// Part slot index parsed from the ID; FaceChange overwrites it with its own face type 1–3.
	/// </summary>
	private int				ID_type;						//素材の選択フラグ
	private int				childFlg;						//素材が多層構造か
	private int				boneCount;								//bones に格納した関節の数
	/// <summary>
	/// Character at index 4 of the hair object's name; "1" hides the second layer of slot 1.
	/// </summary>
	private string			hairFlg;						//髪の毛かフラグ
	/// <summary>
	/// Sum of the digits at name index 3 of the objects in slots 5–7; zero shows the costume's
	/// second layer (avatarObjChild[8]), and any other value hides it.
	/// </summary>
	private int				shoesFlg;						//靴フラグ

	public Color			color = new Color (0.411f, 0.537f, 0.635f, 1f);		//デフォルト布カラー
	public string[]			faceID = new string[3];			//顔男素材のID	
	
	/// <summary>
	/// Index 0 is a scratch slot for the object being built; indexes 1–9 hold the current part of
	/// each type, and avatarObjChild holds each type's second-layer object.
	/// </summary>
	public GameObject[]		avatarObj = new GameObject[10];//メッシュと子供のオブジェクト
	public GameObject[]		avatarObjChild = new GameObject[10];//
	/// <summary>
	/// Filled by SartchJoint in hierarchy order; a sixteenth matching joint overflows the array,
	/// and Awake reads all 15 entries, so the rig is expected to have exactly 15 matching joints.
	/// </summary>
	private Transform[]		bones = new Transform[15];		//ボーンの位置とオブジェクトの位置を合わせる
	private Matrix4x4[]		bindPoses = new Matrix4x4[15];	//bindPose 情報


	void Awake ()
	{
		loc_face = transform.Find ("joint/jt_pelvis/jt_spine/jt_head/loc_face").gameObject;
		faceObj = loc_face.transform.Find ("face").gameObject;
		
		// Unity returns this same material instance on later renderer.material accesses, so
		// faceMaterial and faceObj.renderer.material refer to one material.
		faceMaterial = faceObj.renderer.material;
		ctr_facial = transform.Find ("joint/jt_pelvis/jt_spine/jt_head/ctr_facial").gameObject;
		facialTransform = ctr_facial.transform;
		SartchJoint (this.gameObject);
		
		for(var i=0; i<bones.Length;i++)
		{
			// Maps the avatar root space into each bone's local space at rest, so body meshes
			// authored in root space can be skinned to this rig.
			bindPoses[i] = bones[i].worldToLocalMatrix * transform.localToWorldMatrix;
		}
	}
	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
		FacialAnimation ();
	}
	void FacialAnimation ()//表情の度合によって目線のテクスチャをオフセット
	{
		// Applies a value only when the controller's x equals last frame's reading and differs
		// from the applied value. Example: x reads 0.2 in two frames in a row, so facial becomes
		// 0.2 and _Facial is set to -20.
		if (facial_temp == facialTransform.localPosition.x && facial != facial_temp) {
			facial = facial_temp;
			faceMaterial.SetFloat ("_Facial", facial * -100);

		}
		
		facial_temp = facialTransform.localPosition.x;
	}
	public IEnumerator AvatarChange (string ID, Color skinColor, Color hairColor, bool ss = false)
	{
		// Characters 1–2 give the slot: "105000000" yields "05", so slot 5.
		ID_type = int.Parse (ID.Substring (1, 2));		//服/アクセのタイプを特定する

		// Skips reloading when the slot already holds an object with this exact name.
		if ((avatarObj [ID_type] && ID == avatarObj [ID_type].name)) yield break;

		yield return StartCoroutine (Pool.CreateTempCacheFromBundleCoroutine (Pool.AssetBundles.SingleOrDefault (m => {
			return m.name == "Avatars";
		}), new[]{
			"Avatars/Avatar/" + ID
		}));

		avatarObj [0] = Pool.LoadFromBundle<GameObject> ("Avatars/Avatar/" + ID);//一時保存した物体を二つに

		if (avatarObj [0]) {
			avatarObj_temp = Instantiate (avatarObj [0]) as GameObject;
			// An empty object named after the prefab without "(Clone)" receives the copied mesh,
			// so later name substrings read the bare name.
			avatarObj [0] = new GameObject (avatarObj_temp.name.Replace ("(Clone)", string.Empty));

			avatarMr = avatarObj_temp.GetComponent<MeshRenderer> ();
			avatarMat = avatarMr.renderer.material;

			// The loop runs once for the root mesh and again for child layers; second passes are
			// stored in avatarObjChild.
			childFlg = avatarObj_temp.transform.childCount;//レイヤーが2層以上かどうかチェック

			for (int i = 0; i<childFlg+1; i++) {

				if (childFlg >= 1 && i == 1) {//１枚目の時
					// On the second pass the mesh comes from the copy's first child, and a fresh
					// object named with "_B" is built.
					avatarObj_temp = avatarObj_temp.transform.GetChild (0).gameObject;
					avatarObj [0] = new GameObject (avatarObj [0].name + "_B");
				}

				avatarMf = avatarObj_temp.GetComponent<MeshFilter> ();

				switch (ID_type) {
				case 1://顔
				case 2://髪
				case 3://口
				case 4://目を非表示
					// Hair re-enables the face and slots 1–3 and removes any eye-hiding part in
					// slot 4.
					if(ID_type == 2)//髪の毛の時は、コアが無くとも表示
					{
						faceObj.SetActive (true);//目と口を表示
						if (avatarObj [1] != null) {//既に顔が格納されている場合は顔を表示
							avatarObj [1].SetActive (true);
						}
						if (avatarObj [2] != null) {
							avatarObj [2].SetActive (true);
						}
						if (avatarObj [3] != null) {
							avatarObj [3].SetActive (true);
						}

						if (avatarObj [4] != null) {//目の表示OFFの時は目を表示しない
							Destroy (avatarObj [4]);
						}
						hairFlg = avatarObj [0].name.Substring (4, 1);
					}


					// A mouth stays hidden while an eye-hiding part is present.
					if (ID_type == 3 && avatarObj [4] != null) {
						avatarObj [0].SetActive (false);
					}

					// The eye-hiding part hides the face and slot 1, removes slots 2 and 3, and
					// forces the hair flag to "1".
					if (ID_type == 4) {
						faceObj.SetActive (false);//目と口を非表示
						if (avatarObj [1] != null) {
							avatarObj [1].SetActive (false);
						}
						if (avatarObj [2] != null) {
							Destroy (avatarObj [2]);
						}
						if (avatarObj [3] != null) {
							Destroy (avatarObj [3]);
						}
						hairFlg = "1";
					}

					avatarObj [0].transform.parent = loc_face.transform;
					avatarObj [0].transform.localEulerAngles = avatarObj [0].transform.localPosition = new Vector3 (0, 0, 0);

					avatarMf2 = avatarObj [0].AddComponent<MeshFilter> ();
					avatarMr2 = avatarObj [0].AddComponent<MeshRenderer> ();
					avatarMf2.sharedMesh = avatarMf.sharedMesh;
					avatarMr2.renderer.material = avatarMat;
					avatarMr2.renderer.material.SetTexture ("_Ramp", ramp);//ランプシェーダを適用
					avatarMr2.renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
					avatarMr2.renderer.material.SetColor ("_Color", color);//服の色を反映

					// For slot 1 the hair flag is re-read from the stored hair object, and with
					// flag "1" the second layer starts hidden.
					if(ID_type == 1)//Sw2対応
					{
						if (avatarObj [2] != null) {
							hairFlg = avatarObj [2].name.Substring (4, 1);
						}

					avatarMr2.renderer.material.SetColor ("_HairColor", hairColor);//髪の色を反映
						if(hairFlg == "1" && i == 1)
						{
						avatarObj[0].SetActive(false);
						}
					}

					// Whatever head type is loaded, the second layer of slot 1 follows the current
					// hair flag.
					if(avatarObjChild[1] != null)//Sw2対応
					{
						if(hairFlg == "1")
						{
							avatarObjChild[1].SetActive(false);
						}
						else
						{
							avatarObjChild[1].SetActive(true);
						}
					}
					break;
				case 5://靴
				case 6://靴下
				case 7://ストッキング
				case 8://衣装
				case 9://アクセサリー

					avatarObj [0].transform.parent = transform;
					avatarObj [0].transform.localEulerAngles = avatarObj [0].transform.localPosition = new Vector3 (0, 0, 0);

					// Body parts are skinned to this avatar's collected bones and bind poses, and
					// their bounds are then recomputed from the mesh.
					skinMeshRenderer = avatarObj [0].AddComponent<SkinnedMeshRenderer> ();
					skinMeshRenderer.sharedMesh = avatarMf.sharedMesh;
					skinMeshRenderer.renderer.material = avatarMat;
					//ボーンにスキンメッシュ情報をコピー
					skinMeshRenderer.bones = bones;
					skinMeshRenderer.sharedMesh.boneWeights = avatarMf.sharedMesh.boneWeights;
					skinMeshRenderer.sharedMesh.bindposes = bindPoses;
					//Boundsを再計算
					skinMeshRenderer.sharedMesh.RecalculateBounds ();
					skinMeshRenderer.renderer.material.SetTexture ("_Ramp", ramp);//ランプシェーダを適用
					skinMeshRenderer.renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
					skinMeshRenderer.renderer.material.SetColor ("_Color", color);//服の色を反映

					// The costume's second layer stays hidden while the shoe flag is nonzero.
					if (ID_type == 8 && shoesFlg != 0 && i == 1) {
						avatarObj [0].SetActive (false);
					}

					if (avatarObjChild [8] != null) {
						if (shoesFlg == 0) {
							avatarObjChild [8].SetActive (true);
						} else {
							avatarObjChild [8].SetActive (false);
						}
						// A single-layer costume removes any existing second costume layer.
						if(ID_type == 8 && childFlg == 0)
						{
							Destroy(avatarObjChild [8]);//パンツ二枚穿いてる状態回避
						}

					}
										break;
				}

				//２枚目がある場合、以前のオブジェクトを破棄
				if (i == 0) {
					if (avatarObj [ID_type]) {
						Destroy (avatarObj [ID_type]); //既存の物体は破棄
					}
				} else {
					if (avatarObjChild [ID_type]) {
						Destroy (avatarObjChild [ID_type]); //既存の物体は破棄
					}
				}

				if (i == 0) {
					avatarObj [ID_type] = avatarObj [0];//物体を入れ替え
				} else {
					avatarObjChild [ID_type] = avatarObj [0];//物体を入れ替え
				}

			}//レイヤー膜

			// Destroys the instantiated copy: the copy itself for single-layer parts, otherwise
			// the parent of the child it was switched to.
			if (childFlg == 0) {
				Destroy (avatarObj_temp);
			} else {
				Destroy (avatarObj_temp.transform.parent.gameObject);
			}

			 //靴用の処理
			switch (ID_type) {
			case 5://靴のとき
			case 6://靴下のとき
			case 7://ストッキングを選択した場合
				// Recomputed over slots 5–7 after each shoe, sock or stocking change; character 3
				// of each name must be a digit, or int.Parse throws.
				shoesFlg = 0;
				if (avatarObj [5] != null) {
					shoesFlg += int.Parse (avatarObj [5].name.Substring (3, 1));
				}
				if (avatarObj [6] != null) {
					shoesFlg += int.Parse (avatarObj [6].name.Substring (3, 1));
				}
				if (avatarObj [7] != null) {
					shoesFlg += int.Parse (avatarObj [7].name.Substring (3, 1));
				}

				// Stockings and shoes or socks exclude each other. Stockings remove slots 5 and 6,
				// while shoes or socks fill an empty slot 5 or 6 through recursive calls and then
				// remove the stockings. The fixed IDs parse to slots 5 and 6, and each nested call
				// runs this block again.
				if (ID_type == 7) {

					if (avatarObj [5]) {
						Destroy (avatarObj [5]); 
					}
					if (avatarObj [6]) {
						Destroy (avatarObj [6]); 
					}

				} else {
					//アバターがない場合はデフォルトの靴下を表示
					if (!avatarObj [5]) {//靴
						yield return StartCoroutine (AvatarChange ("105000000", skinColor, hairColor));
					}
					if (!avatarObj [6]) {//靴下
						yield return StartCoroutine (AvatarChange ("106000000", skinColor, hairColor));
					}

					if (avatarObj [7]) {//ストッキングは足が見えるのでストッキングが格納されていたら破棄（靴下と)
						Destroy (avatarObj [7]);
					}
				}

				// Reapplies the costume's second-layer visibility using the recomputed flag.
				if (avatarObjChild [8] != null) {
					if (shoesFlg == 0) {
						avatarObjChild [8].SetActive (true);
					} else {
						avatarObjChild [8].SetActive (false);
					}
				}
				break;

			}//顔男関連処理終わり

		} else {
			// No asset was loaded, so the slot's current object is removed.
			Destroy (avatarObj [ID_type]);
		}
	}

	void SartchJoint (GameObject gameObject)
	{
		// Depth-first pre-order walk collecting objects whose names start with "jt_" and do not
		// contain "_end"; the walk order fixes each bone's index.
		if (gameObject.name.IndexOf ("jt_") == 0 && gameObject.name.IndexOf ("_end") == -1) {
			bones [boneCount] = gameObject.transform;
			boneCount++;
		}

		for (int i=0; i<gameObject.transform.childCount; i++) {
			GameObject go = gameObject.transform.GetChild (i).gameObject;
			SartchJoint (go);
		}
	}

	public IEnumerator FaceChange (string ID, Color skinColor, Color hairColor, Color eyesColor)
	{
		

		// The first character is the face part type, 1–3; any other digit puts the faceID index
		// out of range.
		ID_type = int.Parse (ID[0].ToString ());

	
		var lastId = faceID[ID_type - 1];
		// When this part changes, the cached textures of the previous ID are cleared, including
		// the mask for eyes and mouth.
		if(!string.IsNullOrEmpty(lastId) && lastId != ID)
		{
			if(ID_type == 1)
			{
				Pool.ClearTempCache("Avatars/Face/" + lastId);
			}
			else
			{
				Pool.ClearTempCache("Avatars/Face/" + lastId);
				Pool.ClearTempCache("Avatars/Face/mask/" + lastId + "_mask");
			}
		}
		
		// Eyebrows (type 1) load one texture, while eyes and mouth also load a mask.
		var paths = ID_type == 1? new[]{ "Avatars/Face/" + ID } : new[]{ "Avatars/Face/" + ID , "Avatars/Face/mask/" + ID + "_mask" };
		yield return StartCoroutine (Pool.CreateTempCacheFromBundleCoroutine (Pool.AssetBundles.SingleOrDefault (m => {
			return m.name == "Avatars";
		}), paths));

		faceTex = Pool.LoadFromBundle<Texture2D> ("Avatars/Face/" + ID);//ロードしたテクスチャの格納

		switch (ID_type) {
		case 1:
			faceID [0] = ID;//現在の表情フラグを設定
			faceObj.renderer.material.SetTexture ("_EyebrowsTex", faceTex);//テクスチャを適用
			break;
		case 2:
			faceID [1] = ID;//現在の表情フラグを設定
			faceObj.renderer.material.SetTexture ("_EyesTex", faceTex);//テクスチャを適用	
			faceTex = Pool.LoadFromBundle<Texture2D> ("Avatars/Face/mask/" + ID + "_mask");//ロードしたテクスチャの格納
			faceObj.renderer.material.SetTexture ("_EyesMaks", faceTex);//テクスチャを適用
			break;
		case 3:
			faceID [2] = ID;//現在の表情フラグを設定
			faceObj.renderer.material.SetTexture ("_MouthTex", faceTex);//テクスチャを適用		
			faceTex = Pool.LoadFromBundle<Texture2D> ("Avatars/Face/mask/" + ID + "_mask");//ロードしたテクスチャの格納
			faceObj.renderer.material.SetTexture ("_MouthMaks", faceTex);//テクスチャを適用
			break;
		}

		// Recomputed from the current eye ID on every face change, so a new eye part also moves
		// the eyebrows.
		faceMaterial.SetFloat ("_EyebrowsOffset", EyebrowsOffset (faceID [1]));//適用
		faceObj.renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		faceObj.renderer.material.SetColor ("_HairColor", hairColor);//髪の色を反映
		faceObj.renderer.material.SetColor ("_EyeColor", eyesColor);//目の色を反映
		faceTex = null;
	}

	//目の色の変更
	public void EyesColorChange (Color eyesColor)
	{
		faceObj.renderer.material.SetColor ("_EyeColor", eyesColor);//目の色を反映
	}

	//髪の色の変更
	public void HairColorChange (Color hairColor)
	{
		faceObj.renderer.material.SetColor ("_HairColor", hairColor);//髪の色を反映
		//若干処理がほっこり（sw2対応）
		if (avatarObj [1] != null) {
			// Besides the face, only slot 1 and its second layer receive the hair color.
			avatarObj [1].renderer.material.SetColor ("_HairColor", hairColor);//髪の色を反映
		}
		if (avatarObjChild [1] != null) {
			avatarObjChild [1].renderer.material.SetColor ("_HairColor", hairColor);//髪の色を反映
		}
	}

	//肌の色の変更
	public void SkinColorChange (Color skinColor)
	{
		faceObj.renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映（顔）
		// Skin color goes to the face, slot 1 and its second layer, and slots 5–9; head slots 2–4
		// are not updated.
		if (avatarObj [1] != null) {
			avatarObj [1].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映（下着上）
		}
		if (avatarObjChild [1] != null) {
			avatarObjChild [1].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映（下着上）
		}
		//以下服システム

		if (avatarObj [5] != null) {
			avatarObj [5].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		}
		if (avatarObj [6] != null) {
			avatarObj [6].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		}
		if (avatarObj [7] != null) {
			avatarObj [7].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		}
		if (avatarObj [8] != null) {
			avatarObj [8].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		}
		if (avatarObj [9] != null) {
			avatarObj [9].renderer.material.SetColor ("_SkinColor", skinColor);//肌の色を反映
		}
	}

	void OnDestroy ()
	{
		// Only the renderer from the most recent head part is destroyed; the other fields are just
		// released.
		Destroy (avatarMr2);
		avatarMr2 = null;
		avatarMat = null;
		faceMaterial = null;
		ramp = null;
		faceTex = null;
	}
}
