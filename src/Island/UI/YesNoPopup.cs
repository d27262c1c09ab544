/*
 * Shows a confirmation popup with a message, Yes and No buttons, and a close button. Init sets the
 * texts and stores three callbacks. Each button runs its own callback and then pops one BackStack
 * entry. Hide and OnDestroy drop the stored callbacks so they cannot fire again. Instance lazily
 * instantiates the prefab under "UI Root/Camera", and Awake also records the instance.
 */
namespace Island.UI
{
	public class YesNoPopup : Popup
	{
		protected static Island.UI.YesNoPopup instance;
		protected UILabel label;
		protected UIButton yes;
		protected UIButton no;
		protected UILabel yesLabel;
		protected UILabel noLabel;
		protected System.Action callbackYes;
		protected System.Action callbackNo;
		protected System.Action callbackCancel;

		[System.ObsoleteAttribute("使わない かわりにTextPopupを使う")]
		public static Island.UI.YesNoPopup Instance
		{
			get
			{
				if (instance == null)
				{
					UnityEngine.GameObject go = Util.Instantiate("Prefabs/UI/YesNoPopup");
					go.transform.parent = UnityEngine.GameObject.Find("UI Root/Camera").transform;
					go.transform.localPosition = UnityEngine.Vector3.zero;
					instance = go.GetComponent<Island.UI.YesNoPopup>();
				}
				return instance;
			}
		}

		protected override void Awake ()
		{
			base.Awake();
			instance = this;
			label = cachedTransform.Find("Frame/Message").GetComponent<UILabel>();
			yes = cachedTransform.Find("Frame/Yes").GetComponent<UIButton>();
			yesLabel = cachedTransform.Find("Frame/Yes/Label").GetComponent<UILabel>();
			no = cachedTransform.Find("Frame/No").GetComponent<UIButton>();
			noLabel = cachedTransform.Find("Frame/No/Label").GetComponent<UILabel>();
			EventDelegate.Add(yes.onClick, OnYes);
			EventDelegate.Add(no.onClick, OnNo);
			EventDelegate.Remove(close.onClick, () => BackStack.Pop(1));
			// The close button runs the cancel callback before popping.
			EventDelegate.Add(close.onClick, OnCancel);
		}

		/// <summary>
		/// The empty override keeps the base Popup's Start from running.
		/// </summary>
		protected override void Start () {}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			instance = null;
			callbackYes = null;
			callbackNo = null;
			callbackCancel = null;
		}

		public void Init (string message, string yesText, string noText, System.Action callbackYes, System.Action callbackNo, System.Action callbackCancel)
		{
			// When a request arrives while the popup is already showing, the earlier caller is
			// told through its No and then Cancel callbacks before they are replaced.
			if (isShow)
			{
				if (this.callbackNo != null)
				{
					this.callbackNo();
				}
				if (this.callbackCancel != null)
				{
					this.callbackCancel();
				}
			}
			label.text = message;
			yesLabel.text = yesText;
			noLabel.text = noText;
			this.callbackYes = callbackYes;
			this.callbackNo = callbackNo;
			this.callbackCancel = callbackCancel;
		}

		public override void Hide (Island.UI.IStackable oneBefore, params System.Action[] callback)
		{
			base.Hide(oneBefore, callback);
			// The callbacks are cleared after the base hide, so a stale one cannot run on a later
			// click.
			callbackYes = null;
			callbackNo = null;
			callbackCancel = null;
		}

		protected void OnYes ()
		{
			if (callbackYes != null)
			{
				callbackYes();
			}
			// The callback runs before the pop, so it sees the popup still on the stack.
			BackStack.Pop(1);
		}

		protected void OnNo ()
		{
			if (callbackNo != null)
			{
				callbackNo();
			}
			BackStack.Pop(1);
		}

		protected void OnCancel ()
		{
			if (callbackCancel != null)
			{
				callbackCancel();
			}
			BackStack.Pop(1);
		}
	}
}
