using System;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// The in-app browser shared by the web pages of the menus: one WebViewObject, made on first use. The
	/// page talks back with messages "pop", "openURL:&lt;url&gt;", "getUserAgent" and "line:&lt;text&gt;".
	/// </summary>
	public class WebView : MonoBehaviour
	{
		static WebView instance;
		WebViewObject webView;
		readonly Subject<Unit> onPop = new Subject<Unit>();
		readonly Subject<string> onOpenURL = new Subject<string>();
		readonly Subject<Unit> onGetUserAgent = new Subject<Unit>();
		readonly Subject<string> onOpenLineWithMessage = new Subject<string>();

		public static WebView Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("WebView");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<WebView>();
				}
				return instance;
			}
		}

		public IObservable<Unit> OnPop { get { return onPop; } }
		public IObservable<string> OnOpenURL { get { return onOpenURL; } }
		public IObservable<Unit> OnGetUserAgent { get { return onGetUserAgent; } }
		public IObservable<string> OnOpenLineWithMessage { get { return onOpenLineWithMessage; } }
		public string UserAgent { get; private set; }

		void Awake()
		{
			webView = gameObject.AddComponent<WebViewObject>();
			webView.Init(OnMessage);
			webView.SetVisibility(false);
		}

		void OnMessage(string message)
		{
			if (message == "pop") onPop.OnNext(Unit.Default);
			else if (message == "getUserAgent") onGetUserAgent.OnNext(Unit.Default);
			else if (message.StartsWith("openURL:")) onOpenURL.OnNext(message.Substring(8));
			else if (message.StartsWith("line:")) onOpenLineWithMessage.OnNext(message.Substring(5));
		}

		public void Show() { webView.SetVisibility(true); }
		public void Hide() { webView.SetVisibility(false); }
		public void LoadURL(string url) { webView.LoadURL(url); }

		/// <summary>
		/// The device back key: the page has no history of its own here, so it leaves the page.
		/// </summary>
		public void RaiseBackButton() { onPop.OnNext(Unit.Default); }

		/// <summary>
		/// Answers the page's question with the game's user agent.
		/// </summary>
		public void RaiseGetUserAgent() { UserAgent = Singleton<OSInfo>.Instance.getUserAgent(); }

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
