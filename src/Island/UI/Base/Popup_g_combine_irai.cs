/*
 * Lets the player choose who to ask for help with a group combine. The friend button opens the
 * owner's friend confirmation panel, and the general button opens the general confirmation panel.
 * Each button logs its choice first. Init must supply the owner before either button is used.
 */
using UnityEngine;
using Island.Base;
using Island.Model;
using Island.Master;

namespace Island.UI.Base
{
	public class Popup_g_combine_irai : Popup
	{
		// refer from GridContentGroupCombine
		protected GridContentGroupCombine content;
		public GridContentGroupCombine Content { get { return content; } }

		protected UIButton ToGeneralButton;
		protected UIButton ToFriendButton;
		protected Island.Master.Recipe[] masters;


		protected override void Awake()
		{
			base.Awake();
			ToFriendButton = cachedTransform.Find("Frame/btn_tofriend").GetComponent<UIButton>();
			EventDelegate.Add(ToFriendButton.onClick, () => { CallSupportFriend(); } );

			ToGeneralButton = cachedTransform.Find("Frame/btn_togeneral").GetComponent<UIButton>();
			EventDelegate.Add(ToGeneralButton.onClick, () => { CallSupportGeneral(); } );
		}

		protected void Update()
		{

		}

		public void Init(GridContentGroupCombine content)
		{
			this.content = content;
		}

		protected void CallSupportFriend()
		{
			print("CallSupportFriend");
			content.PutConfirmPanelFriend();
		}
		
		protected void CallSupportGeneral()
		{
			print("CallSupportGeneral");
			content.PutConfirmPanelGeneral();
		}
	}
}
