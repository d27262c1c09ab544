/*
 * Title plate that plays Show and Hide one after another instead of at once. Both calls only
 * enqueue a coroutine, and the endless Start loop takes the oldest queued task and waits for it
 * before checking again the next frame. The back button plays a sound and, unless OnClickBackPrev
 * is false, steps RegisterManager back before the base handling.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using UniRx;
using DG.Tweening;

namespace Island.UI.Register {
	public class RegisterTitlePlate : TitlePlate {
		Island.Register.RegisterManager registerManager;
		public bool OnClickBackPrev = true;
		protected List<IEnumerator> tasks = new List<IEnumerator>();

		protected override void Awake () {
			base.Awake();
			registerManager = FindObjectOfType<Island.Register.RegisterManager>();
		}

		protected IEnumerator Start() {
			while(true) {
				if(0 < tasks.Count) {
					// Oldest task first; tasks queued while one runs wait their turn.
					var task = tasks.First();
					tasks.Remove(task);
					yield return StartCoroutine(task);
				}
				yield return null;
			}
		}

		public override void Show(string _title, string backButtonLabel = "戻る") {
			tasks.Add(ShowCoroutine(_title, backButtonLabel));
		}

		protected IEnumerator ShowCoroutine(string _title, string backButtonLabel) {
			title.text = _title;
			this.backButtonLabel.text = backButtonLabel;
			// Slides the container to the origin with an InCubic ease over 0.5 s.
			yield return container.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.InCubic);
		}

		public override void Hide () {
			tasks.Add(HideCoroutine());
		}

		protected IEnumerator HideCoroutine() {
			title.text = null;
			// Slides off 640 units to the left, and this task ends only when the tween completes.
			yield return container.DOLocalMove(Vector3.left * 640, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();
		}

		protected override void OnClickBack () {
			SoundManager.Instance.PlaySE("Sounds/Common/SE/4");
			if(OnClickBackPrev) registerManager.Prev();
			base.OnClickBack ();
		}
	}
}
