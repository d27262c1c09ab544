/*
 * Sends a form POST through UniRx's ObservableWWW with a User-Agent header, then reports the
 * response text through a subject exposed as Stream and, on completion, through the older
 * HttpResponseReceived event. Post hands off to SendRequest. SendRequest pads an empty form,
 * builds the headers, creates a new subject for Stream and subscribes to the request. It keeps
 * that subscription so Dispose can end it. Response and the stored WWW hold the latest result.
 * Callers must read Stream after calling Post, because each request replaces it.
 */
using UnityEngine;
using System;
using UniRx;
using System.Collections.Generic;

namespace Island
{
public class HttpClient : MonoBehaviour, System.IDisposable
{
    public IObservable<HttpClient> Stream { get; private set; }

    public const int TimeOutSeconds = 10;

    /// <summary>
    /// @deprecated このイベントは廃止予定です。Streamを使用してください
    /// </summary>
    [System.Obsolete("このイベントは廃止予定です。Streamを使用してください")]
    public event EventHandler HttpResponseReceived;
    public string Response { get; private set; }

    UnityEngine.WWW www;
    System.IDisposable dispose;

    public void Post(string url, WWWForm form)
    {
        SendRequest(url, form);
    }

    void SendRequest(string url, WWWForm form = null)
    {
        if (form == null || form.data == null || form.data.Length == 0)
        {
            form = new WWWForm();
            // WWWを使って通信を行った際、
            // formのfield数が2個以下だとサーバにてエラーとなる。
            form.AddField("X-ICARUS-PADDING", "PaddingValue");
        }

        var headers = new Dictionary<string, string>();
        string ua = Singleton<OSInfo>.Instance.getUserAgent();
        if (headers.ContainsKey("User-Agent"))
            headers["User-Agent"] = ua;
        else
            headers.Add("User-Agent", ua);

		// Each request gets its own subject, so a subscription taken from Stream before Post never
		// sees this response.
		Stream = new Subject<HttpClient>();
		var stream = Stream as Subject<HttpClient>;
		// Do stores the raw WWW before Select reduces it to text, which lets GetResponse still
		// return it.
		dispose = ObservableWWW.PostWWW(url, form.data, headers).Do(w => www = w).Select(w => w.text)
				.Subscribe(
				text =>
				{
					// Response is set before OnNext, so a subscriber reading Response from the
					// passed client sees the new text.
					Response = text;
					stream.OnNext(this);
				}, e =>
				{
					// エラーが発生した場合は、エラーが発生した通知を送る
					stream.OnError(e);
				}, () =>
					{
						// 処理が成功した場合は、Completed通知を送る
						stream.OnCompleted();
						// The event fires only on completion, after the stream has completed, and
						// never on error.
						OnHttpResponseReceived(this);
					});
    }

	/// <summary>
	/// レスポンス受信通知
	/// </summary>
	/// <param name="http">通知元</param>
	private void OnHttpResponseReceived(HttpClient http)
	{
		if (HttpResponseReceived != null)
		{
			// 終了通知
			HttpResponseReceived(this, new EventArgs());
		}
	}

    /// <summary>
    /// @deprecated このメソッドは廃止予定です。Responseを使用してください
    /// </summary>
    /// <returns></returns>
    [System.Obsolete("このメソッドは廃止予定です。Responseを使用してください")]
    public WWW GetResponse() { return www; }

    /// <summary>
    /// Ends only the request subscription; the subject gets no completion or error call.
    /// </summary>
    public void Dispose()
    {
        if (dispose != null)
            dispose.Dispose();
    }
}
}
