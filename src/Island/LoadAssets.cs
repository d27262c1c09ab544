using System.Collections;
using LitJson;
using UniRx;
using UnityEngine;

namespace Island
{
	/// <summary>
	/// Downloads what the game needs before the title: asks Asset/index where the master data is,
	/// downloads it, then opens the title once nothing (such as an intro movie) holds it back.
	/// </summary>
	public class LoadAssets : MonoBehaviour
	{
		/// <summary>
		/// True once the download has finished.
		/// </summary>
		protected bool finishRead;

		/// <summary>
		/// While true the title waits even after the download.
		/// </summary>
		protected bool waitMovie;

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
			StartCoroutine(Load());
		}

		IEnumerator Load()
		{
			if (GlobalObject.Instance.ForceCacheClear) {
				Pool.ClearTempCacheAll();
				Pool.commonCache.Clear();
				GlobalObject.Instance.ForceCacheClear = false;
			}

			JsonData asset = null;
			API.Asset().Subscribe(r => asset = r.GetJson());
			while (asset == null) yield return null;

			Master.DB.Key = (string)asset["m"]["k"];
			yield return StartCoroutine(Master.DB.Download((string)asset["m"]["u"]));

			finishRead = true;
			PlayerPrefs.SetInt(GameManager.InstalledKey, 1);
			PlayerPrefs.Save();

			while (waitMovie) yield return null;
			SceneManager.Instance.ChangeToTopScene();
		}
	}
}
