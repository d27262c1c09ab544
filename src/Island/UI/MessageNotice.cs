using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// A one-line message shown over the screen for a few seconds. The scene's notice is used, or
	/// one is made from its prefab (a bare one when there is none).
	/// </summary>
	public class MessageNotice : MonoBehaviour
	{
		const float ShowSeconds = 2.5f;

		static MessageNotice instance;

		public static MessageNotice Instance
		{
			get
			{
				if (instance == null) instance = FindObjectOfType<MessageNotice>();
				if (instance == null) {
					var prefab = Pool.Load<GameObject>("Prefabs/NewUI/Common/MessageNotice");
					var go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject("MessageNotice");
					instance = go.GetComponent<MessageNotice>() ?? go.AddComponent<MessageNotice>();
				}
				return instance;
			}
		}

		UILabel label;
		IDisposable hiding;
		readonly Queue<string> waiting = new Queue<string>();

		void Awake()
		{
			instance = this;
			label = GetComponentInChildren<UILabel>();
		}

		/// <summary>
		/// Shows text for a while, after the messages still waiting to be read.
		/// </summary>
		public void Show(string text)
		{
			Debug.Log("MessageNotice: " + text);
			if (hiding != null) { waiting.Enqueue(text); return; }
			if (label != null) label.text = text;
			gameObject.SetActive(true);
			hiding = Observable.Timer(TimeSpan.FromSeconds(ShowSeconds)).Subscribe(_ => {
				hiding = null;
				if (this == null) return;
				gameObject.SetActive(false);
				if (waiting.Count > 0) Show(waiting.Dequeue());
			});
		}

		void OnDestroy()
		{
			if (hiding != null) hiding.Dispose();
			if (instance == this) instance = null;
		}
	}
}
