using System.Linq;
using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.UI.QuestResult
{
	/// <summary>
	/// The result scene: after a clear, the room's ranking built from ClearedQuestData; its button leads on to the
	/// scene's guide scenario while that is unread (a tap turns its page, the last one ends it), then back to the camp,
	/// as the scene itself does with no clear.
	/// </summary>
	public class QuestResultManager : MonoBehaviour
	{
		public RankingResultBlock ranking;
		public GuideScenarioManager guide;

		System.Collections.IEnumerator Start()
		{
			yield return null;                      // the blocks have started (and hidden themselves)
			var cleared = GlobalObject.Instance.ClearedQuestData;
			if (cleared == null || cleared.user_list == null)
			{
				SceneManager.Instance.ChangeToBaseScene();
				yield break;
			}
			ranking.Init(cleared.user_list, User.Instance.user_info.user_id);
			ranking.OnButton.Take(1).Subscribe(_ => Guide()).AddTo(this);
			Fragments.Push(ranking);
		}

		void Guide()
		{
			// checkPage lists a scenario read to its end in GameManager.fGuideScenario.
			if (guide == null || guide.m_scenarioID == 0 || GameManager.fGuideScenario.Split(',').Contains(guide.m_scenarioID.ToString()))
			{
				SceneManager.Instance.ChangeToBaseScene();
				return;
			}
			guide.Init(guide.m_scenarioID);
			Fragments.Push(guide);
			guide.OnButton.Where(_ => guide.checkPage()).Take(1).Subscribe(_ => SceneManager.Instance.ChangeToBaseScene()).AddTo(this);
		}
	}
}
