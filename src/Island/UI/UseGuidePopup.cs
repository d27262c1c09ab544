/*
 * Popup with a message, positive and negative buttons, and a guide button, each button running a
 * callback set through a chained setter. Awake caches the child labels and buttons and wires the
 * positive and negative clicks to OnPositive and OnNegative, so the setters must be called after
 * Awake. The guide label is a public field rather than being looked up in Awake.
 */
using UnityEngine;

namespace Island.UI
{
	public class UseGuidePopup : PopupContent<UseGuidePopup>
	{
		public UILabel lbGuideButton;

		protected UILabel label;
		protected UILabel negativeLabel;
		protected UILabel positiveLabel;

		protected System.Action onGuide;
		protected System.Action onPositive;
		protected System.Action onNegative;
		protected UIButton positiveButton;
		protected UIButton negativeButton;

		public static UseGuidePopup Create()
		{
			return CreateInstance<UseGuidePopup>("Prefabs/NewUI/Common/UseGuidePopup");
		}

		protected override void Awake ()
		{
			base.Awake ();

			// Logs which lookup is missing, to help diagnose a prefab without the expected Label
			// child.
			if (myTransform == null) {
				
				Debug.Log("myTransform is null");

			} else if (myTransform.Find ("Label") == null) {

				Debug.Log(gameObject.name + "::not found label");

			}

			label = myTransform.Find ("Label").GetComponent<UILabel> ();
			positiveButton = myTransform.Find ("Positive").GetComponent<UIButton> ();
			negativeButton = myTransform.Find ("Negative").GetComponent<UIButton> ();

			negativeLabel = myTransform.Find ("Negative/Label").GetComponent<UILabel> ();
			positiveLabel = myTransform.Find ("Positive/Label").GetComponent<UILabel> ();

			// Clicks go through these methods, so the callback fields are read at click time and
			// callbacks set later by the setters still take effect.
			EventDelegate.Add (positiveButton.onClick, OnPositive);
			EventDelegate.Add (negativeButton.onClick, OnNegative);
		}

		public UseGuidePopup SetText(string text)
		{
			label.text = text;
			return this;
		}

		public UseGuidePopup SetGuide(string label, System.Action onG)
		{
			onGuide = onG;
			lbGuideButton.text = label;
			return this;
		}

		public UseGuidePopup SetPositiveG(string label, System.Action onG)
		{
			onPositive = onG;
			positiveLabel.text = label;

			return this;
		}

		public UseGuidePopup SetNegativeG(string label, System.Action onG)
		{
			onNegative = onG;
			negativeLabel.text = label;

			return this;
		}

		public void OnGuide()
		{
			onGuide.Call();
		}

		public void OnPositive()
		{
			onPositive.Call();
		}

		public void OnNegative()
		{
			onNegative.Call();
		}

		protected override void OnDestroy ()
		{
			onGuide = null;
		}
	}

}
