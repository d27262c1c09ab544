/*
 * A single radial indicator for long taps. Instance lazily instantiates the prefab under the UI
 * camera, and Awake stores the instance. Show places it and fills the sprite from 0 to 1 over the
 * given duration; Hide cancels the fill and deactivates the object.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Island.UI
{
	public class LongTapNotify : MyMonoBehaviour
	{
		private static LongTapNotify instance;

		public static LongTapNotify Instance
		{
			get
			{
				// instance is set in the prefab's Awake, so it is available once Instantiate
				// returns.
				if (instance == null)
				{
					var go = Util.Instantiate("Prefabs/NewUI/Common/LongTapNotify");
					go.transform.parent = GameObject.Find("UI Root/Camera").transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;
				}

				return instance;
			}
		}

		protected UISprite sprite;
		protected IDisposable disposable;

		protected override void Awake()
		{
			base.Awake();
			instance = this;
			sprite = cachedTransform.Find("Sprite").GetComponent<UISprite>();
		}

		public virtual void Show(Vector3 position, float duration)
		{
			// Cancels any running fill so two Show calls never drive the sprite at once.
			Hide();
			sprite.fillAmount = 0F;
			myGameObject.SetActive(true);

			// fillAmount is elapsed / duration, e.g. duration 1.0 at 0.5 s gives 0.5; the stream
			// stops once elapsed passes duration.
			disposable = Util.ElapsedStream()
				.TakeWhile(elapsed => elapsed <= duration)
				.Subscribe(elapsed => sprite.fillAmount = elapsed / duration);

			cachedTransform.position = position;
		}

		public virtual void Hide()
		{
			if (disposable != null)
			{
				disposable.Dispose();
				disposable = null;
			}

			myGameObject.SetActive(false);
		}

		protected void OnDestroy()
		{
			if (disposable != null)
			{
				disposable.Dispose();
			}

			instance = null;
		}
	}
}
