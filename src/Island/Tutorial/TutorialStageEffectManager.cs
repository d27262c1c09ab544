using System.Linq;
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Island.Master;
using Island.Quest;

namespace Island.Tutorial
{
	/// <summary>
	/// The stage effects of the tutorial quests: no fever or crisis screens, and a clear banner
	/// that shows Text for 3 s, then ends.
	/// </summary>
	public class TutorialStageEffectManager : StageEffectManager
	{
		public string Text { get; set; }

		protected override IEnumerator Start()
		{
			yield break;
		}

		public override IObservable<Unit> QuestClearAnimation(Mission mission)
		{
			return Observable.FromCoroutine<Unit>(observer => ClearBanner(observer));
		}

		IEnumerator ClearBanner(System.IObserver<Unit> observer)
		{
			if (missionComplete != null) {
				var label = missionComplete.GetComponentsInChildren<UILabel>(true).FirstOrDefault();
				if (label != null && Text != null) label.text = Text;
				missionComplete.SetActive(true);
			}
			yield return new WaitForSeconds(3f);
			if (missionComplete != null) missionComplete.SetActive(false);
			observer.OnNext(Unit.Default);
			observer.OnCompleted();
		}
	}
}
