/*
 * Drives one sheep in a fence. Init places it at a random point and loads its prefab, collecting
 * three state meshes and the Animation component before meshLoaded fires. Hungry, Moving and
 * Completion wait for that signal, skip a repeat of the current state, stop the previous state's
 * frame loop through Reset, show the mesh for the new state and play a clip. The resting states
 * lift the container slightly, while Moving lowers it again and starts a per-frame loop that walks
 * the sheep between random points. Init must run first, and Dispose ends loading and any loop.
 */
using Debug = UnityEngine.Debug;
using System;
using System.Linq;
using Island.Model;
using UniRx;

namespace Island.Base
{
	public class DomesticAnimalSheep : IDisposable, DomesticAnimal.IAnimalAnimation
	{
		// 状態種類。
		public enum State
		{
			/// <summary>
			/// Hungry, Moving and Completion (0 to 2) also index meshes in ShowMesh, and None is
			/// only the starting value.
			/// </summary>
			None = -1,
			Hungry = 0,
			Moving,
			Completion
		}
		
		// ロード完了
		protected IObservable<bool> meshLoaded;

		/// <summary>
		/// Lets a repeat call for the active state return early so the walk loop is not restarted.
		/// </summary>
		protected State currentState = State.None;
		
		// 編集可能状態。
		protected GridContentFence fence;

		// 動物。
		protected DomesticAnimal animal;

		// Transform。
		protected UnityEngine.Transform myTransform;

		// コンテナー。
		protected UnityEngine.Transform container;

		// メッシュ。
		protected UnityEngine.GameObject[] meshes;
		
		// アニメーション。
		protected UnityEngine.Animation animation;

		/// <summary>
		/// Holds per-state subscriptions; Reset replaces it, and it is chained into disposables so
		/// Dispose stops the current walk loop.
		/// </summary>
		protected CompositeDisposable onResetDisposables = new CompositeDisposable();

		// 置く。
		protected CompositeDisposable disposables = new CompositeDisposable();
		
		public DomesticAnimalSheep()
		{
			onResetDisposables.AddTo(disposables);
		}
		
		// 初期化。
		public void Init(GridContentFence fence, DomesticAnimal animal)
		{
			this.animal = animal;
			this.fence = fence;
			this.myTransform = animal.transform;
			this.container = animal.transform.Find("Container");
		
			// 位置。
			myTransform.localPosition = GetRandomLocalPosition();
			
			// 回転。
			myTransform.localRotation = UnityEngine.Quaternion.Euler(0, 360 * UnityEngine.Random.value, 0);
			
			// New subscribers get the current value, so calls after loading run immediately and
			// earlier ones wait for true; Where drops the initial false.
			ReactiveProperty<bool> loaded = new ReactiveProperty<bool>(false);
			this.meshLoaded = loaded.Where(a => a);
			
			// 最初に実体化。
			string name_path = string.Format("Prefabs/Base/Animals/ani_{0}_mod", fence.Model.obj_id);
			
			// Single throws unless exactly one loaded bundle is named PrefabsBase.
			Pool.CreateTempCacheFromBundle(Pool.AssetBundles.Single(m => m.name == "PrefabsBase"), name_path).Subscribe(_ =>
			{
				Debug.Log("Init: " + myTransform.GetInstanceID());

				// バンドルから実体化。
				UnityEngine.GameObject prefab = Pool.LoadFromBundle<UnityEngine.GameObject>(name_path);
				
				UnityEngine.GameObject go = UnityEngine.GameObject.Instantiate(prefab) as UnityEngine.GameObject;
				go.transform.parent = container;
				go.transform.localPosition = UnityEngine.Vector3.zero;
				go.transform.localScale = UnityEngine.Vector3.one;
				go.transform.localRotation = UnityEngine.Quaternion.identity;
				
				// Children ani_01011 to ani_01013 are hidden and stored in State order, so index 0
				// is the hungry mesh and index 2 the completion mesh.
				meshes = Enumerable.Range(1, 3).Select(i => go.transform.Find("mesh").Find("ani_0101" + i).gameObject)
					.Select(mesh => { mesh.SetActive(false); return mesh; })
					.ToArray();
				
				this.animation = go.GetComponent<UnityEngine.Animation>();
				
				// Raised last because subscribers use meshes and animation at once.
				loaded.Value = true;
			}).AddTo(disposables);
		}
		
