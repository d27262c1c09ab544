/*
 * Drives one cow in a fence. Init places it at a random spot and loads its prefab from the
 * PrefabsBase bundle. Once the three state meshes and the Animation component are ready,
 * meshLoaded fires. Hungry, Moving and Completion each wait on that signal, switch currentState,
 * cancel the previous state's per-frame work through Reset, show the matching mesh and play a
 * clip. Moving runs a per-frame loop that walks the cow between random points and sometimes stops
 * it to eat. Init must run before any state call because it creates meshLoaded, and Dispose ends
 * the loading and any running loop.
 */
using System;
using System.Linq;
using Island.Model;
using UniRx;

namespace Island.Base
{
	public class DomesticAnimalCow : IDisposable, DomesticAnimal.IAnimalAnimation
	{
		/// <summary>
		/// Hungry, Moving and Completion (0 to 2) also serve as indexes into meshes in ShowMesh,
		/// and None is only the starting value.
		/// </summary>
		public enum State
		{
			None = -1,
			Hungry = 0,
			Moving,
			Completion
		}
		
		// ロード完了
		protected IObservable<bool> meshLoaded;

		/// <summary>
		/// Lets each state method return early on a repeat call for the active state, so a running
		/// walk loop is not restarted.
		/// </summary>
		protected State currentState = State.None;

		// 編集可能状態.
		protected GridContentFence fence;

		// 動物.
		protected DomesticAnimal animal;

		// Transform.
		protected UnityEngine.Transform myTransform;

		// コンテナー.
		protected UnityEngine.Transform container;
		private UnityEngine.Transform eatTransform;

		// メッシュ.
		protected UnityEngine.GameObject[] meshes;
		
		// アニメーション.
		protected UnityEngine.Animation animation;

		// モード
		private bool isEatMode = false;
		
		/// <summary>
		/// Holds subscriptions that belong to the current state only, such as the walk loop, and
		/// Reset disposes and replaces it on each state change.
		/// </summary>
		protected CompositeDisposable onResetDisposables = new CompositeDisposable();

		// 置く.
		protected CompositeDisposable disposables = new CompositeDisposable();
		
		public DomesticAnimalCow()
		{
			// Chaining the per-state composite into disposables means Dispose also stops whatever
			// the current state is running.
			onResetDisposables.AddTo(disposables);
		}
		
		// 初期化.
		public void Init(GridContentFence fence, DomesticAnimal animal)
		{
			this.animal = animal;
			this.fence = fence;
			this.myTransform = animal.transform;
			this.container = animal.transform.Find("Container");
		
			// 位置.
			myTransform.localPosition = GetRandomLocalPosition();
			
			// 回転.
			myTransform.localRotation = UnityEngine.Quaternion.Euler(0, 360 * UnityEngine.Random.value, 0);
			
			// A ReactiveProperty hands its current value to each new subscriber, so state calls
			// made after loading run at once while earlier ones wait until Value becomes true; the
			// Where filter drops the initial false.
			ReactiveProperty<bool> loaded = new ReactiveProperty<bool>(false);
			this.meshLoaded = loaded.Where(a => a);
			
			// 最初に実体化.
			string name_path = string.Format("Prefabs/Base/Animals/ani_{0}_mod", fence.Model.obj_id);
			
			// Single throws unless exactly one loaded bundle is named PrefabsBase, and because
			// disposables owns this subscription, disposing before the load completes means the
			// callback never runs and meshLoaded never fires.
			Pool.CreateTempCacheFromBundle(Pool.AssetBundles.Single(m => m.name == "PrefabsBase"), name_path).Subscribe(_ =>
			{
				// バンドルから実体化.
				UnityEngine.GameObject prefab = Pool.LoadFromBundle<UnityEngine.GameObject>(name_path);
				
				UnityEngine.GameObject go = UnityEngine.GameObject.Instantiate(prefab) as UnityEngine.GameObject;
				go.transform.parent = container;
				go.transform.localPosition = UnityEngine.Vector3.zero;
				go.transform.localScale = UnityEngine.Vector3.one;
				go.transform.localRotation = UnityEngine.Quaternion.identity;
				// Children ani_02011 to ani_02013 under mesh are hidden and stored in State order,
				// so index 0 is the hungry mesh and index 2 the completion mesh.
				meshes = Enumerable.Range(1, 3).Select(i => go.transform.Find("mesh").Find("ani_0201" + i).gameObject)
					.Select(mesh => { mesh.SetActive(false); return mesh; })
					.ToArray();
				
				this.animation = go.GetComponent<UnityEngine.Animation>();

				// Set last, after meshes and animation are assigned, because subscribers use both
				// as soon as it fires.
				loaded.Value = true;
			}).AddTo(disposables);
		}
		
