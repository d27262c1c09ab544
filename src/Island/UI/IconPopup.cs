/*
 * Popup that shows a text label beside a resource icon; Awake caches both child nodes, and
 * SetContent fills them and returns the popup for chaining.
 */
using UnityEngine;

namespace Island.UI
{
	public class IconPopup : PopupContent<IconPopup>
	{
		protected UILabel label;
		protected Transform iconTransform;

		public static IconPopup Create()
		{
			return CreateInstance<IconPopup>("Prefabs/NewUI/Common/IconPopup");
		}
			
		protected override void Awake ()
		{
			base.Awake ();

			label = myTransform.Find ("Frame/Label").GetComponent<UILabel> ();
			iconTransform = myTransform.Find ("Frame/Icon");
		}
			
		public IconPopup SetContent(string text, ResourcePair r_pair)
		{
			label.text = text;

			// The new icon is parented under the cached Frame/Icon node.
			ResourceIcon icon = ResourceIcon.Create (iconTransform, true, true, true);
			icon.Render (r_pair);

			return this;
		}

	}

}
