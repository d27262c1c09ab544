/*
 * Floats an HP bar, a combo counter and rank stars over a gather target. SetTarget takes a
 * GatherObjectModel from the target and draws its starting values at once. LateUpdate then eases
 * the bar toward hp/max_hp and enlarges the combo counter whenever the combo value changes. Attack
 * results arrive two ways: ShowAttackResult applies one locally and broadcasts it with
 * NetworkManager.RaiseEvent, and the Awake subscription applies incoming ShowAttackResult events.
 * Both paths end in ReceiveShowAttackResult. The static Instance points at the most recently
 * awakened billboard and is cleared on destroy.
 */
using UnityEngine;
using System;
using System.Linq;
using Island.Quest;
using Island.Model.Quest;
using UniRx;

namespace Island.UI.Quest
{
	public class GatherObjectBillboard : UIBillboard
	{
		private static GatherObjectBillboard instance;
		public static GatherObjectBillboard Instance {
			get { return instance; }
		}

		protected GameObject combo;
		protected Transform comboTransform;
		protected UILabel comboText;
		protected UILabel comboCount;
		protected UISprite hp;
		protected UILabel rankLabel;
		protected GameObject[] rankStars;

		protected IGatherObject gatherObject;
		protected GatherObjectModel model;
		/// <summary>
		/// Combo value seen on the previous frame, so a change can be detected and the enlarge
		/// animation restarted.
		/// </summary>
		protected int previous_combo;
		protected IDisposable disposable;

		protected override void Awake()
		{
			instance = this;
			base.Awake();

			combo = cachedTransform.Find("Container/Combo").gameObject;
			comboTransform = combo.transform;
			comboText = cachedTransform.Find("Container/Combo/ComboText").GetComponent<UILabel>();
			comboCount = cachedTransform.Find("Container/Combo/ComboCount").GetComponent<UILabel>();
			hp = cachedTransform.Find("Container/Hp/Sprite").GetComponent<UISprite>();
			rankLabel = cachedTransform.Find("Container/Rank/Label").GetComponent<UILabel>();
			// Stars are the children named "0" to "4" under Container/Rank.
			rankStars = Enumerable.Range(0, 5).Select(i => cachedTransform.Find("Container/Rank/" + i)).Select(t => t.gameObject).ToArray();

			// Kept so OnDestroy can end the subscription to network events.
			disposable = NetworkManager.StatusErrorIgnored
				.Where(r => r.eventCode == CustomEventCode.ShowAttackResult)
				.Select(r => new AttackResult(r.GetHash()))
				.Subscribe(ReceiveShowAttackResult);
		}

		public override void SetTarget(IObjectBase target)
		{
			base.SetTarget(target);

			gatherObject = target as IGatherObject;
			// Lifts the billboard one unit above the target point, or resets it to 0 when the
			// target is cleared.
			yOffset = target != null ? target.TargetPoint.Position.y + 1 : 0;

			if(gatherObject != null){
				model = new GatherObjectModel(gatherObject.Model);
				// A max_hp of 0 shows a full bar instead of dividing by zero; for example, hp 30
				// of max_hp 120 gives 0.25.
				var fillAmount = model.max_hp != 0 ? (float)model.hp.Value / model.max_hp : 1;
				hp.fillAmount = fillAmount;
				combo.SetActive(model.combo.Value != 0);
				comboCount.text = model.combo.Value.ToString();
				previous_combo = model.combo.Value;
				rankLabel.text = model.rank.ToString();
				// For example, rank 3 turns on stars 0, 1 and 2 and turns off stars 3 and 4.
				rankStars.Do((go, i) => { go.SetActive(i < model.rank); });
			} else {
				model = null;
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			if(!isShow) return;

			var fillAmount = (float)model.hp.Value / model.max_hp;
			// The factor deltaTime*8 moves the bar about 13% of the remaining gap per frame at 60
			// fps, so HP changes slide instead of jumping.
			hp.fillAmount = Mathf.Lerp(hp.fillAmount, fillAmount, Time.deltaTime * 8);

			combo.SetActive(model.combo.Value != 0);
			if(model.combo.Value != 0 && previous_combo != model.combo.Value){
				// A new non-zero combo pops the counter to 1.8 times its size, and the Slerp below
				// shrinks it back to 1.
				comboTransform.localScale = Vector3.one * 1.8f;
				comboCount.text = model.combo.Value.ToString();
			}
			if(model.combo.Value != 0){
				comboTransform.localScale = Vector3.Slerp(comboTransform.localScale, Vector3.one, Time.deltaTime * 8);
			}
			previous_combo = model.combo.Value;
		}

		public void ShowAttackResult(AttackResult result){
			ReceiveShowAttackResult(result);
			NetworkManager.RaiseEvent(CustomEventCode.ShowAttackResult, result.ToHash(), true, new RaiseEventOptions());
		}

		protected void ReceiveShowAttackResult(AttackResult result){
			// Results that arrive while no gather target is set are dropped.
			if(model != null){
				model.Update(result);
			}
		}

		protected void OnDestroy(){
			disposable.Dispose();

			instance = null;
		}
	}
}
