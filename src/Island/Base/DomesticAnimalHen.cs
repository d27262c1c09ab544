/*
 * Drives one hen in a fence using a single model whose clips change with state. Init places it at
 * a random point, loads the prefab and fires meshLoaded once its Animation component is found.
 * Hungry, Moving and Completion wait for that signal, skip a repeat of the current state, call
 * Reset to stop the previous state's frame loop and play a clip. Moving starts a per-frame loop
 * that alternates walking legs with occasional flights between random points. Init must run first,
 * and Dispose ends the load and any loop.
 */
using System;
using System.Linq;
using Island.Model;
using UniRx;

namespace Island.Base
{
	public class DomesticAnimalHen : IDisposable, DomesticAnimal.IAnimalAnimation
	{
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
		/// Lets a repeat call for the active state return early, so the movement loop is not
		/// restarted.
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
		private UnityEngine.Transform flyTransform;

		// アニメーション.
		protected UnityEngine.Animation animation;

		// モード
		private bool isflyMode = false;

		private float distance = 10f;
		
		/// <summary>
		/// Holds per-state subscriptions such as the movement loop; Reset replaces it on every
		/// state change, and it is chained into disposables so Dispose reaches it.
		/// </summary>
		protected CompositeDisposable onResetDisposables = new CompositeDisposable();

		// 置く.
		protected CompositeDisposable disposables = new CompositeDisposable();
		
		public DomesticAnimalHen()
		{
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
			myTransform.localPosition = GetRandomLocalPosition(2.1f);
			
			// 回転.
			myTransform.localRotation = UnityEngine.Quaternion.Euler(0, 360 * UnityEngine.Random.value, 0);
			
			// New subscribers get the property's current value, so state calls after loading run
			// at once and earlier ones wait for true; Where drops the initial false.
			ReactiveProperty<bool> loaded = new ReactiveProperty<bool>(false);
			this.meshLoaded = loaded.Where(a => a);
			
			// 最初に実体化.
			string name_path = string.Format("Prefabs/Base/Animals/ani_{0}_mod", fence.Model.obj_id);
			
			// Single throws unless exactly one loaded bundle is named PrefabsBase.
			Pool.CreateTempCacheFromBundle(Pool.AssetBundles.Single(m => m.name == "PrefabsBase"), name_path).Subscribe(_ =>
			{
				// バンドルから実体化.
				UnityEngine.GameObject prefab = Pool.LoadFromBundle<UnityEngine.GameObject>(name_path);
				
				UnityEngine.GameObject go = UnityEngine.GameObject.Instantiate(prefab) as UnityEngine.GameObject;
				go.transform.parent = container;
				go.transform.localPosition = UnityEngine.Vector3.zero;
				go.transform.localScale = UnityEngine.Vector3.one;
				go.transform.localRotation = UnityEngine.Quaternion.identity;
				
				this.animation = go.GetComponent<UnityEngine.Animation>();
				
				// Set after animation is assigned, since the state methods play clips as soon as
				// this fires.
				loaded.Value = true;
			}).AddTo(disposables);
		}
		
		// ランダムでローカル座標を返す.
		protected UnityEngine.Vector3 GetRandomLocalPosition(float space = 2.1f)
		{
			// Returns a random point within half the fence size less the margin around the center;
			// for example, SizeZ 10 with margin 2.1 gives h = 2.9, so z falls in [-2.9, 2.9].
			float w = ((fence.SizeX / 2) - space);
			float h = ((fence.SizeZ / 2) - space);
			return new UnityEngine.Vector3(
				UnityEngine.Mathf.Lerp(-w, w, UnityEngine.Random.value),
				0,
				UnityEngine.Mathf.Lerp(-h, h, UnityEngine.Random.value)
				);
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
				this.animation.Play("0311_henSlumped");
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
				this.container.localPosition = UnityEngine.Vector3.zero;
				this.animation.Play("0322_henWalk");
		
				// Both start at the current position so the first frame picks a real target.
				UnityEngine.Vector3 start, end = start = myTransform.localPosition;
				float duration = 0;
				float elapsed = 0;
				
				// フレーム更新.
				Observable.EveryUpdate().Subscribe(__ =>
				{
					// Unity's Vector3 inequality is approximate, so being within a tiny distance
					// of end counts as arrival and triggers planning of the next leg.
					if(end != myTransform.localPosition)
					{
						elapsed += UnityEngine.Time.deltaTime;
						UnityEngine.Vector3 next;
						if(isflyMode)
						{
							// A flight moves in a straight line with Lerp, while walking uses
							// Slerp, which arcs around the fence-local origin; both clamp the
							// fraction at 1, so each leg finishes on end.
							next = UnityEngine.Vector3.Lerp(start, end, elapsed / duration);
							UnityEngine.Vector3 target = next - myTransform.localPosition;
							// LookRotation needs a nonzero direction, so turning is skipped on
							// frames without movement, and each frame closes 70% of the heading
							// gap.
							if(target != UnityEngine.Vector3.zero)
							{
								myTransform.localRotation = UnityEngine.Quaternion.Lerp(myTransform.localRotation, UnityEngine.Quaternion.LookRotation(target), 0.7f);
							}
						} else {
							next = UnityEngine.Vector3.Slerp(start, end, elapsed / duration);
							UnityEngine.Vector3 target = next - myTransform.localPosition;
							if(target != UnityEngine.Vector3.zero)
							{
								myTransform.localRotation = UnityEngine.Quaternion.Slerp(myTransform.localRotation, UnityEngine.Quaternion.LookRotation(target), 0.7f);
							}
						}
						myTransform.localPosition = next;
					}
					else
					{
						start = myTransform.localPosition;
						end = GetRandomLocalPosition();
						
						if(!isflyMode)
						{
							// Range(1, 3) yields 1 or 2, so after a walking leg the next leg is a
							// flight half the time.
							int rand = UnityEngine.Random.Range(1, 3);
							if(rand == 1)
							{
								isflyMode = true;
								this.animation.Play("0321_henFly");
								// Flight speed is 2.2 units per second and walking speed 0.7, so a
								// 4.4-unit leg takes 2 seconds flying or about 6.3 seconds
								// walking.
								duration = (end - start).magnitude / 2.2f;
							} else {
								duration = (end - start).magnitude / 0.7f;
							}

						} else if(isflyMode)
						{
							// 降りたロジック
							isflyMode = false;
							// A flight is always followed by a walking leg, so the hen never flies
							// twice in a row.
							this.animation.Play("0322_henWalk");
							duration = (end - start).magnitude / 0.7f;
						}
						// Restarting elapsed makes the new leg begin at fraction 0 from start.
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
				// Reset has stopped the movement loop, so the hen stays where it is and only the
				// clip changes.
				this.animation.Play("0331_hensit");
			});
		}
		
		// リセット.
		protected void Reset()
		{
			// 破棄.
			onResetDisposables.Dispose();
			// Chained into disposables again so Dispose still reaches the next state's work.
			onResetDisposables = new CompositeDisposable();
			onResetDisposables.AddTo(disposables);
		}
		
		// 破棄.
		public void Dispose()
		{
			// Disposes the load subscription and the current per-state composite, stopping any
			// movement loop.
			disposables.Dispose();
		}
	}
}
