// Stand-in for UniRx's ObservableWWW.Post/PostWWW and WWWErrorException: the engine's WWW, polled once a frame in a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        /// <summary>The finished WWW itself, left undisposed for the caller, as UniRx hands it on.</summary>
        public static IObservable<WWW> PostWWW(string url, byte[] postData, Dictionary<string, string> headers, IProgress<float> progress = null)
        {
            return Observable.FromCoroutine<WWW>((o, cancel) => Fetch(new WWW(url, postData, headers), o, progress, cancel));
        }

        static IEnumerator Fetch(WWW www, IObserver<WWW> observer, IProgress<float> progress, CancellationToken cancel)
        {
            while (!www.isDone && !cancel.IsCancellationRequested)
            {
                if (progress != null) progress.Report(www.progress);
                yield return null;
            }
            if (cancel.IsCancellationRequested) { www.Dispose(); yield break; }
            if (progress != null) progress.Report(www.progress);
            if (!string.IsNullOrEmpty(www.error))
            {
                observer.OnError(new WWWErrorException(www));
                www.Dispose();
            }
            else
            {
                observer.OnNext(www);
                observer.OnCompleted();
            }
        }
    }

    public class WWWErrorException : Exception
    {
        public WWW WWW { get; private set; }
        public string RawErrorMessage { get; private set; }
        public string Text { get; private set; }
        public System.Net.HttpStatusCode StatusCode { get; private set; }
        public bool HasResponse { get; private set; }

        public WWWErrorException(WWW www) : base(www.error)
        {
            WWW = www;
            RawErrorMessage = www.error;
            Text = www.text;
            // UniRx splits the error message on both spaces and colons before parsing the status.
            // Here only spaces count, so a message such as "404:Not Found" leaves HasResponse
            // false and StatusCode 0.
            var code = (RawErrorMessage ?? "").Split(' ')[0];
            int status;
            HasResponse = int.TryParse(code, out status);
            StatusCode = (System.Net.HttpStatusCode)status;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Text) ? RawErrorMessage : RawErrorMessage + " " + Text;
        }
    }
}
