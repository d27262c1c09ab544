/*
 * Builds avatar looks and renders avatar images off-screen, and handles back navigation.
 * AvatarLoaderMakeStrategy drives nk_Island_AvatarMake through coroutines that apply face looks,
 * clothing parts and colors taken from the loader's LooksModel and AvatarModel. AvatarStudio and
 * PartsStudio each start at most one render job per frame. Update dequeues a RenderQueue and
 * points the camera at a new RenderTexture, and OnPostRender hands the finished texture to that
 * queue and caches it by id. AvatarCamera keeps a live character render for each instance, while
 * BackButton runs the newest pushed operation on Escape and BackStack calls Show and Hide on
 * IStackable screens as they are pushed and popped.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UniRx;
using System.Linq;
using Island.UI;

namespace Island
{
	/// <summary>
	/// Avatar strategy for the character-making model. Init must run first to set the loader, and
	/// InstantiateBaseModel must run before any Apply method because it is what sets avatarMake.
	/// </summary>
	public class AvatarLoaderMakeStrategy : IAvatarLoaderStrategy
	{
		protected AvatarLoader loader;
		protected nk_Island_AvatarMake avatarMake;

		public void Init(AvatarLoader loader)
		{
			this.loader = loader;
		}

		/// <summary>
		/// Spawns the playerMake model and keeps its nk_Island_AvatarMake component, which every
		/// Apply coroutine below calls into.
		/// </summary>
		public GameObject InstantiateBaseModel()
		{
			GameObject player = Util.Instantiate("Models/Chr/playerMake");
			avatarMake = player.GetComponent<nk_Island_AvatarMake>();

			return player;
		}

		/// <summary>
		/// キャラクター作成での着替え
		/// </summary>
		/// <returns></returns>
		public IEnumerator ApplyModel(string face, string hat, string tops, string bottoms, string shoes, string accessory)
		{	
			// 顔
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.FaceChange(
				loader.ConvertToLooksId(loader.LooksModel.eye),
				loader.LooksModel.SkinColor.color,
				loader.LooksModel.HairColor.color,
				loader.LooksModel.EyeColor.color
			));
			// Eye, eyebrow and mouth go through FaceChange one after another, each waiting for the
			// previous coroutine, all with the same skin, hair and eye colors from LooksModel.
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.FaceChange(
				loader.ConvertToLooksId(loader.LooksModel.eyebrow),
				loader.LooksModel.SkinColor.color,
				loader.LooksModel.HairColor.color,
				loader.LooksModel.EyeColor.color
			));
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.FaceChange(
				loader.ConvertToLooksId(loader.LooksModel.mouth),
				loader.LooksModel.SkinColor.color,
				loader.LooksModel.HairColor.color,
				loader.LooksModel.EyeColor.color
			));

			// 髪（なしが存在しない）
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
					loader.ConvertToAvatarId(Island.Master.Looks.Get(loader.LooksModel.hair).avatar_id),
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color
			));

			// 顔
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
					face,
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color));

			// 帽子
			if (hat != loader.ConvertToAvatarId(loader.GetNakedAvatarId(Island.Master.AvatarType.Hat)))
			{
				// The hat is skipped when it equals the naked hat id, so a bare head makes no
				// AvatarChange call; the same test guards bottoms below.
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
						hat,
						loader.LooksModel.SkinColor.color,
						loader.LooksModel.HairColor.color));
			}

			// 上着
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
					tops,
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color));

			// 下衣
			if (bottoms != loader.ConvertToAvatarId(loader.GetNakedAvatarId(Island.Master.AvatarType.Bottoms)))
			{
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
						bottoms,
						loader.LooksModel.SkinColor.color,
						loader.LooksModel.HairColor.color
				));
			}

			// 靴
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
				shoes,
				loader.LooksModel.SkinColor.color,
				loader.LooksModel.HairColor.color));

			// 装飾品
			yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
					accessory,
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color));
		}

		/// <summary>
		/// Hair is an avatar part, so its looks id is resolved through Master.Looks to an avatar_id
		/// and then recolored; any other looks type goes to FaceChange as a looks id.
		/// </summary>
		public IEnumerator ApplyLooksParts(Island.Master.LooksType type, int looks_id)
		{
			// キャラクター作成
			if (type == Master.LooksType.Hair)
			{
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.AvatarChange(
					loader.ConvertToAvatarId(Island.Master.Looks.Get(looks_id).avatar_id),
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color
				));
				avatarMake.HairColorChange(loader.LooksModel.HairColor.color);
			}
			else
			{
				yield return SingletonMonobehaviour.Instance.StartCoroutine(avatarMake.FaceChange(
					loader.ConvertToLooksId(looks_id),
					loader.LooksModel.SkinColor.color,
					loader.LooksModel.HairColor.color,
					loader.LooksModel.EyeColor.color
				));
			}
		}

		/// <summary>
		/// The color is read from LooksModel, not from color_id, so the model must already hold the
		/// new color before this runs. Types other than HairColor, EyeColor and SkinColor change
		/// nothing, and the single yield makes this a one-frame coroutine.
		/// </summary>
		public IEnumerator ApplyLooksColor(Island.Master.LooksType type, int color_id)
		{
			// キャラクター作成
			switch (type)
			{
				case Master.LooksType.HairColor:
					avatarMake.HairColorChange(loader.LooksModel.HairColor.color);
					break;
				case Master.LooksType.EyeColor:
					avatarMake.EyesColorChange(loader.LooksModel.EyeColor.color);
					break;
				case Master.LooksType.SkinColor:
					avatarMake.SkinColorChange(loader.LooksModel.SkinColor.color);
					break;
			}			
			yield return null;
		}

		/// <summary>
		/// Equips one part by item id, where 0 means taking the slot off by putting on its naked
		/// part. Example: 0 with OnePiece puts on both naked Tops and naked Bottoms, and 0 with
		/// FullFace puts on the naked Hat.
		/// </summary>
		public IEnumerator ApplyAvatarParts(Island.Master.AvatarType type, int item_id)
		{
			if (item_id != 0)
			{
				// ワンピースもしくはワンツー
				if (type == Master.AvatarType.Tops || type == Master.AvatarType.Bottoms)
				{
					// Equipping Tops while no Bottoms item is held (id 0), or the reverse, first
					// puts the naked part into the other slot, then equips the requested part.
					var anotherType = type == Master.AvatarType.Tops ? Master.AvatarType.Bottoms : Master.AvatarType.Tops;
					var anotherId = loader.AvatarModel.GetItemIdByType(anotherType);
					if (anotherId == 0)
					{
						string avatar_id = loader.ConvertToAvatarId(loader.GetNakedAvatarId(anotherType));
						yield return SingletonMonobehaviour.Instance.StartCoroutine(
							avatarMake.AvatarChange(avatar_id,
								loader.LooksModel.SkinColor.color,
								loader.LooksModel.HairColor.color
						));
					}
				}
				// キャラクター作成
				if (type == Master.AvatarType.Hat || type == Master.AvatarType.Face)
				{
					// Hat pairs with FullFace and Face pairs with Hat; when the paired slot is
					// empty, its naked part is applied first.
					var anotherType = type == Master.AvatarType.Hat ? Master.AvatarType.FullFace : Master.AvatarType.Hat;
					var anotherId = loader.AvatarModel.GetItemIdByType(anotherType);
					if (anotherId == 0)
					{
						string avatar_id = loader.ConvertToAvatarId(loader.GetNakedAvatarId(anotherType));
						yield return SingletonMonobehaviour.Instance.StartCoroutine(
							avatarMake.AvatarChange(avatar_id,
								loader.LooksModel.SkinColor.color,
								loader.LooksModel.HairColor.color
						));
					}
				}

				// The requested part always goes on last, after any naked companion part.
				yield return SingletonMonobehaviour.Instance.StartCoroutine(
					avatarMake.AvatarChange(loader.ConvertToAvatarId(item_id),
						loader.LooksModel.SkinColor.color,
						loader.LooksModel.HairColor.color
				));
			}
			else
			{
				// nothing
				item_id = loader.GetNakedAvatarId(type);
				// From here item_id holds the naked id of this type, and only the final else
				// branch uses it.
				if (type == Master.AvatarType.OnePiece)
				{
					yield return SingletonMonobehaviour.Instance.StartCoroutine(
						avatarMake.AvatarChange(loader.ConvertToAvatarId(loader.GetNakedAvatarId(Master.AvatarType.Tops)),
							loader.LooksModel.SkinColor.color,
							loader.LooksModel.HairColor.color
					));
					yield return SingletonMonobehaviour.Instance.StartCoroutine(
						avatarMake.AvatarChange(loader.ConvertToAvatarId(loader.GetNakedAvatarId(Master.AvatarType.Bottoms)),
							loader.LooksModel.SkinColor.color,
							loader.LooksModel.HairColor.color
					));
				}
				else if (type == Master.AvatarType.FullFace)
				{
					yield return SingletonMonobehaviour.Instance.StartCoroutine(
						avatarMake.AvatarChange(loader.ConvertToAvatarId(loader.GetNakedAvatarId(Master.AvatarType.Hat)),
							loader.LooksModel.SkinColor.color,
							loader.LooksModel.HairColor.color
					));
				}
				else
				{
					yield return SingletonMonobehaviour.Instance.StartCoroutine(
						avatarMake.AvatarChange(loader.ConvertToAvatarId(item_id),
							loader.LooksModel.SkinColor.color,
							loader.LooksModel.HairColor.color
					));
				}

			}
		}
	}

	/// <summary>
	/// レンダーテクスチャーを生成する。
	/// スタジオシーンのみ存在する特異点
	/// </summary>
	public class AvatarStudio : MyMonoBehaviour
	{
		/// <summary>
		/// The Instance getter only instantiates the AvatarStudio prefab and relies on that
		/// object's Awake to fill this field before the getter returns it.
		/// </summary>
		protected static AvatarStudio instance;
		public static AvatarStudio Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = Util.Instantiate("Prefabs/Common/AvatarStudio");
				}
				return instance;
			}
		}

		protected Camera cam;
		/// <summary>
		/// Finished textures keyed by cache_id; entries stay until ClearCacheAll destroys them.
		/// </summary>
		protected Dictionary<string, Texture> cache = new Dictionary<string, Texture>();
		/// <summary>
		/// Pending jobs in request order; Update takes the first one only when runningQueue is
		/// null.
		/// </summary>
		protected List<RenderQueue> queues = new List<RenderQueue>();
		protected RenderQueue runningQueue;
		/// <summary>
		/// Set only once the avatar for runningQueue has finished loading. OnPostRender captures
		/// nothing until then, so frames rendered while the avatar is loading are not delivered.
		/// </summary>
		protected RenderQueue takePictureQueue;
		protected Character character;
		protected Transform container;

		protected override void Awake()
		{
			base.Awake();
			instance = this;
			cam = GetComponent<Camera>();
			// The camera stays off until Update has a job, so it renders nothing between jobs.
			cam.enabled = false;

			container = cachedTransform.Find("AvatarContainer");

			// A single Character under AvatarContainer is reused for every job and restyled by
			// SetAvatar each time.
			GameObject chara = Util.Instantiate("Prefabs/Base/Character");
			chara.transform.parent = container;
			chara.transform.localPosition = Vector3.zero;
			chara.transform.localRotation = Quaternion.identity;
			chara.transform.localScale = Vector3.one;
			character = chara.AddComponent<Character>();
		}

		/// <summary>
		/// Returns a RenderQueue at once. A hit on a non-empty cache_id completes it immediately;
		/// otherwise it waits in queues. A null or empty cache_id is never looked up or stored,
		/// though the job is still rendered.
		/// </summary>
		public RenderQueue GetTexture(Model.EquippedLooks looks, Model.EquippedAvatar avatar, string cache_id = null, bool fullSize = false)
		{
			var queue = new RenderQueue()
			{
				fullSize = fullSize,
				avatar = avatar,
				looks = looks,
				cache_id = cache_id
			};
			if (!string.IsNullOrEmpty(cache_id) && cache.ContainsKey(cache_id))
			{
				queue.SetTexture(cache[cache_id]);
				return queue;
			}
			queues.Add(queue);
			return queue;
		}

		// 動作を平行にしちゃうと、他の別クラスと共有している場合、大変なことになる
		void Update()
		{
			// Only one job runs at a time because all jobs share the single character and camera.
			// A canceled job, or one dequeued after character is gone, is dropped, and the next
			// job waits for the following frame.
			if (runningQueue == null && 0 < queues.Count)
			{
				runningQueue = queues.First();
				queues.Remove(runningQueue);

				if (runningQueue.canceled || character == null)
				{
					runningQueue = null;
					return;
				}

				RenderTexture rt = null;
				int width = 0;
				int height = 0;
				// Full size renders a 150x260 portrait and anything else a 64x64 square; the
				// container pose and field of view below match each size.
				if (runningQueue.fullSize)
				{
					height = 260;
					width = 150;
				}
				else
				{
					height = 64;
					width = 64;
				}
				rt = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
				rt.filterMode = FilterMode.Bilinear;
				rt.useMipMap = false;

				cam.targetTexture = rt;
				cam.enabled = true;

				if (runningQueue.fullSize)
				{
					container.localRotation = Quaternion.Euler(11.58f, 180f, 0f);
					container.localPosition = new Vector3(0, -0.53f, 1.3f);
					cam.fieldOfView = 60;
				}
				else
				{
					container.localRotation = Quaternion.Euler(0f, -180f, 0f);
					container.localPosition = new Vector3(0f, -0.8556671f, 0.5308275f);
					cam.fieldOfView = 40;
				}

				// Capture is deferred: when the avatar finishes loading, the job moves to
				// takePictureQueue and the next OnPostRender delivers the texture.
				SetAvatar(runningQueue.looks, runningQueue.avatar).Subscribe(_ =>
				{
					takePictureQueue = runningQueue;
				});
			}
		}

		/// <summary>
		/// Runs after the camera renders. The RenderTexture itself is cached and handed over while
		/// the camera lets go of it, so the next job gets a new one. Clearing runningQueue lets
		/// Update start the next job.
		/// </summary>
		void OnPostRender()
		{
			if (takePictureQueue != null)
			{
				RenderTexture tex = cam.targetTexture;
				if (!string.IsNullOrEmpty(takePictureQueue.cache_id))
				{
					if (cache.ContainsKey(takePictureQueue.cache_id))
					{
						cache[takePictureQueue.cache_id] = tex;
					}
					else
					{
						cache.Add(takePictureQueue.cache_id, tex);
					}
				}

				cam.targetTexture = null;
				cam.enabled = false;
				takePictureQueue.SetTexture(tex);
				takePictureQueue.avatar = null;
				takePictureQueue.looks = null;
				takePictureQueue = null;
				runningQueue = null;
			}
		}

		IObservable<Unit> SetAvatar(Model.EquippedLooks looks, Model.EquippedAvatar avatar)
		{
			// Do runs on each emission, so every object under the character, including newly
			// loaded parts, ends up on layer 11.
			return character.SetAvatar(avatar, looks, AvatarLoader.ComponentType.CharaMake).Do(_ => {
				ChangeLayer(character.transform);
			});
		}

		/// <summary>
		/// Recursive, so all descendants of parent get the layer, not only its direct children.
		/// </summary>
		void ChangeLayer(Transform parent)
		{
			parent.gameObject.layer = 11;
			for (var i = 0; i < parent.childCount; i++)
			{
				ChangeLayer(parent.GetChild(i));
			}
		}

		/// <summary>
		/// 全キャッシュを削除
		/// </summary>
		public void ClearCacheAll()
		{
			// Destroys every cached texture, including textures already handed to callers, before
			// unloading unused assets.
			foreach (Texture tex in cache.Values)
			{
				Destroy(tex);
			}
			cache.Clear();
			Resources.UnloadUnusedAssets();
		}

		void OnDestroy()
		{
			// Destroys the texture of a job still in progress, which the cache does not hold yet.
			if (cam != null)
			{
				Destroy(cam.targetTexture);
			}
			ClearCacheAll();
			queues.Clear();
			instance = null;
		}

		/// <summary>
		/// Handle for one render job. The ReplaySubject lets subscribers that arrive after
		/// SetTexture still receive the texture and the completion.
		/// </summary>
		public class RenderQueue : IObservable<Texture>
		{
			public bool fullSize;
			public Model.EquippedAvatar avatar;
			public Model.EquippedLooks looks;
			public string cache_id;
			public bool canceled;
		
			ReplaySubject<Texture> subject = new ReplaySubject<Texture>();
			
			public void SetTexture(Texture t)
			{
				subject.OnNext(t);
				subject.OnCompleted();
			}

			/// <summary>
			/// Disposing a subscription marks the job canceled and drops its avatar and looks, so
			/// Update skips the job if it is still queued; canceled is checked only when the job is
			/// dequeued.
			/// </summary>
			public IDisposable Subscribe(IObserver<Texture> observer)
			{
				var disposable = subject.Subscribe(observer);
				return Disposable.Create(() => {
					canceled = true;
					avatar = null;
					looks = null;
					disposable.Dispose();
				});
			}
		}
	}

	/// <summary>
	/// Renders single avatar parts without a body into 512x512 images keyed by avatar id, one job
	/// at a time like AvatarStudio, then runs each image through a post effect material.
	/// </summary>
	public class PartsStudio : MyMonoBehaviour
	{
		private static PartsStudio instance;
		public static PartsStudio Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = Util.Instantiate("Prefabs/Common/PartsStudio");
				}
				return instance;
			}
		}

		protected Camera cam;
		protected Dictionary<int, Texture> cache = new Dictionary<int, Texture>();
		protected List<RenderQueue> queues = new List<RenderQueue>();
		protected RenderQueue runningQueue;
		protected Transform characterContainer;
		protected Material mat;

		protected override void Awake()
		{
			base.Awake();
			instance = this;

			// Survives scene loads, so its cache and pending queue carry across scenes.
			DontDestroyOnLoad(myGameObject);
			var shader = Shader.Find("Hidden/nk_PostFx_Island_AvatrtStudio");
			mat = new Material(shader);
			cam = GetComponent<Camera>();
			cam.aspect = 1f;

			characterContainer = cachedTransform.Find("AvatarContainer");
		}

		/// <summary>
		/// A cache hit completes the returned queue at once and invokes callback immediately; a
		/// miss is rendered later, in request order.
		/// </summary>
		public RenderQueue GetTexture(int avatar_id, Action<Texture> callback)
		{
			Debug.Log(avatar_id);
			var queue = new RenderQueue()
			{
				callback = callback,
				avatar_id = avatar_id
			};
			if (cache.ContainsKey(avatar_id))
			{
				queue.SetTexture(cache[avatar_id]);
				return queue;
			}
			queues.Add(queue);
			return queue;
		}

		// 動作を平行にしちゃうと、他の別クラスと共有している場合、大変なことになる
		void Update()
		{
			if (runningQueue == null && 0 < queues.Count)
			{
				runningQueue = queues.First();
				queues.Remove(runningQueue);

				RenderTexture rt = new RenderTexture(512, 512, 16);
				rt.filterMode = FilterMode.Point;

				cam.targetTexture = rt;
				cam.enabled = true;
				// If loading the part throws, the job completes with a null texture and
				// runningQueue is cleared so the next job can start.
				try
				{
					LoadAvatar(runningQueue.avatar_id);
				}
				catch
				{
					runningQueue.SetTexture(null);
					runningQueue = null;
				}
			}
		}

		/// <summary>
		/// Runs after the camera has rendered the loaded part. The image is captured and
		/// post-processed, the part is destroyed, and the job is completed, in that order.
		/// </summary>
		void OnPostRender()
		{
			if (runningQueue != null)
			{
				Texture tex = TakePicture();
				UnloadAvatar();
				runningQueue.SetTexture(tex);
                runningQueue.callback = null;
				runningQueue = null;
			}
		}

		void LoadAvatar(int avatar_id)
		{
			// The part prefab comes from the bundle path Avatars/Avatar/<avatar_id>, and its
			// avatar type from Master.Avatar then sets where it sits in front of the camera.
			var prefab = Pool.LoadFromBundle<GameObject>("Avatars/Avatar/" + avatar_id);
			var go = Instantiate(prefab) as GameObject;
			prefab = null;

			go.transform.parent = characterContainer;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localPosition = Vector3.forward * 0.15f;

			// Each type gets its own offset, and some get a rotation. For example, Shoes sit 0.88
			// up and 0.15 forward, tilted 30 degrees on x, while unlisted types keep 0.15 forward.
			switch (Master.Avatar.Get(avatar_id).avatar_type)
			{
				case Master.AvatarType.Hat:
				case Master.AvatarType.Face:
				case Master.AvatarType.FullFace:
					go.transform.localPosition = Vector3.zero;
					break;
				case Master.AvatarType.Tops:
					go.transform.localPosition = Vector3.up * 0.24f + Vector3.forward * 0.06f;
					break;
				case Master.AvatarType.OnePiece:
					go.transform.localPosition = Vector3.up * 0.3f + Vector3.forward * 0.06f;
					break;
				case Master.AvatarType.Bottoms:
					go.transform.localPosition = Vector3.up * 0.55f + Vector3.forward * 0.05f;
					break;
				case Master.AvatarType.Shoes:
					go.transform.localPosition = Vector3.up * 0.88f + Vector3.forward * 0.15f;
					go.transform.localRotation = Quaternion.Euler(30, 0, 0);
					break;
				case Master.AvatarType.Accessory:
					go.transform.localPosition = new Vector3(0.0f, 1.30f, -0.64f);
					go.transform.localRotation = Quaternion.Euler(0, 270, 270);
					break;
				default:
					go.transform.localPosition = Vector3.forward * 0.15f;
					break;
			}

			ChangeLayer(go.transform);

		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so childCount does not shrink inside this
		/// loop and every child gets removed.
		/// </summary>
		void UnloadAvatar()
		{
			for (int i = 0; i < characterContainer.childCount; i++)
			{
				Destroy(characterContainer.GetChild(i).gameObject);
			}
		}

		void ChangeLayer(Transform parent)
		{
			parent.gameObject.layer = 16;
			for (var i = 0; i < parent.childCount; i++)
			{
				ChangeLayer(parent.GetChild(i));
			}
		}

		/// <summary>
		/// Caches the camera's own RenderTexture under avatar_id, replacing any older entry for
		/// that id, and afterwards detaches and disables the camera so nothing renders into it
		/// again.
		/// </summary>
		Texture TakePicture()
		{
			RenderTexture tex = cam.targetTexture;
			if (cache.ContainsKey(runningQueue.avatar_id))
			{
				cache[runningQueue.avatar_id] = tex;
			}
			else
			{
				cache.Add(runningQueue.avatar_id, tex);
			}
			// The post effect material is blitted through a temporary copy back into the texture,
			// so the cached texture holds the processed image.
			var tmp = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
			Graphics.Blit(tex, tmp);
			Graphics.Blit(tmp, tex, mat);
			RenderTexture.ReleaseTemporary(tmp);

			cam.targetTexture = null;
			cam.enabled = false;

			return tex;
		}

		/// <summary>
		/// Only jobs still waiting in queues are removed and silenced; a running job is unaffected
		/// and still delivers its texture.
		/// </summary>
		public void CancelGetTexture(RenderQueue queue)
		{
			if (queues.Contains(queue))
			{
				queues.Remove(queue);
				queue.callback = null;
			}
		}

		void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Unlike the AvatarStudio handle, disposing a subscription here does not cancel the job.
		/// </summary>
		public class RenderQueue : IObservable<Texture>
		{
			public Action<Texture> callback;
			public int avatar_id;
			public Texture texture;

			private ReplaySubject<Texture> subject = new ReplaySubject<Texture>();

			/// <summary>
			/// callback fires at most once and is then cleared. Observers get the same texture
			/// through the replaying subject, even when they subscribe later.
			/// </summary>
			public void SetTexture(Texture t)
			{
				texture = t;
				if (callback != null)
				{
					callback(texture);
					callback = null;
				}
				subject.OnNext(texture);
				subject.OnCompleted();
			}

			public IDisposable Subscribe(IObserver<Texture> observer)
			{
				return subject.Subscribe(observer);
			}
		}
	}

	/// <summary>
	/// アバターを表示するカメラ
	/// </summary>
	public class AvatarCamera : MyMonoBehaviour
	{
		/// <summary>
		/// A directional light shared by all AvatarCamera instances. The first Awake creates it and
		/// keeps it across scenes, and it lights only layer 17, the layer SetModel puts the
		/// character on.
		/// </summary>
		protected static Light MainLight;
		protected Character player;
		protected RenderTexture rt;
		protected Camera cam;
		protected int size = 500; // RenderTextureのサイズ 生成後はSetSizeしても変わらない
		
		protected static List<AvatarCamera> Instances = new List<AvatarCamera>();
		/// <summary>
		/// Counts calls to Create and never decreases, so each camera that Create spawns gets its
		/// own x position.
		/// </summary>
		protected static int index = 0;

		/// <summary>
		/// Calling SetSize here, before Start runs, makes the texture come out at the requested
		/// size. Example: the third call places the camera at x = 15.
		/// </summary>
		public static AvatarCamera Create(Model.EquippedLooks looks, Model.EquippedAvatar avatar, int size)
		{
			index++;
			GameObject go = Util.Instantiate("Prefabs/Common/AvatarCamera");
			go.transform.position = new Vector3(5 * index, go.transform.position.y, 0.0f);
			AvatarCamera cam = go.GetComponent<AvatarCamera>();
			cam.SetModel(looks, avatar);
			cam.SetSize(size);
			return cam;
		}
		
		public IObservable<RenderTexture> Texture
		{
			get
			{
				// Emits the render texture each time an avatar set through SetModel finishes
				// loading.
				return subject.AsObservable();
			}
		}

		public Character Character
		{
			get
			{
				return player;
			}
		}

		protected Subject<RenderTexture> subject = new Subject<RenderTexture>();
		protected CompositeDisposable disposables = new CompositeDisposable();
		
		protected override void Awake()
		{
			base.Awake();

			if (MainLight == null)
			{
				GameObject lightGo = new GameObject();
				lightGo.name = "AvatarCameraLight";
				lightGo.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
				GameObject.DontDestroyOnLoad(lightGo);
				MainLight = lightGo.AddComponent<Light>();
				MainLight.cullingMask = 1 << 17;
				MainLight.intensity = 0.5f;
				MainLight.type = LightType.Directional;
			}

			Instances.Add(this);
			cam = GetComponent<Camera>();
			cam.enabled = false;

			// The character is a child of the camera at a fixed pose, the same pose AvatarStudio
			// uses for full-size shots.
			GameObject chara = Util.Instantiate("Prefabs/Base/Character");
			chara.transform.parent = cachedTransform;
			chara.transform.localRotation = Quaternion.Euler(11.58f, 180f, 0f);
			chara.transform.localPosition = new Vector3(0, -0.53f, 1.3f);
			player = chara.AddComponent<Character>();
			disposables.Add(subject);
		}

		protected void Start()
		{
			CreateNewTexture();
		}

		/// <summary>
		/// 作り直しはあまり推奨しない
		/// </summary>
		protected void CreateNewTexture()
		{
			if (rt != null)
			{
				rt.Release();
				rt.DiscardContents();
				Destroy(rt);
			}
			// The width is size times 0.5769231, which equals 150/260, the full-size AvatarStudio
			// ratio; a size of 500 gives 288x500.
			rt = new RenderTexture(Mathf.RoundToInt(size * 0.5769231f), size, 16, RenderTextureFormat.ARGB32);
			rt.filterMode = FilterMode.Bilinear;
			rt.useMipMap = false;
			cam.targetTexture = rt;
		}

		public void SetSize(int size)
		{
			this.size = size;
		}

		/// <summary>
		/// The camera stays off while the avatar loads and turns on, emitting rt, once SetAvatar
		/// reports completion.
		/// </summary>
		public void SetModel(Model.EquippedLooks looks, Model.EquippedAvatar avatar)
		{
			cam.enabled = false;
			player.SetAvatar(avatar, looks, AvatarLoader.ComponentType.CharaMake)
				.Subscribe(_ =>
				{
					cam.enabled = true;
					subject.OnNext(rt);
				})
				.AddTo(disposables);

			// Every loader change moves the whole character onto layer 17 so that the shared light
			// reaches it.
			player.Loader.Changed.Subscribe(_ =>
			{
	                    Util.ChangeLayer(player.transform, 17);
			}).AddTo(disposables);
		}
		
		/// <summary>
		/// Releases the texture and every subscription, which also disposes subject because Awake
		/// added it to disposables.
		/// </summary>
		protected void OnDestroy()
		{
			rt.Release();
			rt.DiscardContents();
			Destroy(rt);
			Instances.Remove(this);
			disposables.Dispose();
		}
	}

	/// <summary>
	/// 他と併用して使えない
	/// </summary>
	public class BackButton : MyMonoBehaviour
	{
		/// <summary>
		/// An operation returns an observable; a true value means the back action is done and the
		/// operation is removed.
		/// </summary>
		public delegate IObservable<bool> Operation();
		
		protected static BackButton instance;
		protected bool running = false;
		protected IDisposable disposable;
		protected List<Operation> operations = new List<Operation>();
		protected bool isEnabled = true;
		
		/// <summary>
		/// Unlike the studios, this getter creates a bare GameObject and assigns instance itself.
		/// </summary>
		public static BackButton Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject();
					instance = go.AddComponent<BackButton>();
				}
				return instance;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();

			// 知らんうちにdestroyされても困る
			DontDestroyOnLoad(myGameObject);
		}

		protected void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnBackButton();
			}
		}
		
		/// <summary>
		/// Runs only the newest operation, and not while an earlier one is still running. Finally
		/// resets running when the observable completes or fails, and a false result keeps the
		/// operation for the next press.
		/// </summary>
		protected void OnBackButton()
		{
			if (!isEnabled)
			{
				return;
			}
			if (!running)
			{
				var op = operations.LastOrDefault();
				if (op != null)
				{
					running = true;
					disposable = op()
						.Finally(() => {
							running = false;
						})
						.Subscribe(ret => {
						    if (ret) {
							operations.Remove(op);
						    }
						});
				}
			}
		}
		
		/// <summary>
		/// Disabling also drops every operation and disposes the one that is running.
		/// </summary>
		public void SetEnabled(bool isEnabled)
		{
			this.isEnabled = isEnabled;
			if (!isEnabled)
			{
				ClearOperations();
			}
		}
		
		/// <summary>
		/// A delegate already in the list is not added again and gets Disposable.Empty, so
		/// disposing that handle leaves the earlier registration in place.
		/// </summary>
		public IDisposable PushOperation(Operation operation)
		{
			if (!operations.Contains(operation))
			{
				operations.Add(operation);
				return Disposable.Create(() => { RemoveOperation(operation); });
			}
			return Disposable.Empty;
		}
		
		public void RemoveOperation(Operation operation)
		{
			operations.Remove(operation);
		}
		
		public void ClearOperations()
		{
			if (disposable != null)
			{
				disposable.Dispose();
				disposable = null;
			}
			operations.Clear();
		}
		
		protected void OnDestroy()
		{
			ClearOperations();
			instance = null;
		}
	}

	/// <summary>
	/// Static stack of IStackable screens; Show and Hide receive the screen being covered or
	/// uncovered.
	/// </summary>
	public class BackStack
	{
		private static List<IStackable> stack = new List<IStackable>();

		public static IStackable Current
		{
			get
			{
				return stack.LastOrDefault();
			}
		}

		/// <summary>
		/// Show receives the previous top before the new item is added. A duplicate returns false
		/// without calling Show.
		/// </summary>
		public static bool Push(IStackable stackable)
		{
			if (stack.Contains(stackable))
			{
				return false;
			}

			stackable.Show(stack.LastOrDefault(), delegate {});

			stack.Add(stackable);
			return true;
		}

		/// <summary>
		/// Pops count items from the top, and only the last one hidden receives the new top, while
		/// the others get null. Example: with A, B, C and count 2, C.Hide(null) runs, then
		/// B.Hide(A). A count below 1 or above the stack size returns false and changes nothing.
		/// </summary>
		public static bool Pop(int count = 1)
		{
			if (count < 1)
			{
				return false;
			}

			if (count <= stack.Count)
			{
				for (int i = 0; i < count; i++)
				{
					var stackable = stack.Last();
					stack.Remove(stackable);

					if (i == count - 1)
					{
						stackable.Hide(stack.LastOrDefault(), delegate {});
					}
					else
					{
						stackable.Hide(null, delegate {});
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The target itself is popped too. For A, B, C with target B, index 1 gives Pop(2), which
		/// leaves A.
		/// </summary>
		public static bool PopTo(IStackable target)
		{
			var stackIndex = stack.LastIndexOf(target);
			if (stackIndex != -1)
			{
				return Pop(stack.Count - stackIndex);
			}
			return false;
		}

		/// <summary>
		/// On an empty stack this is Pop(0), which returns false.
		/// </summary>
		public static bool PopAll()
		{
			return Pop(stack.Count);
		}

		/// <summary>
		/// Removes all items without calling Hide on any of them.
		/// </summary>
		public static void Clear()
		{
			stack.Clear();
		}
	}
}
