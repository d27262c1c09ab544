/*
 * Caches the scene's Grid component once in Start; the user experience change handler takes the
 * change info and an optional world position.
 */
using Island.Base;
using Island.Model;
using Island.Tutorial;
using UnityEngine;

namespace Island
{
	/// <summary>
	/// ゲーム通報発生の際から呼ばれるメソッドの定義
	/// </summary>
	public class AchievementObserver : MonoBehaviour
	{
		//ペットのベースとなるオブジェクトがある場所
		private Grid grid;

		void Start()
		{
			grid = GameObject.FindObjectOfType<Grid>();
		}

		void OnUserExpChange(User.ExpInfo info, Vector3? position)
		{
		}
	}
}
