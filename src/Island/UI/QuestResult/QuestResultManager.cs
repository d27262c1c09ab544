using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.UI.QuestResult
{
	/// <summary>
	/// The result scene: after a clear, the room's ranking built from ClearedQuestData; its button (or, with no
	/// clear, the scene itself) leads back to the camp.
	/// </summary>
	public class QuestResultManager : MonoBehaviour
	{
		public RankingResultBlock ranking;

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
			ranking.OnButton.Take(1).Subscribe(_ => SceneManager.Instance.ChangeToBaseScene()).AddTo(this);
			Fragments.Push(ranking);
		}
	}
}
