/*
 * Singleton menu that opens stacked arcs of icons (FanLine) from a pool: one root line, plus child
 * lines pushed in front of it. Icon touch and long-tap drag events are relayed to subscribers
 * through subjects. Show opens the root line, ShowAsChildren pushes a child, HideCurrentLine pops
 * the topmost child, and Hide fades out, with OnHide releasing the lines when the forward fade
 * finishes. Subscriptions sit in nested CompositeDisposables (per child line, per open menu, per
 * component lifetime) so each level can be torn down on its own. OnClick starts a cool time whose
 * length arrives asynchronously from the entity's parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Island.Model.Quest;
using UnityEngine;
using UniRx;

namespace Island.UI.Quest
{
	public class FanMenu : MonoBehaviour
	{
		/// <summary>
		/// The ring diameter is three times manualHeight, so its radius is 1.5 times manualHeight.
		/// </summary>
		public const float DiameterRatioOfScreenHeight = 3f;
		public const float IconMargin = 130;
		public const float IconWidth = 100;

		GameObject myGameObject;
		Transform myTransform;
		UIRoot uiRoot;
		UIWidget widget;
		TweenAlpha alpha;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy.
		/// </summary>
		public static FanMenu Instance { get; private set; }
		public bool IsShow { get; private set; }
		public bool IsCoolTime { get; private set; }

		float coolTime;
		float coolTimeElapsed;
		/// <summary>
		/// Blocks further clicks until the cool-time getter emits, errors or completes.
		/// </summary>
		bool isWaiting;
		/// <summary>
		/// Handed to each new line as its OnShown callback.
		/// </summary>
		public Action onShownTurn;
		bool enableLongTapDrag;
		bool enableBackButtonHide;

		void Awake()
		{
			Instance = this;
			myGameObject = gameObject;
			myTransform = transform;
			widget = GetComponent<UIWidget>();
			alpha = GetComponent<TweenAlpha>();
			uiRoot = GameObject.Find("UI Root").GetComponent<UIRoot>();
			IsShow = false;
			EventDelegate.Add(alpha.onFinished, OnHide);
			// Nesting means disposing an outer container also disposes the inner ones.
			onHideDisposables.AddTo(disposables);
			onHideCurrentLineDisposables.AddTo(onHideDisposables);
		}

		/// <summary>
		/// Elapsed stops growing at coolTime, but IsCoolTime stays true until EndCoolTime runs.
		/// </summary>
		void Update()
		{
			if (IsCoolTime && coolTimeElapsed < coolTime)
			{
				coolTimeElapsed += Time.deltaTime;
			}
		}

		public float CoolTimeProgress
		{
			// e.g. 1.5 s elapsed of a 3 s cool time gives 0.5.
			get { return (coolTimeElapsed / coolTime).Range(0, 1); }
		}

		public void SetEnableBackButtonHide(bool enable)
		{
			enableBackButtonHide = enable;
		}

		/// <summary>
		/// Allows every entity by default; callers may replace the delegate.
		/// </summary>
		public Func<FanMenuEntity, bool> CanDragStart = (model) =>
		{
			return true;
		};
		public Transform DraggingPanel { get; set; }

		public void TouchStart(Vector3 mousePosition, FanMenuEntity entity)
		{
			onTouchStart.OnNext(new Tuple<Vector3, FanMenuEntity>(mousePosition, entity));
		}
		public void TouchEnd(Vector3 mousePosition, FanMenuEntity entity)
		{
			onTouchEnd.OnNext(new Tuple<Vector3, FanMenuEntity>(mousePosition, entity));
		}

		Subject<Tuple<Vector3, FanIcon>> onLongTapDragStart = new Subject<Tuple<Vector3, FanIcon>>();
		Subject<Tuple<Vector3, FanIcon>> onLongTapDragMove = new Subject<Tuple<Vector3, FanIcon>>();
		Subject<Tuple<Vector3, FanIcon>> onLongTapDragEnd = new Subject<Tuple<Vector3, FanIcon>>();
		Subject<Tuple<Vector3, FanMenuEntity>> onTouchStart = new Subject<Tuple<Vector3, FanMenuEntity>>();
		Subject<Tuple<Vector3, FanMenuEntity>> onTouchEnd = new Subject<Tuple<Vector3, FanMenuEntity>>();
		public IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragStart
		{
			get { return onLongTapDragStart.AsObservable(); }
		}
		public IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragMove
		{
			get { return onLongTapDragMove.AsObservable(); }
		}
		public IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragEnd
		{
			get { return onLongTapDragEnd.AsObservable(); }
		}
		public IObservable<Tuple<Vector3, FanMenuEntity>> OnTouchStart
		{
			get { return onTouchStart.AsObservable(); }
		}
		public IObservable<Tuple<Vector3, FanMenuEntity>> OnTouchEnd
		{
			get { return onTouchEnd.AsObservable(); }
		}

		public void LongTapDragStart(Vector3 mousePosition, FanIcon icon)
		{
			// The sound plays only for Item and Recipe entities, but the event is emitted for all.
			if ( icon.Model.Type == FanMenuEntity.EntityType.Item || icon.Model.Type == FanMenuEntity.EntityType.Recipe )
			{
				SoundManager.Instance.PlaySE ( "Sounds/Common/SE/3" );
			}
			onLongTapDragStart.OnNext(new Tuple<Vector3, FanIcon>(mousePosition, icon));
		}
		public void LongTapDragMove(Vector3 mousePosition, FanIcon icon)
		{
			onLongTapDragMove.OnNext(new Tuple<Vector3, FanIcon>(mousePosition, icon));
		}
		public void LongTapDragEnd(Vector3 mousePosition, FanIcon icon)
		{
			onLongTapDragEnd.OnNext(new Tuple<Vector3, FanIcon>(mousePosition, icon));
		}

		/// <summary>
		/// Visible stack: index 0 is the root line and the last entry is the topmost.
		/// </summary>
		List<FanLine> lines = new List<FanLine>();

		List<FanLine> inUseLines = new List<FanLine>();
		List<FanLine> inWaitLines = new List<FanLine>();
		
		void CreateFanLine(int count)
		{
			for (var i = 0; i < count; ++i)
			{
				var obj = Util.Instantiate("Prefabs/UI/Quest/FanLine");
				var fanLine = obj.GetComponent<FanLine>();
				// A released line moves from the in-use list back to the waiting list.
				fanLine.OnRelease.Subscribe(x => {
					inUseLines.Remove(x);
					inWaitLines.Add(x);
				}).AddTo(disposables);
				inWaitLines.Add(fanLine);
			}
		}
		/// <summary>
		/// Takes the most recently returned line, creating one only when none is waiting, and
		/// resets it through Reuse.
		/// </summary>
		FanLine GetFanLineFromPool()
		{
			if (inWaitLines.Count == 0)
			{
				CreateFanLine(1);
			}
			var result = inWaitLines.Last();
			inWaitLines.Remove(result);
			inUseLines.Add(result);
			return result.Reuse();
		}

		CompositeDisposable onHideDisposables = new CompositeDisposable();
		CompositeDisposable onHideCurrentLineDisposables = new CompositeDisposable();
		CompositeDisposable disposables = new CompositeDisposable();

		public void Show(FanMenuAdapter adapter, bool enableLongTapDrag = false)
		{
			// A second Show while open disposes the new adapter, because the menu owns every
			// adapter it accepts.
			if (IsShow)
			{
				Debug.LogError("既に表示しています");
				adapter.Dispose();
				return;
			}
			IsShow = true;

			if (enableBackButtonHide)
			{
				// The back-button operation declines when dontHide is set; otherwise it hides the
				// whole menu and reports that it handled the press.
				BackButton.Instance.PushOperation(() =>
				{
					if (dontHide) {return Observable.Return(false);}

					Hide();
					return Observable.Return(true);
				})
					.AddTo(onHideDisposables);
			}
			adapter.AddTo(onHideDisposables);
			
			this.enableLongTapDrag = enableLongTapDrag;

			{
				// Releases leftover lines from the top down before opening the new root.
				var i = lines.Count;
				while (0 <= --i)
				{
					lines[i].Release();
				}
				lines.Clear();
			}
			var line = GetFanLineFromPool();
			line.Init(this, enableLongTapDrag);

			var icons = line.Show(adapter, onShownTurn);

			lines.Add(line);
			alpha.PlayReverse();

			var height = uiRoot.manualHeight * DiameterRatioOfScreenHeight / 2f;
			// With manualHeight 640 the radius is 960, so the menu sits 805 units right of its
			// parent origin.
			myTransform.localPosition = Vector3.right * (height - 155f);

			whenShown.OnNext ( icons );
			icons.Clear ();
		}

		/// <summary>
		/// When true, Hide, HideCurrentLine and the root back-button operation all do nothing.
		/// </summary>
		public bool dontHide;
		/// <summary>
		/// Needs an open root line, or it disposes the adapter and returns. Each child pushes its
		/// own back-button operation, which HideCurrentLine removes again, and every existing line
		/// moves back one level.
		/// </summary>
		public void ShowAsChildren(FanMenuAdapter adapter)
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/3");

			if (!IsShow)
			{
				adapter.Dispose();
				Debug.Log("ルート要素がありません");
				return;
			}
			BackButton.Instance.PushOperation(() =>
			{
				return HideCurrentLine();
			})
			.AddTo(onHideCurrentLineDisposables);
			onHideDisposables.Add(adapter);

			foreach (var line in lines)
			{
				line.ToBack();
			}
			var subLine = GetFanLineFromPool();
			subLine.Init(this, enableLongTapDrag);
			var icons = subLine.Show(adapter, onShownTurn);

			lines.Add(subLine);
			alpha.PlayReverse();

			whenShown.OnNext(icons);
		}
		/// <summary>
		/// Only starts the fade; the lines are released in OnHide once the forward tween finishes.
		/// The containers are rebuilt with the same nesting as in Awake.
		/// </summary>
		public void Hide()
		{
			if (dontHide) { return; }

			Debug.Log("fanmenuhide");
			IsShow = false;
			alpha.PlayForward();

			ItemIconTip.Instance.Hide();

			onHideDisposables.Dispose();
			onHideDisposables = new CompositeDisposable();
			onHideDisposables.AddTo(disposables);

			onHideCurrentLineDisposables.Dispose();
			onHideCurrentLineDisposables = new CompositeDisposable();
			onHideCurrentLineDisposables.AddTo(onHideDisposables);
		}
		/// <summary>
		/// Never pops the root line, and returns true only when a child was removed.
		/// </summary>
		public IObservable<bool> HideCurrentLine()
		{
			if (dontHide) { return Observable.Return(false); }

			Debug.Log("fanmenuhide");
			if (1 < lines.Count)
			{
				var line = lines.Last();
				lines.Remove(line);
				line.Release();
				foreach (var l in lines)
				{
					l.ToFront();
				}

				var t = onHideCurrentLineDisposables.Last();
				// Remove on a UniRx CompositeDisposable also disposes the entry, unregistering
				// that child's back-button operation.
				onHideCurrentLineDisposables.Remove(t);
				return Observable.Return(true);
			}
			return Observable.Return(false);
		}

		void OnHide()
		{
			// The tween's onFinished fires in both directions; lines are released only after the
			// forward (hiding) play.
			if (alpha.direction == AnimationOrTween.Direction.Forward)
			{
				var i = lines.Count;
				while (0 <= --i)
				{
					lines[i].Release();
				}
				lines.Clear();
			}
		}

		Subject<List<FanIcon>> whenShown = new Subject<List<FanIcon>>();

		public IObservable<List<FanIcon>> WhenShownImmediate
		{
			get { return whenShown.AsObservable(); }
		}


		public IObservable<List<FanIcon>> WhenShown
		{
			// The same event as WhenShownImmediate, delivered five frames later.
			get { return whenShown.AsObservable().DelayFrame(5); }
		}

		public IObservable<List<FanIcon>> WhenShownbugfix
		{
			// Disables each icon and its tutorial enable flags as soon as the event is emitted,
			// then delivers the list five frames later.
			get { return whenShown.AsObservable().Do(iconlist => {foreach (var icon in iconlist) {icon.IsEnabled = false;
                            Island.Tutorial.Extention.Enable(icon.transform, false);
                            Island.Tutorial.Extention.EnableLabelToo(icon.transform, false);}}).DelayFrame(5); }
		}

		public void OnClick(FanMenuEntity model)
		{
			if (IsCoolTime)
			{
				Debug.Log("クールタイム中です");
				return;
			}
			if (isWaiting)
			{
				Debug.Log("クールタイムの通知を待っています");
				return;
			}
			SoundManager.Instance.PlaySE ( "Sounds/Common/SE/3" );
			isWaiting = true;
			var getter = model.Parent.CoolTimeGetter(model);

			var coolTimeNotified = false;

			// Only the first value starts the cool time. An error or completion calls EndCoolTime,
			// so a getter that completes right after its value ends the cool time at once.
			getter.Subscribe(coolTime =>
			                 {
				Debug.Log("cool time notified: " + coolTime);
				if (!coolTimeNotified)
				{
					coolTimeNotified = true;
					isWaiting = false;
					BeginCoolTime(coolTime);
				}
			},
			                 e =>
			                 {
				Debug.LogError(e);
				isWaiting = false;
				EndCoolTime();
			},
			                 () =>
			                 {
				isWaiting = false;
				EndCoolTime();
			})
				.AddTo(disposables);
		}

		void BeginCoolTime(float duration)
		{
			Debug.Log("BeginCoolTime: " + duration);
			IsCoolTime = true;
			coolTime = duration;
			coolTimeElapsed = 0;
		}

		void EndCoolTime()
		{
			Debug.Log("CoolTimeEnd");
			IsCoolTime = false;
			coolTimeElapsed = 0;
		}

		/// <summary>
		/// Disposing the outer container also disposes the nested hide and child-line containers.
		/// </summary>
		void OnDestroy()
		{
			Instance = null;
			disposables.Dispose();
		}
	}
}
