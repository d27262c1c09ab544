using System;
using System.Collections;
using UnityEngine;

namespace Island
{
	/// <summary>
	/// A scene-independent host for coroutines of plain classes; created on first use and kept
	/// across scene loads.
	/// </summary>
	public class SingletonMonobehaviour : MonoBehaviour
	{
		static SingletonMonobehaviour instance;

		public static SingletonMonobehaviour Instance
		{
			get
			{
				if (instance == null) {
					var go = new GameObject("SingletonMonobehaviour");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<SingletonMonobehaviour>();
				}
				return instance;
			}
		}

		/// <summary>
		/// Calls func once duration seconds have passed.
		/// </summary>
		public void WaitForAWhile(float duration, Action func)
		{
			StartCoroutine(Wait(duration, func));
		}

		IEnumerator Wait(float duration, Action func)
		{
			yield return new WaitForSeconds(duration);
			if (func != null) func();
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
