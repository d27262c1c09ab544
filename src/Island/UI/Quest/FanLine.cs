/*
 * Lays out one arc of pooled icons on a ring sized from the UI root height, and scrolls it by a
 * shared degree value that Update pushes to every icon each frame. Show takes an icon from the
 * local pool for each adapter entry, then follows the adapter's add and remove streams to keep the
 * arc in step. Drag events turn pointer motion into degree changes through AddDegree. On release
 * the arc either flings with inertia or snaps to the nearest icon slot. Release returns the icons
 * and the line to their pools, and Reuse resets per-show state before the line is shown again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Island.Model.Quest;
using UnityEngine;
using UniRx;

namespace Island.UI.Quest
{
	public class FanLine : MonoBehaviour
	{
		/// <summary>
		/// Scroll offset in degrees passed to each icon's UpdatePosition; while restricted,
		/// movement past the range from min up to max (zero) is damped.
		/// </summary>
		float degree;
		GameObject myGameObject;
		Transform myTransform;
		BoxCollider boxCollider;
		UIRoot uiRoot;
		Camera uiCamera;
		TweenAlpha alpha;

		/// <summary>
		/// Emits this line after Release so the owning pool can move it back to its waiting list.
		/// </summary>
		Subject<FanLine> onRelease = new Subject<FanLine>();
		public IObservable<FanLine> OnRelease
		{
			get { return onRelease.AsObservable(); }
		}

		List<FanIcon> icons = new List<FanIcon>();
		public FanMenu Parent
		{
			get;
			private set;
		}

		/// <summary>
		/// Null until the first drag event after a press, which only records the position.
		/// </summary>
		Vector3? previousTouch;
		DateTime? lastDragTime;

		/// <summary>
		/// Count of lines stacked in front of this one; only level 0 accepts touch input.
		/// </summary>
		int displayLevel;
		public bool IsEnable
		{
			get { return displayLevel == 0; }
		}

		/// <summary>
		/// False during the opening turn so ShowTurn can swing past the scroll range without
		/// damping.
		/// </summary>
		bool isRestrict = true;
		/// <summary>
		/// Recent per-drag degree changes used to average a fling; OnDrag keeps at most 11 entries.
		/// </summary>
		List<float> deltaDegrees = new List<float>();

		float max
		{
			get { return 0f; }
		}
		float min
		{
			// One icon spacing per icon after the first, e.g. 4 icons give -3 * DegPerIcon.
			get { return -(icons.Count - 1) * DegPerIcon; }
		}
		float Radius
		{
			get { return uiRoot.manualHeight * FanMenu.DiameterRatioOfScreenHeight / 2f; }
		}
		float DegPerIcon
		{
			// Angle that an arc of IconMargin spans on the ring: with manualHeight 640 the radius
			// is 960, so 360 * 130 / (2π * 960) ≈ 7.76 degrees.
			get { return 360 * FanMenu.IconMargin / (2 * Mathf.PI * Radius); }
		}
		UIPanel panel;
		UIWidget widget;
		int defaultDepth;
		bool enableLongTapDrag;

		/// <summary>
		/// Holds the adapter subscriptions for the current show; Release disposes it and makes a
		/// fresh one, while disposables lasts until OnDestroy.
		/// </summary>
		CompositeDisposable onReleaseDisposable = new CompositeDisposable();
		CompositeDisposable disposables = new CompositeDisposable();

		void Awake()
		{
			myGameObject = gameObject;
			myTransform = transform;
			boxCollider = GetComponent<BoxCollider>();
			uiRoot = GameObject.Find("UI Root").GetComponent<UIRoot>();
			uiCamera = GameObject.Find("UI Root/Camera").GetComponent<Camera>();
			alpha = GetComponent<TweenAlpha>();
			widget = GetComponent<UIWidget>();
			panel = GetComponent<UIPanel>();
			// Kept so Reuse and SetDisplayPosition can offset the panel depth from the prefab
			// value.
			defaultDepth = panel.depth;
		}

		void Update()
		{
			UpdatePosition();
		}

		/// <summary>
		/// Called after Reuse, which clears enableLongTapDrag; parents the line under the menu with
		/// an identity local transform.
		/// </summary>
		public void Init(FanMenu parent, bool enableLongTapDrag)
		{
			this.Parent = parent;
			this.enableLongTapDrag = enableLongTapDrag;

			myTransform.parent = Parent.transform;
			myTransform.localScale = Vector3.one;
			myTransform.localPosition = Vector3.zero;
		}

		public List<FanIcon> Show(FanMenuAdapter adapter, Action onfinish = null)
		{
			var reObj = new List<FanIcon>();

			isRestrict = false;

			for (var i = 0; i < adapter.Count; i++)
			{
				var s = adapter[i];
				var icon = AddIcon(i, s);
				reObj.Add(icon);
			}

			adapter.OnAdd.Subscribe(model =>
			{
				AddIcon(adapter.IndexOf(model), model, true);
			}).AddTo(onReleaseDisposable);
			adapter.OnRemove.Subscribe(RemoveIcon).AddTo(onReleaseDisposable);

			var radius = uiRoot.manualHeight * FanMenu.DiameterRatioOfScreenHeight / 2f;
			// The collider sits left of the origin by radius minus half an icon. Its width is the
			// depth of the arc segment within ±asin(1/3) plus one icon width: for radius 960 that
			// is 960 - 905 + 100 ≈ 155.
			boxCollider.center = Vector3.left * (radius - FanMenu.IconWidth / 2);
			boxCollider.size = new Vector3(radius - Mathf.Cos(Mathf.Asin(1f / 3)) * radius + FanMenu.IconWidth, uiRoot.manualHeight, 1);

			// Started by name so that StopAnimation can stop it by the same string.
			StartCoroutine("ShowTurn");

			// Assigning after StartCoroutine still works because ShowTurn reads OnShown only after
			// several yields.
			OnShown = onfinish;

			return reObj;
		}

		List<FanIcon> inUseIcons = new List<FanIcon>();
		List<FanIcon> inWaitIcons = new List<FanIcon>();
		/// <summary>
		/// Each icon's OnRelease moves it from the in-use list back to the waiting list.
		/// </summary>
		protected void CreateFanIcon(int count)
		{
			for (var i = 0; i < count; ++i)
			{
				var fanIcon = FanIcon.Create();
				fanIcon.OnRelease.Subscribe(x =>
				                            {
					inUseIcons.Remove(x);
					inWaitIcons.Add(x);
				}).AddTo(disposables);
				inWaitIcons.Add(fanIcon);
			}
		}
		/// <summary>
		/// Reuses the most recently returned icon and creates one only when none is waiting.
		/// </summary>
		FanIcon GetFanIconFromPool()
		{
			if (inWaitIcons.Count == 0)
			{
				CreateFanIcon(1);
			}
			var result = inWaitIcons.Last();
			inWaitIcons.Remove(result);
			inUseIcons.Add(result);
			result.Reuse();
			return result;
		}

		IEnumerator ShowTurn()
		{
			var radius = uiRoot.manualHeight * 3 / 2;
			// Starting offset of asin(2/5) ≈ 23.6 degrees, eased back to 0 over 0.35 s with
			// EaseOutBack overshoot.
			var halfDeg = Mathf.Asin(2f / 5) * Mathf.Rad2Deg;

			SetDegree(halfDeg);

			UpdatePosition();
			yield return null;
			var elapsed = 0f;
			while (elapsed < 0.35f)
			{
				elapsed += Time.deltaTime;
				SetDegree(Easing.EaseOutBack(elapsed, halfDeg, -halfDeg, 0.35f));
				yield return null;
			}
			// Sets the exact final value, since the last eased frame can stop short of 0.
			SetDegree(0f);
			isRestrict = true;
			Debug.Log("line.OnShown");

			OnShown.Call();
			OnShown = null;
		}

		void UpdatePosition()
		{
			for (var i = 0; i < icons.Count; ++i)
			{
				var icon = icons[i];
				icon.UpdatePosition(i, degree);
			}
		}

		/// <summary>
		/// Insert shifts later icons so the list order matches the adapter index; the immediate
		/// UpdatePosition avoids a frame at a stale spot.
		/// </summary>
		FanIcon AddIcon(int index, FanMenuEntity model, bool isAdditional = false)
		{
			var result = GetFanIconFromPool();

			icons.Insert(index, result);
			result.Init(this, model, isAdditional);
			if (enableLongTapDrag)
			{
				result.EnableLongTapDrag();
			}
			else
			{
				result.DisableLongTapDrag();
			}

			result.UpdatePosition(icons.IndexOf(result), degree);
			return result;
		}

		void RemoveIcon(FanMenuEntity model)
		{
			// Matches are collected before removal so each icon leaves the list before its Release
			// triggers the pool callback.
			var removed = icons.FindAll(i => i.Model == model);
			icons.RemoveAll(i => i.Model == model);
			foreach (var icon in removed)
			{
				icon.Release();
			}
		}

		void InertialScroll()
		{
			StopAnimation();
			StartCoroutine("InertialScrollCoroutine");
		}
		IEnumerator InertialScrollCoroutine()
		{
			var total = 0f;
			var count = 0;
			// 最後に入力された方向と同じ方向への入力が続いた物だけ
			var lastSign = 0 < deltaDegrees.Last() ? 1 : -1;
			for (var i = deltaDegrees.Count - 1; 1 <= i; --i)
			{
				var sign = 0 < deltaDegrees[i] ? 1 : -1;
				if (lastSign == sign)
				{
					++count;
					total += deltaDegrees[i];
				}
				else
				{
					break;
				}
			}
			var averageDegree = total / count;

			// An average of 3 degrees gives a duration of 1 s and a total travel of 54 degrees.
			var duration = Mathf.Abs(0.5f * (averageDegree / 1.5f));
			var elapsed = 0f;

			var delta = averageDegree * 18;
			var start = degree;
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				var d = SetDegree(Easing.EaseOutQuad(elapsed, start, delta, duration));
				// AddDegree returns the change it actually applied; once edge damping cuts that
				// below 0.01 degrees, the fling ends and Snap takes over.
				if (Mathf.Abs(d) < 0.01)
				{
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			Snap();
		}

		void Snap()
		{
			StopAnimation();
			StartCoroutine("SnapCoroutine");
		}
		IEnumerator SnapCoroutine()
		{
			const float duration = 0.3f;
			var elapsed = 0f;

			// With DegPerIcon 7.76 and degree -12, index is round(-1.55) = -2, so the destination
			// is -15.52.
			var deg = degree.Range(min, max);
			var index = (int)Math.Round((deg / DegPerIcon));
			var destination = DegPerIcon * index;

			var start = degree;
			var delta = destination - start;

			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				SetDegree(Easing.EaseOutQuad(elapsed, start, delta, duration));
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// The names must match the strings passed to StartCoroutine.
		/// </summary>
		void StopAnimation()
		{
			StopCoroutine("ShowTurn");
			StopCoroutine("InertialScrollCoroutine");
			StopCoroutine("SnapCoroutine");
		}

		public Action OnShown;

		/// <summary>
		/// NGUI click on the line's own collider closes the topmost line through the parent menu.
		/// </summary>
		void OnClick()
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
			Parent.HideCurrentLine();
		}

		/// <summary>
		/// A press during the opening turn ends it early and fires OnShown once. On release it
		/// flings only if the last drag came within 0.05 s and moved more than 1 degree; otherwise
		/// it snaps.
		/// </summary>
		void OnPress(bool isDown)
		{
			if (!IsEnable)
			{
				return;
			}
			if (isDown)
			{
				if (!isRestrict)
				{
					isRestrict = true;
					OnShown.Call();
					OnShown = null;
				}
				StopAnimation();
				deltaDegrees.Clear();
				lastDragTime = null;
				previousTouch = null;
			}
			else
			{
				if (lastDragTime.HasValue && (DateTime.Now - lastDragTime.Value).TotalSeconds < 0.05 && 1 < Mathf.Abs(deltaDegrees.Last()))
				{
					InertialScroll();
				}
				else
				{
					Snap();
				}
			}
		}
		void OnDrag(Vector2 delta)
		{
			if (!IsEnable)
			{
				return;
			}
			// Reads Input.mousePosition rather than the NGUI delta, so consecutive samples are
			// compared in world space.
			var posTouch = uiCamera.ScreenToWorldPoint(Input.mousePosition);
			if (previousTouch == null)
			{
				previousTouch = posTouch;
				return;
			}
			if (posTouch == previousTouch)
			{
				return;
			}
			var posTouch1 = myTransform.InverseTransformPoint(posTouch);
			var posTouch2 = myTransform.InverseTransformPoint(previousTouch.Value);
			var deltaY = posTouch1.y - posTouch2.y;
			var deltaX = posTouch1.x - posTouch2.x;

			// The sign comes from -Atan2 of the motion: downward motion gives a positive change,
			// and a purely rightward move yields 0 and is ignored.
			var rad = -Mathf.Atan2(deltaY, deltaX);
			if (Mathf.Abs(rad) < 0.0001)
			{
				return;
			}

			var sign = rad / Mathf.Abs(rad);
			// The size of the change is the angle between the two points seen from localPosition.
			var dDeg = Vector2.Angle(posTouch1 - myTransform.localPosition, posTouch2 - myTransform.localPosition) * sign;

			AddDegree(dDeg);
			// Drops the oldest sample once 11 are held, before adding the new one.
			if (10 < deltaDegrees.Count)
			{
				deltaDegrees.RemoveAt(0);
			}
			deltaDegrees.Add(dDeg);
			lastDragTime = DateTime.Now;

			previousTouch = posTouch;
		}

		/// <summary>
		/// Outward motion beyond a bound is scaled by 1 - overshoot/5, reaching zero 5 degrees out;
		/// e.g. degree = min - 2 and d = -1 give -0.6. Motion back toward the range is applied in
		/// full.
		/// </summary>
		float AddDegree(float d)
		{
			var result = 0f;
			if (isRestrict)
			{
				if (degree < min)
				{
					if (0 < d)
					{
						result = d;
					}
					else
					{
						result = d * (1 - Mathf.Abs((degree - min) / 5)).Range(0, 1);
					}
				}
				else if (max < degree)
				{
					if (d < 0)
					{
						result = d;
					}
					else
					{
						result = d * (1 - Mathf.Abs(degree / 5)).Range(0, 1);
					}
				}
				else
				{
					result = d;
				}
			}
			else
			{
				result = d;
			}

			degree += result;
			return result;
		}
		/// <summary>
		/// Routes an absolute target through AddDegree, so damping can leave degree short of value.
		/// </summary>
		float SetDegree(float value)
		{
			return AddDegree(value - degree);
		}

		public void Release()
		{
			foreach (var icon in icons)
			{
				icon.Release();
			}
			icons.Clear();
			if (onReleaseDisposable != null)
			{
				onReleaseDisposable.Dispose();
			}
			onReleaseDisposable = new CompositeDisposable();
			onReleaseDisposable.AddTo(disposables);

			myGameObject.SetActive(false);
			// Emitted after deactivation so pool subscribers receive an inactive line.
			onRelease.OnNext(this);
		}
		/// <summary>
		/// Clears all per-show touch and display state; Init must follow to restore
		/// enableLongTapDrag.
		/// </summary>
		public FanLine Reuse()
		{
			myGameObject.SetActive(true);
			displayLevel = 0;
			boxCollider.enabled = true;

			isRestrict = true;
			previousTouch = null;
			lastDragTime = null;
			deltaDegrees.Clear();
			enableLongTapDrag = false;
			panel.alpha = 1;
			panel.depth = defaultDepth;
			widget.alpha = 1;
			myTransform.localPosition = Vector3.zero;
			myTransform.localScale = Vector3.one;
			myTransform.localRotation = Quaternion.identity;
			return this;
		}
		public void ToBack()
		{
			++displayLevel;
			SetDisplayPosition();
		}
		public void ToFront()
		{
			--displayLevel;
			SetDisplayPosition();
		}

		void SetDisplayPosition()
		{
			AnimateVector3<AnimatePosition>.Instance.Animate(myTransform, Vector3.right * (100f / 3) * displayLevel, true, 0.25f);
			panel.depth = defaultDepth - displayLevel;
			if (displayLevel == 0)
			{
				boxCollider.enabled = true;
				foreach (var icon in icons)
				{
					icon.IsEnabled = true;
				}
				alpha.PlayReverse();
			}
			else
			{
				boxCollider.enabled = false;
				foreach (var icon in icons)
				{
					icon.IsEnabled = false;
				}
				alpha.PlayForward();
			}
		}

		void OnDestroy()
		{
			StopAnimation();
			disposables.Dispose();
		}
	}
}
