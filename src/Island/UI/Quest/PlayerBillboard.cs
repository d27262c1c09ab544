/*
 * Name tag over a networked player. Awake finds the Player by owner ID, binds the UIBillboard to
 * it and reads the name from the player's "user_info" custom property. ShowTalk and
 * ShowRemainingTime update the local display. When the view is owned locally, they also send the
 * same call through RemoteInvoke to every other player in the room, so remote copies match.
 * ShowAttackResult turns on one of three rating indicators, and CurrentTile reads through to the
 * player.
 */
using UnityEngine;
using System.Collections;
using Island.Quest;
using Island.Model;
using Island.Model.Quest;
using System.Linq;

namespace Island.UI.Quest
{
	public class PlayerBillboard : NetworkObject
	{
		public const int FONT_SIZE_DEFAULT = 30;

		protected UILabel label;
		protected UISprite tension;
		protected UISprite talk;
		protected UILabel remainingTime;
		protected GameObject good, great, excellent;

		protected UIBillboard billboard;

		protected Player player;


		public override QuestMapTile CurrentTile {
			get { return this.player.CurrentTile; }
			// Assignments are ignored, since the tile always comes from the player.
			set { }
		}

		protected override void Awake()
		{
			base.Awake ();
			
			billboard = GetComponent<UIBillboard>();

			label = this.myTransform.Find("Container/Name").GetComponent<UILabel>();
			tension = this.myTransform.Find("Container/Tension").GetComponent<UISprite>();
			talk = this.myTransform.Find("Container/Talk").GetComponent<UISprite>();
			remainingTime = this.myTransform.Find("Container/RemainingTime").GetComponent<UILabel>();
			great = this.myTransform.Find("Container/disp_great").gameObject;
			good = this.myTransform.Find("Container/disp_good").gameObject;
			excellent = this.myTransform.Find("Container/disp_excellent").gameObject;

			billboard.yOffset = 1.2f;

			this.talk.enabled = false;
			
			// The local player's own tension sprite is hidden.
			if(photonView.isMine){
				this.tension.enabled = false;
			}

			// If no Player is registered for this owner, the code only logs, and the billboard is
			// neither bound nor named.
			if(Player.Players.ContainsKey(owner.ID)){
				this.player = Player.Players[owner.ID];

				billboard.SetTarget(player);

				var userInfo = new UserInfo((ExitGames.Client.Photon.Hashtable)this.player.PhotonPlayer.customProperties["user_info"]);

				this.ShowName(userInfo.name);
			} else {
				Debug.Log ("プレイヤーが見つかりません");
			}
		}

		protected void ShowName(string text){
			this.label.text = text;
		}

		public void ShowTalk (int during)
		{
			this.talk.enabled = true;
			// A duration of 0 or less leaves the talk icon shown until something else hides it.
			if (0 < during) {
				StartCoroutine (this.HideTalkDelay (during));
			}
			if (photonView.isMine) {
				// The owner is excluded, and receivers are not owners, so the forwarded call is
				// not sent again.
				var targets = PhotonNetwork.playerList.Where (p => p.ID != photonView.ownerId).ToArray();
				RemoteInvoke ("ShowTalk", targets, during);
			}
		}

		IEnumerator HideTalkDelay(int sec){
			yield return new WaitForSeconds(sec);

			this.talk.enabled = false;
		}

		public void ShowRemainingTime (string remaining)
		{
			this.remainingTime.text = remaining;

			if (photonView.isMine) {
				var targets = PhotonNetwork.playerList.Where (p => p.ID != photonView.ownerId).ToArray();
				RemoteInvoke ("ShowRemainingTime", targets, remaining);
			}
		}
		
		public void ShowAttackResult (AttackResult attackResult)
		{
			// Other hit types show nothing, and indicators are never turned off here.
			switch (attackResult.hit_type) {
			case AttackHitType.Hit:
				good.SetActive (true);
				break;
			case AttackHitType.Critical:
				great.SetActive (true);
				break;
			case AttackHitType.Excellent:
				excellent.SetActive (true);
				break;
			}
		}
	}
}
