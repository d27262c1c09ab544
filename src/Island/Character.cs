/*
 * Drives a character model: loading its avatar, walking and running, playing animation sequences,
 * turning, and showing a held tool. Each action starts with Reset, which disposes the
 * subscriptions of the previous action in disposeOnReset, so only one of Idle, MoveTo and Animate
 * drives the body at a time and a finished move or animation falls back to Idle. Turning is
 * tweened on meshParent with DOTween, and any running tween is killed before a direct rotation.
 * disposables holds subscriptions that must outlive a Reset; both groups are disposed in
 * OnDestroy.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Island.Quest;
using Island.Model;

using UniRx;
using DG.Tweening;

#endregion // using

namespace Island
{
	public class Character : MyMonoBehaviour
	{
		#region enum

		public enum Item
		{
			None,
			Hammer,
			Hoe,
		}

		#endregion // enum



		#region const

		/// <summary>
		/// Speeds in units per second; MoveTo turns them into a duration as distance divided by
		/// speed.
		/// </summary>
		public float RunSpeed = 2.8f;
		public float WalkSpeed = 0.58f;

		#endregion // const



		#region property

		protected CharacterAnimation anime;
		protected AvatarLoader loader;
		protected CompositeDisposable disposeOnReset = new CompositeDisposable();
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected Collider capsule;
		private Dictionary<Item, GameObject> itemCache = new Dictionary<Item, GameObject>();

		protected Transform hand;
		protected Transform trans { get { return myTransform; } }

		private Transform meshParent;
		private Item holdItem;

		#endregion // property



		#region accessor

		public AvatarLoader Loader{ get{ return loader; } }

		public Vector3 Position{ get { return trans.position; } }
		/// <summary>
		/// Searches the hierarchy on every read, so each access returns a fresh array.
		/// </summary>
		protected Renderer[] renderers { get { return myGameObject.GetComponentsInChildren<Renderer>(); } }

		#endregion // accessor



		#region method

		public static Character Create()
		{
			var obj = Pool.Load<GameObject>("Prefabs/Base/Character");
			var instance = UnityEngine.Object.Instantiate(obj) as GameObject;
			// AddComponent runs Awake right away, so loader, meshParent and capsule are set before
			// the caller gets the instance.
			return instance.AddComponent<Character>();
		}

		protected override void Awake()
		{
			base.Awake();
			loader = GetComponent<AvatarLoader>();
			meshParent = trans.Find("MeshParent");
			capsule = GetComponent<CapsuleCollider>();

			var anim = GetComponentInChildren<CharacterAnimation>();
			if (anim != null)
			{
				anime = anim;
			}

		}



		public IObservable<Unit> SetAvatar(EquippedAvatar avatar, EquippedLooks looks, AvatarLoader.ComponentType type = AvatarLoader.ComponentType.Default)
		{
			loader.Init(avatar, looks, type);
			loader.Avatar.transform.parent = meshParent;
			loader.Avatar.transform.localPosition = Vector3.zero;
			loader.Avatar.transform.localRotation = Quaternion.identity;
			anime = loader.Avatar.GetComponent<CharacterAnimation>();
			anime.SetSex((Sex)loader.LooksModel.sex);

			// hand is where Hold attaches tools, so Hold needs SetAvatar to have run first.
			hand = Util.FindChild(trans, "loc_R_hand");

			Idle();

			// The result emits whenever loader.IsLoaded emits, mapped to Unit.
			return loader
				.IsLoaded
				.Select(_ => Unit.Default)
			;
		}

		protected virtual void Show()
		{
			capsule.enabled = true;
			myGameObject.SetActive(true);
		}

		protected virtual void Hide()
		{
			capsule.enabled = false;
			myGameObject.SetActive(false);
		}

		protected void RotateImmediate(Quaternion quaternion)
		{
			DOTween.Kill(meshParent);
			meshParent.rotation = quaternion;
		}

		protected void PositionImmediate(Vector3 position)
		{
			trans.position = position;
		}

		protected void Reset()
		{
			// The new group is also added to disposables so OnDestroy disposes whatever action is
			// running; one group is added per Reset.
			disposeOnReset.Dispose();
			disposeOnReset = new CompositeDisposable();
			disposables.Add(disposeOnReset);
		}

		public virtual void Idle()
		{
			Reset();

			Observable.EveryUpdate()
				.Subscribe(_ =>
				{
					anime.Play("Stand",true);
				})
				.AddTo(disposeOnReset);
		}

		protected IObservable<Unit> MoveTo(Vector3 end, float speed, string motion)
		{
			Reset();

			var start = trans.position;
			var distance = end - start;
			var duration = distance.magnitude / speed;

			var request = new Subject<Unit>();

			// Scan sums frame times into elapsed seconds; e.g. distance 5.6 at RunSpeed 2.8 gives
			// duration 2, so after 1 s the character is halfway. Vector3.Lerp clamps t/duration to
			// 1, so the position lands exactly on end and TakeWhile then completes the stream; a
			// zero distance completes on the first frame.
			Observable.Scan(Observable.EveryUpdate().Select(_ => Time.deltaTime), 0f, (a, b) => a + b)
				.TakeWhile(t => trans.position != end)
				.Subscribe(t =>
				{
					anime.Play(motion, true);
					trans.position = Vector3.Lerp(start, end, t / duration);
				}
				, Debug.LogError
				, () =>
				{
					request.OnNext(Unit.Default);
					request.OnCompleted();
				}
				)
				.AddTo(disposeOnReset);

			DOTween.Kill(meshParent);

			var angle = Vector3.Angle(meshParent.forward, end - trans.position);

			// Turn time shrinks for large angles and high speeds, e.g. 90° at speed 2.8: 0.4 ×
			// min(45/90, 1) / 5.6 ≈ 0.036 s; below 45° the factor caps at 1, giving about 0.071 s.
			meshParent.DORotate(Quaternion.LookRotation(end - trans.position).eulerAngles,
					0.4f * Mathf.Min((45f / angle), 1f) / (speed * 2f)
				)
				.SetEase(Ease.InOutSine)
			;

			// Kept in disposables, not disposeOnReset, so the Reset inside Idle does not dispose
			// this subscription while it runs; if another action replaces the move, the move
			// stream is disposed, never completes and Idle is not called from here.
			request.Subscribe(_ => Idle()).AddTo(disposables);

			return request.AsObservable();
		}

		public IObservable<Unit> RunTo(Vector3 end)
		{
			return MoveTo(end, RunSpeed, "Run");
		}

		public IObservable<Unit> WalkTo(Vector3 end)
		{
			return MoveTo(end, WalkSpeed, "Walk");
		}

		public IObservable<Unit> Animate(string animationName, bool idleWhenAnimationEnd = true)
		{
			return Animate(new string[] { animationName }, idleWhenAnimationEnd);
		}

		public IObservable<Unit> Animate(IEnumerable<string> animationNames, bool idleWhenAnimationEnd = true)
		{
			Reset();
			// Starts from a single Unit so each SelectMany plays its animation only after the
			// previous one reaches its End timing.
			IObservable<Unit> requests = Observable.Return(Unit.Default);

			foreach (var animationName in animationNames)
			{
				// Copied to a local so each lambda keeps its own name instead of sharing the loop
				// variable.
				var anim = animationName;
				requests = requests.SelectMany(_ =>
				{
					var animator = anime.Play(anim,true);
					return anime.Observe(AnimationTimings.End, animator).Select(_ => Unit.Default);
				});
			}

			// One run, cancelled by Reset; its end is passed on through a subject, so a Reset from
			// Idle or from a caller's OnNext does not swallow the completion.
			var ended = new ReplaySubject<Unit>();
			requests
				.Subscribe(_ => { }, Debug.LogError, () =>
				{
					ended.OnNext(Unit.Default);
					ended.OnCompleted();
				})
				.AddTo(disposeOnReset);

			ended
				.Subscribe(_ =>
				{
					if (idleWhenAnimationEnd)
					{
						Idle();
					}
				})
				.AddTo(disposeOnReset);

			// A ReplaySubject lets a caller that subscribes after the sequence ended still see its
			// end.
			return ended.AsObservable();
		}

		public void LookAt(Vector3 look)
		{
			DOTween.Kill(meshParent);
			// The look point is lifted to the mesh's own height, so the character only turns about
			// the vertical axis.
			meshParent.LookAt(new Vector3(look.x, meshParent.position.y, look.z));
		}

		public void Rotate(Vector3 delta)
		{
			DOTween.Kill(meshParent);
			meshParent.Rotate(delta);
		}

		public void Hold(Item item)
		{
			UnHold();
			string objNameSuffix = null;
			switch (item)
			{
				case Item.Hammer:
					objNameSuffix = "400201_Hammer";
					break;
				case Item.Hoe:
					objNameSuffix = "400101_Hoe";
					break;
				default:
					break;
			}
			if (!string.IsNullOrEmpty(objNameSuffix))
			{
				holdItem = item;

				// The prefab loads asynchronously; the second check inside covers two Hold calls
				// for the same item before the first load arrives, and the new instance is shown
				// only if that item is still held when it lands.
				if (!itemCache.ContainsKey(item))
				{
					Pool.LoadFromBundleAsync<GameObject>("Prefabs/Common/" + objNameSuffix)
						.Subscribe(prefab =>
						{
							if (!itemCache.ContainsKey(item))
							{
								var instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
								instance.transform.parent = hand;
								instance.transform.localPosition = Vector3.zero;
								instance.transform.localRotation = Quaternion.identity;
								instance.transform.localScale = Vector3.one;
								itemCache.Add(item, instance);
								instance.SetActive(item == holdItem);
							}
						})
						.AddTo(disposables);
				}
				else
				{
					// holdItem was just set to item, so this shows the cached instance of the
					// requested tool.
					var obj = itemCache[holdItem];
					obj.SetActive(true);
				}
			}
		}

		public void UnHold()
		{
			// Every cached tool is hidden, whatever is held; Hold calls this first so at most one
			// tool shows.
			holdItem = Item.None;
			foreach (var obj in itemCache.Values)
			{
				obj.SetActive(false);
			}
		}

		public virtual void Select()
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/3", 0f, false, false, false);
		}

		protected virtual void OnDestroy()
		{
			// Ends any running action and the long-lived subscriptions together with the object.
			this.disposeOnReset.Dispose();
			this.disposables.Dispose();
		}

		#endregion // method
	}
}
