/*
 * Draws a title bar with a back button that slides in from the left. Awake caches the child
 * widgets and parks the container 640 units to the left. Show sets the texts and tweens the
 * container to the origin over half a second; Hide clears the title and tweens it back out. A back
 * click weak-pops one fragment. Once SetBackButtonDestroy has run, backButtonGO stays null, so the
 * two enable methods do nothing.
 */
using Debug = UnityEngine.Debug;
namespace Island.UI
{
	public class TitlePlate : MyMonoBehaviour
	{
		/// <summary>
		/// Used as the back button text when Show is called without a label.
		/// </summary>
		public const string DefaultBackButtonLabel = "戻る";
		protected UILabel title;
		protected UnityEngine.Transform container;
		protected UnityEngine.GameObject backButtonGO;
		protected UILabel backButtonLabel;

		public UIButton backButton { get; private set; }

		protected override void Awake ()
		{
			base.Awake();
			title = cachedTransform.Find("Container/Title/Label").GetComponent<UILabel>();
			backButton = cachedTransform.Find("Container/BackButton").GetComponent<UIButton>();
			backButtonLabel = cachedTransform.Find("Container/BackButton/Label").GetComponent<UILabel>();
			backButtonGO = backButton.gameObject;
			Debug.Log(backButtonGO);
			container = cachedTransform.Find("Container");
			EventDelegate.Add(backButton.onClick, OnClickBack);
			// Starts off screen at the same offset that Hide tweens back to.
			container.localPosition = UnityEngine.Vector3.left * 640f;
		}

		public void SetBackButtonEnable (bool isEnable)
		{
			if (backButtonGO != null)
			{
				backButtonGO.SetActive(isEnable);
			}
		}

		public void SetBackButtonEnable2 (bool isEnable)
		{
			Debug.Log("SetBackButtonEnable2");
			if (backButtonGO != null)
			{
				// Unlike SetBackButtonEnable, this goes through the tutorial extension rather than
				// SetActive.
				Island.Tutorial.Extention.Enable(backButtonGO.transform, isEnable);
			}
			else
			{
				Debug.Log("backButtonGO == null");
			}
		}

		public void SetBackButtonDestroy ()
		{
			if (backButtonGO != null)
			{
				UnityEngine.Object.Destroy(backButtonGO);
			}
			// Cleared even if the object was already gone, so later enable calls skip it.
			backButtonGO = null;
		}

		public virtual void Show (string _title, string backButtonLabel = DefaultBackButtonLabel)
		{
			title.text = _title;
			this.backButtonLabel.text = backButtonLabel;
			DG.Tweening.TweenSettingsExtensions.SetEase(DG.Tweening.ShortcutExtensions.DOLocalMove(container, UnityEngine.Vector3.zero, 0.5f, false), DG.Tweening.Ease.InCubic);
		}

		public virtual void Hide ()
		{
			title.text = string.Empty;
			DG.Tweening.TweenSettingsExtensions.SetEase(DG.Tweening.ShortcutExtensions.DOLocalMove(container, UnityEngine.Vector3.left * 640f, 0.5f, false), DG.Tweening.Ease.InCubic);
		}

		protected virtual void OnClickBack ()
		{
			Fragments.WeakPop(1);
		}

		protected void OnDestroy ()
		{
			// Removes the click handler that Awake added.
			EventDelegate.Remove(backButton.onClick, OnClickBack);
		}
	}
}
