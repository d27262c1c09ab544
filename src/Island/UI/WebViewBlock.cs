/*
 * A block that hosts the shared WebView for the URL given by SetURL, which must be set before the
 * block is shown. Before showing, it opens the WebView, loads the URL and wires its pop, open-URL,
 * user-agent and LINE events plus a back-button operation into onHideDisposables. Before hiding,
 * it disposes that set and hides the WebView. CanBack stays false until the page itself asks to
 * pop.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.UI
{
	public class WebViewBlock : AbstractBlock
	{
		protected string url;
		protected bool canBack;
		protected CompositeDisposable onHideDisposables;

		public override string Title {
			get {
				return string.Empty;
			}
		}

		public override bool CanBack {
			get {
				return canBack;
			}
		}

		protected override void Awake ()
		{
			base.Awake ();
		}

		public void SetURL (string url)
		{
			this.url = url;
		}

		protected override IObservable<Unit> PrepareFromBeforeShow ()
		{
			canBack = false;
			// Any set left over from an earlier show is disposed so events are not subscribed
			// twice; the new set is also added to the base disposables.
			if (onHideDisposables != null) {
				onHideDisposables.Dispose ();
			}
			onHideDisposables = new CompositeDisposable ();
			onHideDisposables.AddTo (disposables);

			WebView.Instance.Show ();
			WebView.Instance.LoadURL (url);
			WebView.Instance.OnPop
				.Subscribe (_ => {
					// CanBack is made true before Fragments.Pop so this block reports that it may
					// go back while the pop runs.
					canBack = true;
					Fragments.Pop ();
				})
				.AddTo (onHideDisposables);
			WebView.Instance.OnOpenURL
				.Subscribe (_url => Application.OpenURL (_url))
				.AddTo (onHideDisposables);
			WebView.Instance.OnGetUserAgent
				.Subscribe (_ => WebView.Instance.RaiseGetUserAgent ())
				.AddTo (onHideDisposables);
			// The device back button is passed to the WebView instead of closing the block, and
			// the operation returns a single false value.
			BackButton.Instance.PushOperation (() => {
					Debug.Log ("Operation!!!!!");
					WebView.Instance.RaiseBackButton ();
					return Observable.Return (false);
			}).AddTo (onHideDisposables);

			// Tied to onHideDisposables, so this subscription ends when the block is hidden.
			WebView.Instance.OnOpenLineWithMessage
				.Subscribe (msg => {
					if (GameManager.Instance.LinePlugin.IsLineInstalled ()) {
						GameManager.Instance.LinePlugin.SendMessage (msg);		
					} else {
						GameManager.Instance.LinePlugin.GoLineInstallPage ();
					}
				}).AddTo (onHideDisposables);
			return base.PrepareFromBeforeShow ();
		}

		protected override IObservable<Unit> PrepareToBeforeHide ()
		{
			if (onHideDisposables != null) {
				onHideDisposables.Dispose ();
				onHideDisposables = null;
			}
			WebView.Instance.Hide ();
			return base.PrepareToBeforeHide ();
		}
	}
}
