using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Island.Model;
using LitJson;
using UniRx;
using UnityEngine;

namespace Island
{
	/// <summary>
	/// Downloads what the game needs before the title: asks Asset/index where the master data and
	/// the asset bundles are, downloads the master data, takes the bundle list and caches the
	/// bundles' assets listed for the start, then opens the title once nothing (such as an intro
	/// movie) holds it back.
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

			yield return StartCoroutine(Download());

			finishRead = true;
			PlayerPrefs.SetInt(GameManager.InstalledKey, 1);
			PlayerPrefs.Save();

			while (waitMovie) yield return null;
			SceneManager.Instance.ChangeToTopScene();
		}

		public static IEnumerator Download()
		{
			JsonData asset = null;
			API.Asset().Subscribe(r => asset = r.GetJson());
			while (asset == null) yield return null;

			Master.DB.Key = (string)asset["m"]["k"];
			yield return Master.DB.Download((string)asset["m"]["u"]);

			Pool.AssetBundles = JsonMapper.ToObject<List<Island.Model.AssetBundle>>(asset["a"].ToJson());
			Pool.AssetPathInfos = JsonMapper.ToObject<List<AssetPathInfo>>(asset["p"].ToJson());
			foreach (var info in Pool.AssetPathInfos)
				yield return Pool.CreateCommonCacheFromBundleCoroutine(Pool.AssetBundles.Single(m => m.name == info.name));
		}
	}
}
