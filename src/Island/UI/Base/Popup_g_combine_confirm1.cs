/*
 * Shows the confirmation step for asking members for help. Pressing send calls the owner's
 * sendHelpMember and then pops one screen off BackStack.
 */
using UnityEngine;
using Island.Base;
using Island.Model;
using Island.Master;

namespace Island.UI.Base
{
	public class Popup_g_combine_confirm1 : Popup
	{
		// refer from GridContentGroupCombine
		protected GridContentGroupCombine content;
		public GridContentGroupCombine Content { get { return content; } }

		protected UIButton SendButton;
		protected Island.Master.Recipe[] masters;

		protected override void Awake()
		{
			base.Awake();
			SendButton = cachedTransform.Find("Frame/btn_send").GetComponent<UIButton>();
			EventDelegate.Add(SendButton.onClick, () => { SendMember(); } );
		}

		protected void Update()
		{

		}

		/// <summary>
		/// Must be called before the send button is clicked, because SendMember uses content.
		/// </summary>
		public void Init(GridContentGroupCombine content)
		{
			this.content = content;
		}

		protected void SendMember(){
			content.sendHelpMember();
			BackStack.Pop(1);
		}
	}
}
