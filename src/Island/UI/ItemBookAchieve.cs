/*
 * One row of the achievement list: SetData fills the goal title, reward text, button state and
 * progress marker from the strings and keys built by ItemBook.setAchieveData. Only a row with
 * status "1" enables its button; tapping it sends the stored keys to API.ReceiveCollectionReward
 * and, on success, credits the local user, plays a sound, shows a popup and switches the row to
 * its received look.
 */
using LitJson;
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

namespace Island.UI
{
	public class ItemBookAchieve : MonoBehaviour
	{
		protected Transform myTransform;
		protected GameObject myGameObject;

		protected UILabel title;
		protected UILabel reward;
		protected UIButton btn;
		protected UILabel btnLabel;
		protected UISprite btnSprite;
		protected GameObject markProgress;
		protected GameObject markPerfect;
		protected GameObject markComplete;
		protected UISprite markProgressGraph;
		protected UILabel markProgressValue;

		/// <summary>
		/// Reward and claim keys kept from SetData for GetReward.
		/// </summary>
		protected ResourcePair resourcePair;
		protected Dictionary<string,int> keys;

		protected CompositeDisposable disposables = new CompositeDisposable();

		private void Awake(){
			myGameObject = gameObject;
			myTransform = transform;

			title = myTransform.Find ("Frame/Label_title").GetComponent<UILabel>();
			reward = myTransform.Find ("Frame/Label_reward").GetComponent<UILabel>();
			btnLabel = myTransform.Find ("Frame/Label_btn").GetComponent<UILabel>();
			btn = myTransform.Find ("Frame/Button").GetComponent<UIButton>();
			btnSprite = myTransform.Find ("Frame/Button").GetComponent<UISprite>();
			markProgress = myTransform.Find ("Frame/Progress").gameObject;
			markProgressGraph = myTransform.Find ("Frame/Progress/Sprite").GetComponent<UISprite>();
			markProgressValue = myTransform.Find ("Frame/Progress/Value").GetComponent<UILabel>();
			markComplete = myTransform.Find ("Frame/ProgressComplete").gameObject;
			markPerfect = myTransform.Find ("Frame/PerfectMark").gameObject;

			// The button starts disabled; SetData enables it only for claimable rows.
			btn.enabled = false;
		}
		public void SetData(Dictionary<string,string> list, ResourcePair resourcePair, Dictionary<string,int> keys){
			this.resourcePair = resourcePair;
			this.keys = keys;

			// Reward text depends on amount: 3 gives "name×3", 1 gives the name alone, and 0 or
			// less clears the label entirely, prefix included.
			int amount = int.Parse(list["rewardAmount"]);
			title.text = String.Format("{0}アイテムを{1}コ集めよう！", list["category"], list["value"]);
			reward.text = "達成報酬：";
			if (amount >= 2) {
				reward.text += String.Format ("{0}×{1}", list ["rewardName"], list ["rewardAmount"]);
			}else if (amount == 1) {
				reward.text += list["rewardName"];
			} else {
				reward.text = string.Empty;
			}

			// Status "1" is the only state that enables the button and subscribes the click; "2"
			// also sets the received flag passed to SetProgress, and any unknown status shows an
			// empty label.
			if (list ["status"] == "0") {
				btnLabel.text = "未達成";
				btnSprite.spriteName = "icon_VD_not_achieved";
			} else if (list ["status"] == "1") {
				btnLabel.text = "受け取る";
				btnSprite.spriteName = "icon_VD_clear";
				btn.enabled = true;

				btn.AsClickObservable ().Subscribe(_ => TapBtn()).AddTo(disposables);
			} else if (list ["status"] == "2") {
				btnLabel.text = "達成済み";
				btnSprite.spriteName = "icon_VD_achieved";
			} else {
				btnLabel.text = string.Empty;
				btnSprite.spriteName = "icon_VD_achieved";
			}

			SetProgress (int.Parse (list ["value"]), int.Parse(list["currentNum"]), list ["status"] == "2");
		}
		/// <summary>
		/// Shows exactly one marker: with all 10 and current 4 the progress marker shows 6
		/// remaining and a fill of 0.4; once current reaches all, the perfect mark shows if
		/// received, otherwise the complete mark. all of 0 with a non-negative current takes the
		/// reached branch, so no division happens.
		/// </summary>
		private void SetProgress(int all, int current, bool isReceived){
			markProgress.SetActive (false);
			markComplete.SetActive (false);
			markPerfect.SetActive (false);
			if (current >= all) {
				if (isReceived) {
					markPerfect.SetActive (true);
				} else {
					markComplete.SetActive (true);
				}
			} else {
				markProgress.SetActive (true);
				markProgressValue.text = (all - current).ToString();
				float value = (float)current / (float)all;
				markProgressGraph.fillAmount = value;
			}
		}
		protected void TapBtn(){
			GetReward();

		}
		protected void GetReward(){
			Loading.Instance.Show ();
			var request = API.ReceiveCollectionReward(keys["category1"], keys["category2"], keys["value"]);
			// Finally hides the loading overlay whether the request succeeds or fails; the result
			// handler runs only on success.
			request.Finally(()=> Loading.Instance.Hide())
				.Subscribe(
					(r) => {
						string resourceName = resourcePair.GetName();
						switch (resourcePair.resource_type) {
						case ResourceType.Diamond: 
							SoundManager.Instance.PlaySE ("Sounds/Common/SE/26");
							// Diamond and coin rewards are added to the local user balance here;
							// facility and item rewards only play a sound.
							Singleton<Island.Model.User>.Instance.AddDiamond(resourcePair.amount);
							resourceName = "ダイヤ"; 
							break;
						case ResourceType.Coin: 
							SoundManager.Instance.PlaySE ("Sounds/Common/SE/24");
							Singleton<Island.Model.User>.Instance.AddCoin(resourcePair.amount);
							resourceName = "コイン"; 
							break;
						case ResourceType.Facility: 
							SoundManager.Instance.PlaySE ("Sounds/Common/SE/1");
							break;
						case ResourceType.Item: 
							SoundManager.Instance.PlaySE ("Sounds/Common/SE/1");
							break;
						}

						string str;
						// Coin messages use their own format without resourceName.
						if (resourcePair.resource_type == ResourceType.Coin) {
							str = String.Format ("{0}コインを受け取りました", resourcePair.amount.ToString());
						} else {
							str = String.Format ("{0}を{1}コ受け取りました", resourceName, resourcePair.amount.ToString());
						}
						IconPopup.Create()
							.SetTitle("達成報酬")
							.SetContent(str, resourcePair)
							.PushTo(true);

						// After a successful claim the row gets the label and sprite SetData uses
						// for status "2", the button is disabled, and the perfect mark replaces
						// the complete mark.
						btnLabel.text = "達成済み";
						btnSprite.spriteName = "icon_VD_achieved";
						btn.enabled = false;

						markComplete.SetActive(false);
						markPerfect.SetActive(true);
					}
				);
		}
	}
}
