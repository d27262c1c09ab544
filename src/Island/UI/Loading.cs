using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// The waiting overlay shown while a request runs. The scene's overlay is used, or one is made
	/// from its prefab (a bare one when there is none).
	/// </summary>
	public class Loading : MonoBehaviour
	{
		static Loading instance;

		public static Loading Instance
		{
			get
			{
				if (instance == null) instance = FindObjectOfType<Loading>();
				if (instance == null) {
					var prefab = Pool.Load<GameObject>("Prefabs/NewUI/Common/Loading");
					var go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject("Loading");
					instance = go.GetComponent<Loading>() ?? go.AddComponent<Loading>();
				}
				return instance;
			}
		}

		void Awake()
		{
			instance = this;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
