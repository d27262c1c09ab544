/*
 * Provides a single full-screen background that fades in over the UI. Instance instantiates the
 * prefab under "UI Root" when none exists. Show either clears the texture or has OneShotPostEffect
 * render the main camera into a half-size render texture, then plays the TweenAlpha forward. When
 * the fade-in finishes, the CameraAndSky object is switched off behind the captured image. Hide
 * plays the fade backward and turns the sky back on. The object deactivates itself once the
 * reverse fade ends.
 */
namespace Island.UI
{
	public class TextureBg : MyMonoBehaviour
	{
		protected static Island.UI.TextureBg instance;
		protected TweenAlpha alpha;
		protected UnityEngine.GameObject cameraAndSky;
		protected UnityEngine.Camera mainCam;
		protected UnityEngine.RenderTexture rt;
		protected bool isShow;
		protected Island.UI.TextureBg.BgType current = Island.UI.TextureBg.BgType.BlurredRenderTexture;

		public static Island.UI.TextureBg Instance
		{
			get
			{
				// The getter does not assign instance itself. It relies on Awake of the new object
				// setting the static field.
				if (instance == null)
				{
					UnityEngine.GameObject go = Util.Instantiate("Prefabs/UI/TextureBg");
					go.transform.parent = UnityEngine.GameObject.Find("UI Root").transform;
					go.transform.localPosition = UnityEngine.Vector3.zero;
					go.transform.localScale = UnityEngine.Vector3.one;
				}
				return instance;
			}
		}

		public bool IsShow { get { return isShow; } }

		public UITexture texture { get; private set; }

		protected override void Awake ()
		{
			base.Awake();
			instance = this;
			cameraAndSky = UnityEngine.GameObject.Find("CameraAndSky");
			if (cameraAndSky != null)
			{
				mainCam = cameraAndSky.transform.Find("Camera_root/GameObject/Camera").GetComponent<UnityEngine.Camera>();
			}
			alpha = GetComponent<TweenAlpha>();
			texture = cachedTransform.Find("Texture").GetComponent<UITexture>();
			EventDelegate.Add(alpha.onFinished, OnAlphaFinished);
			// The background starts inactive and becomes visible only through Show.
			gameObject.SetActive(false);
		}

		public void Show ()
		{
			// If no camera was found in Awake, current is overwritten with None. Later shows stay
			// plain until SetBackground chooses another type.
			if (mainCam == null)
			{
				current = Island.UI.TextureBg.BgType.None;
			}
			switch (current)
			{
			case Island.UI.TextureBg.BgType.None:
				texture.mainTexture = null;
				break;
			case Island.UI.TextureBg.BgType.BlurredRenderTexture:
				if (rt == null)
				{
					// The texture is made once at half the UI size and reused. For a 1136 by 640
					// UI it is 568 by 320, and the widget below draws it at 1136 by 640.
					rt = new UnityEngine.RenderTexture(UnityEngine.Mathf.RoundToInt(UIManager.Instance.Width / 2f), UnityEngine.Mathf.RoundToInt(UIManager.Instance.Height / 2f), 16, UnityEngine.RenderTextureFormat.ARGB32);
				}
				OneShotPostEffect.Apply(mainCam, rt);
				texture.mainTexture = rt;
				texture.width = rt.width * 2;
				texture.height = rt.height * 2;
				break;
			}
			isShow = true;
			gameObject.SetActive(true);
			alpha.PlayForward();
		}

		public void Hide (bool putSky = true)
		{
			isShow = false;
			alpha.PlayReverse();
			if (putSky && cameraAndSky != null)
			{
				cameraAndSky.SetActive(true);
			}
		}

		protected void OnAlphaFinished ()
		{
			// The same finished callback serves both directions. A reverse fade ends with
			// deactivation, while a forward fade with a captured image hides the sky it now
			// covers.
			if (alpha.direction == AnimationOrTween.Direction.Reverse)
			{
				gameObject.SetActive(false);
			}
			else if (current != Island.UI.TextureBg.BgType.None && cameraAndSky != null)
			{
				cameraAndSky.SetActive(false);
			}
		}

		public void SetBackground (Island.UI.TextureBg.BgType type)
		{
			current = type;
		}

		private void OnDestroy ()
		{
			instance = null;
		}

		public enum BgType
		{
			None = 0,
			BlurredRenderTexture = 1,
		}
	}
}
