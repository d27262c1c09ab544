using System;
using System.Collections;

namespace UniRx
{
    /// <summary>
    /// The game's own additions to UniRx: a completion-only Subscribe, and coroutine sources
    /// called as statics on Observable (C# 14 static extension members).
    /// </summary>
    public static class GameObservableExtensions
    {
        /// <summary>Calls onCompleted when the stream completes; values are ignored and errors are thrown.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action onCompleted)
        {
            return source.Subscribe(_ => { }, onCompleted);
        }

        /// <summary>Ignores the values and emits one Unit when the source completes, then completes.</summary>
        public static IObservable<Unit> OnCompletedToOnNext<T>(this IObservable<T> source)
        {
            return Observable.Create<Unit>(observer => source.Subscribe(_ => { }, observer.OnError, () =>
            {
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            }));
        }

        extension(Observable)
        {
            /// <summary>
            /// A Thread Ninja coroutine as an observable. Here every coroutine runs on the main
            /// thread, so this is FromCoroutine; Ninja's jump markers cost a frame each.
            /// </summary>
            public static IObservable<T> FromAsyncCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
            {
                return Observable.FromCoroutine<T>(coroutine);
            }

            /// <summary>FromCoroutine for coroutines that report to an IObserver&lt;Unit&gt;.</summary>
            public static IObservable<Unit> FromCoroutine(Func<IObserver<Unit>, IEnumerator> coroutine)
            {
                return Observable.FromCoroutine<Unit>(coroutine);
            }
        }
    }
}
