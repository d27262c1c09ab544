/*
 * Wraps one POST request as an observable of itself. The constructor builds a form from the
 * hashtable, then adds "now", a global counter "r" and a "t" token, and sets the User-Agent
 * header. Run posts with retries, parses the JSON off the main thread, reads res_status and passes
 * it to ResStatusHandler before emitting to subscribers. On completion it notifies API.OnSuccess.
 * SetResponse supplies a response without a network call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Linq;
using CielaSpike;
using Island.Model;
using Island.UI;
using UniRx;
using UnityEngine;
using LitJson;

namespace Island
{
	public class RequestObject : IDisposable, IObservable<RequestObject>
	{
		public readonly int UnixTime;
		private readonly Subject<RequestObject> subject = new Subject<RequestObject>();
		private readonly string url;
		private IDisposable disposable;
		private readonly WWWForm form = new WWWForm();
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		private JsonData json;

		/// <summary>
		/// A static counter shared by all instances and incremented on each construction, so every
		/// request in a session gets a distinct r.
		/// </summary>
		static int r = 0;

		public RequestObject(string url, Hashtable hash)
		{
			this.url = url;
			UnityEngine.Debug.Log(string.Format("URL => {0}", url));
			var sb = new StringBuilder();
			sb.Append("Parameter => ");
			foreach (string key in hash.Keys)
			{
				form.AddField(key, hash[key].ToString());
				sb.Append(key);
				sb.Append(": ");
				sb.Append(hash[key].ToString());
				sb.Append(", ");
			}
			
			// Time is sent as 0 while the Timer is not ready.
			UnixTime = Timer.Ready ? Timer.NowUnixTime() : 0;
			form.AddField("now", UnixTime);
			sb.Append("now");
			sb.Append(": ");
			sb.Append(UnixTime.ToString());
			sb.Append(", ");
			
			r++;
			int r2 = r;
			form.AddField("r", r2);
			sb.Append("r");
			sb.Append(": ");
			sb.Append(r2);
			sb.Append(", ");
			
			//t生成 path = urlを分割してpathだけ取り出す
			var path = url.Replace("http://game-server.example/", string.Empty).Split('/');
			
			var mUserId = Singleton<User>.Instance.user_info.user_id;
			var mPath_0 = path[0];
			var mPath_1 = path[1];
			
			// The token is empty while the user id is 0; for example, user 7, path user/login,
			// time 1000 and r 3 hash "7_user_login_1000_3".
			var _t = mUserId == 0 ? string.Empty : Util.sha256( string.Format ( "{0}_{1}_{2}_{3}_{4}", mUserId, mPath_0, mPath_1, UnixTime, r2));
			
			form.AddField("t", _t);
			sb.Append("t");
			sb.Append(": ");
			sb.Append(_t);
			
			UnityEngine.Debug.Log(sb.ToString());
			
			//headerのUser-Agentを付与
			string user_agent = Singleton<OSInfo>.Instance.getUserAgent();
			if(headers.ContainsKey("User-Agent"))
			{
				headers["User-Agent"] = user_agent;
			}
			else
			{
				headers.Add("User-Agent", user_agent);
			}
		}

		public RequestObject()
		{
			UnixTime = Timer.Ready ? Timer.NowUnixTime() : 0;
		}

		public RequestObject Run()
		{
			// A second call returns this without sending another request.
			if (disposable != null) return this;

			disposable = Post(url, form, headers)
				.SelectMany(response =>
				{
					UnityEngine.Debug.Log(string.Format("Response => {0}", response));
					return Observable.FromAsyncCoroutine<JsonData>(observer => ParseJSON(observer, response));
				})
				.Catch ((JSONParseException e) => {
					TextPopup.Create().SetTitle("パースエラー").SetText("情報の取得に失敗しました\nゲームを再起動します").HideClose()
						.SetPositive("再起動", delegate {
						API.ClearRequestQueue();
						SceneManager.Instance.ChangeToStartingScene();
					})
						.PushTo(true);
					// A parse failure shows a restart popup and completes empty, so subscribers
					// complete without a value.
					return Observable.Empty<JsonData>();
				})
					.Subscribe(parsed =>
					{
						this.json = parsed;

						int status = 0;

						try{
							status = (int)json["res_status"];
						} catch {
							TextPopup.Create().SetTitle("ステータス取得エラー").SetText("情報の取得に失敗しました\nゲームを再起動します").HideClose()
							.SetPositive("再起動", delegate {
								API.ClearRequestQueue();
								SceneManager.Instance.ChangeToStartingScene();
							})
							.PushTo(true);
							// With no readable status, nothing is emitted, but the completion
							// handler still runs.
							return;
						}

						try
						{
							// A value is emitted only when CheckResStatus returns true; an
							// exception it throws reaches subscribers as an error.
							if (ResStatusHandler.CheckResStatus(this.json, status)) subject.OnNext(this);
						}
						catch (Exception e)
						{
							subject.OnError(e);
						}
					}, e =>
					{
						subject.OnError(e);
					}, () =>
					{
						subject.OnCompleted();
						((Subject<RequestObject>) API.OnSuccess).OnNext(this);
					});

			return this;
		}

		IObservable<string> Post(string url, WWWForm form, Dictionary<string, string> headers)
		{
			var subject = new Subject<string>();
			// Starting at -1, the first attempt makes the count 0; failures at counts 0 and 1
			// retry after one second, and any failure from count 2 on shows a dialog whose button
			// retries again.
			int retryCount = -1;
			Action<string> onSuccess = null;
			Action<Exception> onError = null;
			Action retry = delegate { SingletonMonobehaviour.Instance.StartCoroutine(PostCoroutine(url, form, headers, onSuccess, onError)); ++retryCount; };

			onSuccess = response =>
			{
				subject.OnNext(response);
				subject.OnCompleted();
			};

			onError = e =>
			{
				if (2 <= retryCount)
				{
					DialogManager.Instance.SetLabel("リトライ", "リトライ", "リトライ");
					int dialogId = DialogManager.Instance.ShowSubmitDialog(
						"通信エラー",
						"ネットワークに接続できません\nネットワークの接続を確認して再度お試しください",
						result => retry()
					);
				}
				else
				{
					Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => retry());
				}
			};

			retry();
			return subject.AsObservable();
		}

		IEnumerator PostCoroutine(string url, WWWForm form, Dictionary<string, string> headers, Action<string> onSuccess, Action<Exception> onError)
		{
			var elapsed = 0f;
			var www = new WWW(url, form.data, headers);
			while (!www.isDone)
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					onError(new CanNotReachableException());
					www.Dispose();
					www = null;
					yield break;
				}

				// The request times out once more than four seconds of frame time pass; elapsed
				// grows after each yielded frame.
				if (4 < elapsed)
				{
					onError(new TimeoutException());
					www.Dispose();
					www = null;
					yield break;
				}

				yield return null;
				elapsed += Time.deltaTime;
			}

			// An HTTP error goes to onError and follows the same retry path as a timeout.
			if (!string.IsNullOrEmpty(www.error))
			{
				onError(new WWWErrorException(www));
			}
			else
			{
				onSuccess(www.text);
			}
			www.Dispose();
			www = null;
		}

		IEnumerator ParseJSON(IObserver<JsonData> observer, string json)
		{
			// Ninja.JumpBack moves parsing onto a background thread, and JumpToUnity returns
			// before the observer is called on Unity's thread.
			yield return Ninja.JumpBack;
			bool error = false;
			JsonData parsed = null;
			try
			{
				parsed = JsonMapper.ToObject(json);
			}
			catch
			{
				error = true;
			}
			yield return Ninja.JumpToUnity;
			if (error) observer.OnError(new JSONParseException(json));
			else
			{
				observer.OnNext(parsed);
				observer.OnCompleted();
			}
		}

		public JsonData GetJson()
		{
			return this.json;
		}

		public void SetResponse(JsonData json)
		{
			UnityEngine.Debug.Log ( "SetResponse" );
			UnityEngine.Debug.Log ( json );
			this.json = json;
			// Emission is delayed 0.1 s so callers can subscribe after SetResponse returns.
			Observable.Timer(TimeSpan.FromSeconds(0.1)).Subscribe(_ =>
			{
				subject.OnNext(this);
				subject.OnCompleted();
			});
		}

		public void Dispose()
		{
			subject.Dispose();
			if (disposable != null) disposable.Dispose();
		}

		public IDisposable Subscribe(IObserver<RequestObject> observer)
		{
			return subject.Subscribe(observer);
		}
	}
}
