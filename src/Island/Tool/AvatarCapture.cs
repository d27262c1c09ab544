/*
 * Renders one PNG icon per avatar master entry by dressing a single reused character, posing
 * camera and light for the entry's type, and reading back a post-processed render. Awake runs
 * asset lookup, master download and top-data import in sequence, and only then binds the two grid
 * buttons. Both buttons start the same Capture coroutine and differ only in whether existing files
 * are rewritten. The camera, light and material are set once in Awake and shared by every capture
 * pass.
 */
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using Island;
using Island.Tool;
using Island.Master;
using Island.Model;

namespace Island.Tool{
	public class AvatarCapture :MyMonoBehaviour{
		protected Light light;
		protected Camera mainCam;
		protected Material mat;

		protected RenderTexture rt0;

		/// <summary>
		/// Pixel size of every icon; the render texture, the temporary blit target and the
		/// read-back texture all use it.
		/// </summary>
		public int width = 128;
		public int height = 128;

		protected override void Awake() 
		{
			base.Awake();

			var shader = Shader.Find("Hidden/nk_PostFx_Island_AvatrtStudio");
		
			mat = new Material(shader);

			mainCam = GameObject.Find("Camera").GetComponent<Camera>();

			light = GameObject.Find("Directional light").GetComponent<Light>();

			// Each step starts only after the previous one emits. The asset response gives the
			// master URL and key, the master download runs, the top API is called with empty
			// arguments, and its JSON is imported; an error anywhere ends the chain with the
			// buttons still unbound.
			API.Asset()
				.SelectMany(r => 
					{
						var url = (string)r.GetJson()["m"]["u"];
						var key = (string)r.GetJson()["m"]["k"];
						Island.Master.DB.Key = key;
						return Observable.FromCoroutine(observer => DownloadMaster(observer, url));
					}
				)
				.SelectMany(_ => API.Top(string.Empty, string.Empty))
				.SelectMany(r => Util.ImportTopData(r.GetJson()))
				.Subscribe(__ => 
					{
						GameObject.Find("UI Root/Camera/Grid/AvatarAll").GetComponent<UIButton>().AsClickObservable()
							.Subscribe(_ => AvatarAll());

						GameObject.Find("UI Root/Camera/Grid/AvatarDiff").GetComponent<UIButton>().AsClickObservable()
							.Subscribe(_ => AvatarDiff());
					})
				;
		}

		/// <summary>
		/// Turns the download coroutine into an observable that emits one Unit and completes after
		/// DB.Download finishes, so the next SelectMany in Awake runs once.
		/// </summary>
		protected IEnumerator DownloadMaster(IObserver<Unit> observer, string url)
		{
			//原始アセットを取得
			yield return StartCoroutine(Island.Master.DB.Download(url));

			observer.OnNext(Unit.Default);
			observer.OnCompleted();
		}

		protected void AvatarAll()
		{
			StartCoroutine(Capture(true));
		}

		protected void AvatarDiff()
		{
			StartCoroutine(Capture(false));
		}

