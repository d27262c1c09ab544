/*
 * Drives an accident popup built from four child panels. Show displays a warning and, after five
 * seconds, a detail panel with the model's title, description and solution, then waits for a mouse
 * release. Success lists reward items and waits for a release. Each runs as a coroutine wrapped in
 * an observable that emits the model once and completes after its panels close and a half-second
 * pause. The BoxCollider is enabled only while a popup is shown.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using UniRx;

namespace Island.UI
{
	public class Accident : MonoBehaviour {
		private GameObject myGameObject;
		private Transform myTransform;
		private BoxCollider boxCollider;
		private GameObject warning;
		private GameObject detail;
		private GameObject success;
		private GameObject failue;

		private UILabel titleTop;
		private UILabel titleBottom;
		private UILabel solution;
		private UILabel successMessage;
		private UILabel failueMessage;

		private Model.Accident model;

		/// <summary>
		/// Resolves the panels and labels by fixed child paths and starts with the collider
		/// disabled.
		/// </summary>
		void Awake() {
			myGameObject = gameObject;
			myTransform = transform;
			boxCollider = GetComponent<BoxCollider>();
			warning = myTransform.Find("accident_1").gameObject;
			detail = myTransform.Find("accident_2").gameObject;
			success = myTransform.Find("accident_3").gameObject;
			failue = myTransform.Find("accident_4").gameObject;
			titleTop = detail.transform.Find("obi_top/warning/Label").GetComponent<UILabel>();
			titleBottom = detail.transform.Find("obi_btm/warning/Label").GetComponent<UILabel>();
			solution = detail.transform.Find("Label_text").GetComponent<UILabel>();
			successMessage = success.transform.Find("Label").GetComponent<UILabel>();
			failueMessage = failue.transform.Find("Label").GetComponent<UILabel>();
			boxCollider.enabled = false;
		}

		public IObservable<Model.Accident> Show(Island.Model.Accident model) {
			this.model = model;

			// FromCoroutine runs nothing until the result is subscribed; the model is stored first
			// so the coroutine can read it then.
			return Observable.FromCoroutine<Model.Accident>(observer => ShowCoroutine(observer));
		}

		private IEnumerator ShowCoroutine(IObserver<Model.Accident> observer) {
			yield return new WaitForEndOfFrame();

			boxCollider.enabled = true;
			titleTop.text = model.title;
			titleBottom.text = model.title;
			solution.text = string.Format("{0}\n{1}", model.description, model.solution);

			warning.SetActive(true);
			Debug.Log ("aaa");
			yield return new WaitForSeconds(5); // 5秒待つ

			detail.SetActive(true);

			// Polls once per frame for a left-button release anywhere on screen, not only on this
			// popup.
			while (true) {
				if (Input.GetMouseButtonUp(0)) {//クリック判定
					break;
				}

				yield return null;
			}

			detail.SetActive(false);
			warning.SetActive(false);

			yield return new WaitForSeconds(0.5f);

			// The collider stays enabled through the half-second pause and is released just before
			// the model is emitted.
			boxCollider.enabled = false;

			observer.OnNext(model);
			observer.OnCompleted();
		}

		//達成完了表示
		public IObservable<Model.Accident> Success(Island.Model.Accident model) {
			this.model = model;

			return Observable.FromCoroutine<Model.Accident>(observer => SuccessCoroutine(observer));
		}

		private IEnumerator SuccessCoroutine(IObserver<Model.Accident> observer) {
			yield return new WaitForEndOfFrame();

			boxCollider.enabled = true;

			// Each reward becomes name×amount; an item named Wood with amount 3 gives "Wood×3".
			// Entries are joined with ", ", and ToArray forces the lazy lookups there.
			var itemStrings = model.result.item_list.Select(i => {
				var item = Master.Item.Get(i.item_id);
				return string.Format("{0}×{1}", item.name, i.amount);
			});

			successMessage.text = string.Format("クリア報酬として\n「{0}」\nを手に入れました！", string.Join(", ", itemStrings.ToArray()));
			success.SetActive(true);

			while (true) {
				if (Input.GetMouseButtonUp(0)) {
					break;
				}

				yield return null;
			}

			success.SetActive(false);

			yield return new WaitForSeconds(0.5f);

			boxCollider.enabled = false;

			observer.OnNext(model);
			observer.OnCompleted();
		}
	}
}