		// ランダムでローカル座標を返す。
		protected UnityEngine.Vector3 GetRandomLocalPosition(float space = 2.8f)
		{
			// Returns a random point within half the fence size less the margin around the center;
			// for example, SizeX 14 with 2.8 gives w = 4.2, so x falls in [-4.2, 4.2].
			float w = ((fence.SizeX / 2) - space);
			float h = ((fence.SizeZ / 2) - space);
			return new UnityEngine.Vector3(
				UnityEngine.Mathf.Lerp(-w, w, UnityEngine.Random.value),
				0,
				UnityEngine.Mathf.Lerp(-h, h, UnityEngine.Random.value)
				);
		}
		
		/// <summary>
		/// Hides all meshes, then shows the one at the state's index, so only Hungry, Moving or
		/// Completion may be passed.
		/// </summary>
		protected void ShowMesh(State state)
		{
			// 表示。
			this.meshLoaded.Subscribe(_ => 
			{
				Debug.Log("ShowMesh: " + myTransform.GetInstanceID());
				foreach(UnityEngine.GameObject mesh in meshes)
				{
					mesh.SetActive(false);
				}
				meshes[(int)state].SetActive(true);
			});
		}

		// 空腹。
		public void Hungry()
		{
			this.meshLoaded.Subscribe(_ => 
			{
				if(currentState == State.Hungry)
				{
					return;
				}
				currentState = State.Hungry;
				Reset();
				ShowMesh(State.Hungry);
				// The resting poses sit 0.13 units higher, and Moving sets this offset back to
				// zero.
				container.localPosition = UnityEngine.Vector3.up * 0.13f;
				this.animation.Play("0111_sheepSlumped");
			});
		}
		
		// 移動。
		public void Moving()
		{
			this.meshLoaded.Subscribe(_ => 
			{
				if(currentState == State.Moving)
				{
					return;
				}
				currentState = State.Moving;
				Reset();
				ShowMesh(State.Moving);
				this.container.localPosition = UnityEngine.Vector3.zero;
				this.animation.Play("0121_sheepWalk");
		
				// Both start at the current position so the first frame picks a real target.
				UnityEngine.Vector3 start, end = start = myTransform.localPosition;
				float duration = 0;
				float elapsed = 0;
				
				// フレーム更新。
				Observable.EveryUpdate().Subscribe(__ =>
				{
					// Unity's approximate Vector3 inequality means a position within a tiny
					// distance of end counts as arrival.
					if(end != myTransform.localPosition)
					{
						elapsed += UnityEngine.Time.deltaTime;
						// Slerp clamps the fraction at 1 and arcs around the fence-local origin;
						// rotation eases 7% of the way to the heading each frame and is skipped
						// without movement, since LookRotation needs a direction.
						UnityEngine.Vector3 next = UnityEngine.Vector3.Slerp(start, end, elapsed / duration);
						UnityEngine.Vector3 target = next - myTransform.localPosition;
						if(target != UnityEngine.Vector3.zero)
						{
							myTransform.localRotation = UnityEngine.Quaternion.Slerp(myTransform.localRotation, UnityEngine.Quaternion.LookRotation(next - myTransform.localPosition), 0.07f);
						}
						myTransform.localPosition = next;
					}
					else
					{
						start = myTransform.localPosition;
						end = GetRandomLocalPosition(2.8f);
						// Speed is 0.3 units per second, so a 3-unit leg takes 10 seconds.
						duration = (end - start).magnitude / 0.3f;
						elapsed = 0;
					}
				}).AddTo(onResetDisposables);
			});
		}
		
		// 満ち足り状態
		public void Completion()
		{
			this.meshLoaded.Subscribe(_ => 
			{
				if(currentState == State.Completion)
				{
					return;
				}
				currentState = State.Completion;
				Reset();
				ShowMesh(State.Completion);
				container.localPosition = UnityEngine.Vector3.up * 0.13f;
				this.animation.Play("0131_sheepRelax");
			});
		}
		
		// リセット。
		protected void Reset()
		{
			// 破棄。
			onResetDisposables.Dispose();
			// Chained into disposables so Dispose still reaches the next state's work.
			onResetDisposables = new CompositeDisposable();
			onResetDisposables.AddTo(disposables);
		}
		
		// 破棄。
		public void Dispose()
		{
			disposables.Dispose();
		}
	}
}
