/*
 * Popup showing a single text label; Awake caches the Label child and SetText writes it, returning
 * the popup so calls can chain after Create.
 */
using UnityEngine;

namespace Island.UI
{
	public class TextPopup : PopupContent<TextPopup>
	{
		protected UILabel label;

		public static TextPopup Create()
		{
			return CreateInstance<TextPopup>("Prefabs/NewUI/Common/TextPopup");
		}
			
		protected override void Awake ()
		{
			base.Awake ();

			label = myTransform.Find ("Label").GetComponent<UILabel> ();
		}
			
		public TextPopup SetText(string text)
		{
			label.text = text;
			return this;
		}

	}

}
