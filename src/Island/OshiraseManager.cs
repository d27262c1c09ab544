/*
 * Shows and hides a web view that loads a fixed page on Start. OnShow and OnHide are raised only
 * when the visible state actually changes, and a "hide" message from the page closes the view.
 */
using UnityEngine;

namespace Island
{
		public class OshiraseManager : MonoBehaviour {
		public System.Action OnShow;
		public System.Action OnHide;

		//webViewObject
		WebViewObject webView;

		//お知らせの表示状態
		bool isShow = false;

		void Awake () {
			webView = GetComponent<WebViewObject> ();
		}

		void Start () {
			
			webView.Init (OnReceiveMessage);

			//指定のURLを読み込む
			webView.LoadURL ("http://info.example/Information/index");
		}
		
		public void Show () {
			if (isShow)	//表示中なら何もしない
				return;
			
			isShow = true;
			webView.SetVisibility (true);
			
			if (OnShow != null)
				OnShow ();
		}
		
		public void Hide() {
			if (!isShow)	//隠れている場合は何もしない
				return;

			webView.SetVisibility (false);
			isShow = false;
			
			if (OnHide != null)
				OnHide ();
		}
		
		void OnReceiveMessage(string msg)
		{
			Debug.Log ("OnReceiveMessage: " + msg);
			
			// Any message other than "hide" is only logged.
			switch (msg) {
			case "hide":
				Hide ();
				break;
			}
		}

		void OnDestroy () {
			OnShow = OnHide = null;
		}
	}



}