		/// <summary>
		/// Visits every m_avatar row and reuses one RenderTexture and one character for all
		/// entries. It yields while each avatar loads, so a run spans many frames.
		/// </summary>
		protected IEnumerator Capture(bool overwrite)
		{
			var rt0 = new RenderTexture(width,height,16,RenderTextureFormat.ARGB32);
			rt0.filterMode = FilterMode.Point;

			mainCam.targetTexture = rt0;

			var character = Character.Create();

			var masters = 
				DB.Query("select * from m_avatar")
					.Select(row => Island.Master.Avatar.Get((int)row["avatar_id"]));

			foreach(var master in masters) {

				// Skips ids whose digits after the sixth parse to zero, except 301000000:
				// 301000000 gives 0 but is kept, 301000001 gives 1 and is kept, and 302000000
				// gives 0 and is skipped.
				if(int.Parse(master.avatar_id.ToString().Substring(6))==0 && master.avatar_id != 301000000)
					continue;

				var path = string.Empty;
				// Hair icons are named by avatar id; other types use the item_id of their first
				// m_item row, and First() throws if there is none.
				if(master.avatar_type == AvatarType.Hair) {
					path = "Assets/BundleResources/Images/Hair/" + master.avatar_id + ".png";
				}
				else{
					var item = DB.Query("select * from m_item where avatar_id = " + master.avatar_id).First();
					var item_id = (int)item["item_id"];
					path = "Assets/BundleResources/Images/Item/item_" + item_id + ".png";
				}

				// With overwrite false, entries whose PNG already exists are not rendered again.
				if(!overwrite && File.Exists(path)) {
					continue ;
				}

				EquippedLooks looks = null;
				EquippedAvatar avatar = null;

				// Sex 1 or 3 uses the male default looks at the origin; any other value uses the
				// female looks shifted 0.02 along x.
				if(master.sex == 1 || master.sex == 3) {
					looks = EquippedLooks.Default(Island.Model.Gender.Male);
					character.transform.position = Vector3.zero;
				}
				else {
					looks = EquippedLooks.Default(Island.Model.Gender.Female);
					character.transform.position = new Vector3(0.02f,0.0f,0.0f);
				}

				// Only the four head-area types skip this fixed clothing item, which is equipped
				// on the looks before the EquippedAvatar is built from them.
				if(!(master.avatar_type == AvatarType.Hair || master.avatar_type == AvatarType.Hat || master.avatar_type == AvatarType.Face || master.avatar_type == AvatarType.FullFace))
					looks.Equip(4030035);//簡易的な服

				avatar = new EquippedAvatar(looks);

				if(master.avatar_type == AvatarType.Hair) {
					var looksQuery = "select * from m_looks where avatar_id = " + master.avatar_id;
					var lr = DB.Query(looksQuery).First();
					looks.Equip((int)lr["looks_id"]);
				}
				else{
					avatar.Equip(master.Item.item_id);
				}

				var setAvatarEnd = false;
				// The flag flips two frames after SetAvatar emits, and the loop yields frame by
				// frame until then, so joints and the Animation are looked up on the loaded model.
				character.SetAvatar(avatar, looks, AvatarLoader.ComponentType.CharaMake).DelayFrame(2).Subscribe(_=> setAvatarEnd = true);

				while(!setAvatarEnd)
					yield return null;

				var anim = character.GetComponentInChildren<Animation>();
				
				var jt_spine = Util.FindChild(character.transform,"jt_spine");
				var jt_L_hip = Util.FindChild(character.transform,"jt_L_hip");
				var jt_R_hip = Util.FindChild(character.transform,"jt_R_hip");
				var jt_L_shoulder = Util.FindChild(character.transform,"jt_L_shoulder");
				var jt_R_shoulder = Util.FindChild(character.transform,"jt_R_shoulder");

				anim.enabled = true;

				light.transform.rotation = Quaternion.Euler(42.7052f,147.6f,0.0f);

				// Each listed type gets a fixed camera pose; a type without a case keeps the pose
				// left by the previous entry.
				switch((int)master.avatar_type){//hair
					case (int)AvatarType.Hair:
						mainCam.transform.position = new Vector3(0.0f,0.8826113f,0.6868511f);
						mainCam.transform.rotation = Quaternion.Euler(0.0f,180.0f,0.0f);
						break;
					case (int)AvatarType.Hat://帽子
					case (int)AvatarType.Face://顔装備
					case (int)AvatarType.FullFace://全面装備
						mainCam.transform.position = new Vector3(0.0f,0.8826113f,0.6868511f);
						mainCam.transform.rotation = Quaternion.Euler(0.0f,180.0f,0.0f);
						break;
					case (int)AvatarType.HalfTops://トップス
						mainCam.transform.position = new Vector3(-0.2317992f,0.697031f,0.6059706f);
						mainCam.transform.rotation = Quaternion.Euler(11.77682f,159.7067f,358.6535f);
						break;
					case (int)AvatarType.Bottoms://ボトムス
						mainCam.transform.position = new Vector3(-0.2419602f,0.4929501f,0.6475777f);
						mainCam.transform.rotation = Quaternion.Euler(11.77682f,159.7067f,358.6535f);
						break;
					case (int)AvatarType.Shoe://シューズ
						mainCam.transform.position = new Vector3(-0.2761736f,0.6677731f,1.115985f);
						mainCam.transform.rotation = Quaternion.Euler(11.85247f,166.2763f,0.0f);
						break;
					case (int)AvatarType.Bag://カバン装備
						mainCam.transform.position = new Vector3(0.0f,0.378052f,0.6119891f);
						mainCam.transform.rotation = Quaternion.Euler(23.38568f,180.0057f,0.0f);
						break;
					// This method does not undo the joint poses or the hidden mesh children 4 and
					// 5 before the next entry.
					case (int)AvatarType.ClosE://クロースや
						anim.enabled = false;
						//服
						jt_spine.localPosition = new Vector3(0.1294783f,0.002591964f);
						jt_spine.localRotation = Quaternion.Euler(270.0f,270.0016f,0.0f);

						jt_L_hip.localPosition = new Vector3(-0.01129323f,-0.005490202f,-0.2957921f);
						jt_R_hip.localPosition = new Vector3(0.04675639f,0.002203374f,-0.09473864f);
						jt_L_shoulder.localPosition = new Vector3(0.04583571f,-0.1300634f,-0.00307286f);
						jt_L_shoulder.localRotation = Quaternion.Euler(279.4696f,34.34108f,131.4448f);
						jt_R_shoulder.localPosition = new Vector3(0.05246598f,0.09812813f,-0.01344097f);
						jt_R_shoulder.localRotation = Quaternion.Euler(282.3768f,209.9548f,138.1412f);

						light.transform.rotation = Quaternion.Euler(31.46784f,152.5066f,8.089046f);
						mainCam.transform.position = new Vector3(0.1178688f,1.360102f,0.08643891f);
						mainCam.transform.rotation = Quaternion.Euler(76.67499f,0.0f,180.0f);

						character.transform.Find("MeshParent/Mesh").GetChild(4).gameObject.SetActive(false);
						character.transform.Find("MeshParent/Mesh").GetChild(5).gameObject.SetActive(false);
						break;
				}

				// One frame passes so the new pose is applied before rendering.
				yield return null;

				var tex = new Texture2D(width,height,TextureFormat.ARGB32,true);
				
				RenderTexture.active = rt0;
				mainCam.Render();
				// Runs the post-effect shader over the render through a temporary copy, while rt0
				// stays the active target for ReadPixels.
				var rtTmp = RenderTexture.GetTemporary(width,height,0,RenderTextureFormat.ARGB32);
				Graphics.Blit(rt0,rtTmp);
				Graphics.Blit(rtTmp,rt0,mat);
				RenderTexture.ReleaseTemporary(rtTmp);
				RenderTexture.active = rt0;
				
				// Reads a width×height rect from the active target into the texture.
				tex.ReadPixels(new Rect(0.0f,0.0f,width,height),0,0);
				tex.Apply();
				
				var bytes = tex.EncodeToPNG();
				// WriteAllBytes replaces any file at the path; the Texture2D is destroyed so one
				// is not left per entry.
				File.WriteAllBytes(path, bytes);
				UnityEngine.Object.DestroyImmediate(tex);
			}
			
			yield return null;
			Debug.Log("書き出しが終了しました");
		}
	}
}
