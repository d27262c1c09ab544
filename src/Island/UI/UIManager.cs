/*
 * Keeps a single UIRoot scaled for a 1136 by 640 design. It fixes the root's height for landscape
 * or portrait whenever OrientationObserver reports an early orientation change, and it
 * unsubscribes again in OnDestroy. HideAll and ShowAll only toggle the header.
 * RegisterHideAllTrigger routes an observable into HideAll and keeps the subscription in
 * disposables until destroy.
 */
namespace Island.UI
{
	public class UIManager : MyMonoBehaviour
	{
		public const int TargetScreenWidth = 1136;
		public const int TargetScreenHeight = 640;
		protected UIRoot root;
		protected Header header;
		protected UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

		public static Island.UI.UIManager Instance { get; private set; }

		public UIRoot Root { get { return root; } }

		public float Height { get { return root.manualHeight; } }

		/// <summary>
		/// Width follows from the fixed height and the UI camera's aspect, for example 640 times
		/// 16/9 is about 1137.8.
		/// </summary>
		public float Width { get { return root.manualHeight * UICamera.mainCamera.aspect; } }

		protected override void Awake ()
		{
			base.Awake();
			Instance = this;
			root = GetComponent<UIRoot>();
			header = UnityEngine.Object.FindObjectOfType<Header>();
			OrientationObserver.OnOrientationChangeEalry += OnOrientationChange;
			ShowLandscape();
		}

		public void RegisterHideAllTrigger (System.IObservable<bool> observable)
		{
			UniRx.DisposableExtensions.AddTo(UniRx.ObservableExtensions.Subscribe(observable, immediate => HideAll(immediate)), disposables);
		}

		public virtual void HideAll (bool immediate = false)
		{
			header.gameObject.SetActive(false);
		}

		public virtual void ShowAll (bool immediate = false)
		{
			header.gameObject.SetActive(true);
		}

		protected virtual void OnOrientationChange (UnityEngine.ScreenOrientation previous, UnityEngine.ScreenOrientation current)
		{
			switch (current)
			{
			case UnityEngine.ScreenOrientation.LandscapeLeft:
			case UnityEngine.ScreenOrientation.LandscapeRight:
				ShowLandscape();
				break;
			case UnityEngine.ScreenOrientation.Portrait:
			case UnityEngine.ScreenOrientation.PortraitUpsideDown:
				ShowPortrait();
				break;
			}
		}

		protected virtual void ShowLandscape ()
		{
			int height = TargetScreenHeight;
			// Ratio is used as width over height. At 16/9, 640 gives a width of 1138, so 640 is
			// kept. At 4/3 the width would be 854, under 1136, so the height becomes round(1136 /
			// 1.333) = 852 to keep the full design width.
			int width = UnityEngine.Mathf.CeilToInt(height * OrientationObserver.Instance.Ratio);
			if (width < TargetScreenWidth)
			{
				height = UnityEngine.Mathf.RoundToInt(TargetScreenWidth / OrientationObserver.Instance.Ratio);
			}
			// Setting manual, minimum and maximum to one value pins the root to exactly that
			// height.
			root.manualHeight = root.minimumHeight = root.maximumHeight = height;
		}

		protected virtual void ShowPortrait ()
		{
			// Portrait uses the design width as its height, so the long side stays 1136.
			int height = TargetScreenWidth;
			root.manualHeight = root.minimumHeight = root.maximumHeight = height;
		}

		protected virtual void OnDestroy ()
		{
			Instance = null;
			disposables.Dispose();
			OrientationObserver.OnOrientationChangeEalry -= OnOrientationChange;
		}
	}
}
