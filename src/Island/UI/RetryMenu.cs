/*
 * Full-screen retry overlay created from the "Prefabs/UI/RetryMenu" prefab with a RequestObject.
 * Awake attaches it under the UI camera and stretches it over the UI root, and a button click
 * swaps the button for a loading indicator. OnCompleted and OnError both destroy the overlay.
 */
using UnityEngine;
using System;

namespace Island.UI {
	public class RetryMenu : MonoBehaviour {
		RequestObject request;

		Transform myTransform;
		UIButton button;
		GameObject loading;

		public static RetryMenu Create(RequestObject request) {
			var go = Util.Instantiate ("Prefabs/UI/RetryMenu");
			var script = go.GetComponent<RetryMenu>();
			script.request = request;
			return script;
		}

		void Awake () {
			myTransform = transform;
			myTransform.parent = GameObject.Find("UI Root/Camera").transform;
			myTransform.localPosition = Vector3.zero;
			myTransform.localScale = Vector3.one;
			button = myTransform.Find("Button").GetComponent<UIButton>();
			loading = myTransform.Find("Loading").gameObject;
			var stretch = GetComponent<UIStretch>();
			// The stretch container is the parent of "UI Root/Camera", which is the UI root.
			stretch.container = myTransform.parent.parent.gameObject;
			loading.SetActive(false);
			EventDelegate.Add(button.onClick, OnButtonClick);
		}

		void OnButtonClick() {
			loading.SetActive(true);
			button.gameObject.SetActive(false);
		}

		void OnCompleted() {
			Destroy(gameObject);
		}

		void OnError(Exception e) {
			Destroy(gameObject);
		}
	}
}
