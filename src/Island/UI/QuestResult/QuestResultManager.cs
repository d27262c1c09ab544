using System.Linq;
using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.UI.QuestResult
{
	/// <summary>
	/// The result scene: after a clear, the room's ranking built from ClearedQuestData; its button leads on to the
	/// scene's guide scenario while that is unread (a tap turns its page, the last one ends it), then back to the camp,
	/// as the scene itself does with no clear; after a first clear of a mission with a clear movie, to that movie first.
	/// </summary>
	public class QuestResultManager : MonoBehaviour
	{
		public RankingResultBlock ranking;
		public GuideScenarioManager guide;

		// The missions MovieSelector has a clear movie for.
		static readonly int[] movies = { 29, 64, 101, 131, 162, 195, 1008 };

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
				Leave();
				return;
			}
			guide.Init(guide.m_scenarioID);
			Fragments.Push(guide);
			guide.OnButton.Where(_ => guide.checkPage()).Take(1).Subscribe(_ => Leave()).AddTo(this);
		}

		void Leave()
		{
			// ClearedQuestMissionId is set only on a first clear.
			if (movies.Contains(GlobalObject.Instance.ClearedQuestMissionId))
				SceneManager.Instance.ChangeToClearMovieScene();
			else
				SceneManager.Instance.ChangeToBaseScene();
		}
	}
}