		// ランダムでローカル座標を返す.
		protected UnityEngine.Vector3 GetRandomLocalPosition(float space = 3.6f)
		{
			// Picks x and z uniformly within half the fence size minus the margin on each side of
			// the fence's center; for example, SizeX 12 with the default 3.6 gives w = 2.4, so x
			// falls in [-2.4, 2.4].
			float w = ((fence.SizeX / 2) - space);
			float h = ((fence.SizeZ / 2) - space);
			return new UnityEngine.Vector3(
				UnityEngine.Mathf.Lerp(-w, w, UnityEngine.Random.value),
				0,
				UnityEngine.Mathf.Lerp(-h, h, UnityEngine.Random.value)
			);
		}
		
		/// <summary>
		/// Hides every mesh, then shows only the one at the state's index, so only Hungry, Moving
		/// or Completion may be passed.
		/// </summary>
		protected void ShowMesh(State state)
		{
			// 表示.
			this.meshLoaded.Subscribe(_ => 
			{
				foreach(UnityEngine.GameObject mesh in meshes)
				{
					mesh.SetActive(false);
				}
				meshes[(int)state].SetActive(true);
			});
		}

		// 空腹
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
				this.animation.Play("0211_cowSlumped");
			});
		}
		
		// 移動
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
				this.animation.Play("0221_cowWalk");
		
				// Both start at the current position so the first frame picks a real target.
				UnityEngine.Vector3 start, end = start = myTransform.localPosition;
				float duration = 0;
				float elapsed = 0;
				
				// フレーム更新.
				Observable.EveryUpdate().Subscribe(__ =>
				{
					// Each frame while not eating, the cow either advances along the current leg
					// or, once it has arrived, plans the next one; Unity's Vector3 inequality is
					// approximate, so a position within a tiny distance of end counts as arrival.
					if(!isEatMode)
					{
						if(end != myTransform.localPosition)
						{
							elapsed += UnityEngine.Time.deltaTime;
							// Vector3.Slerp clamps the fraction at 1, so the last frame lands on
							// end, and it interpolates direction and length from the fence-local
							// origin, so legs arc around the center.
							UnityEngine.Vector3 next = UnityEngine.Vector3.Slerp(start, end, elapsed / duration);
							// LookRotation needs a nonzero direction, so turning is skipped on
							// frames without movement, and each frame closes 7% of the gap to the
							// heading.
							if(next - myTransform.localPosition != UnityEngine.Vector3.zero)
							{
								myTransform.localRotation = UnityEngine.Quaternion.Slerp(myTransform.localRotation, UnityEngine.Quaternion.LookRotation(next - myTransform.localPosition), 0.07f);
							}
							myTransform.localPosition = next;
						}
						else
						{
							start = myTransform.localPosition;
							end = GetRandomLocalPosition();
							float dist = UnityEngine.Vector3.Distance(start, end);
							// Range with integer bounds excludes the upper one, giving 1, 2 or 3,
							// so the cow stops to eat before about one leg in three.
							int rand = UnityEngine.Random.Range(1, 4);
							if(rand == 1)
							{
								isEatMode = true;
								this.animation.Play("0222_cowEat");
							}
							// Speed is 0.4 units per second, so a 2-unit leg takes 5 seconds, and
							// an eating pause reuses this duration.
							duration = (end - start).magnitude / 0.4f;
							elapsed = 0;
						}
					} else if(isEatMode)
					{
						// While eating the cow stays still, and once the pause reaches duration,
						// walking resumes with elapsed reset, so the leg planned before the pause
						// is then walked in full.
						elapsed += UnityEngine.Time.deltaTime;
						// だめすぎだけどごめん。。。
						if(elapsed >= duration) {
							isEatMode = false;
							this.animation.Play("0221_cowWalk");
							elapsed = 0;
						}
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
				this.animation.Play("0231_cowRelax");
			});
		}
		
		// リセット.
		protected void Reset()
		{
			// 破棄.
			onResetDisposables.Dispose();
			// The new composite is chained into disposables again so Dispose still reaches the
			// next state's work.
			onResetDisposables = new CompositeDisposable();
			onResetDisposables.AddTo(disposables);
		}
		
		// 破棄.
		public void Dispose()
		{
			// Disposes the load subscription and the current per-state composite, which ends any
			// running walk loop.
			disposables.Dispose();
		}
	}
}
