// Stand-in for UniRx's Unit, disposables, CancellationToken, Observer and Subscribe/AddTo extensions (on System.Reactive).
using System;
using System.Collections;
using System.Collections.Generic;
using RxD = System.Reactive.Disposables;

namespace UniRx
{
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default { get { return default(Unit); } }
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
    }

    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }

    public struct CancellationToken
    {
        readonly ICancelable source;
        public static readonly CancellationToken Empty = default(CancellationToken);
        public CancellationToken(ICancelable source) { this.source = source; }
        public bool IsCancellationRequested { get { return source != null && source.IsDisposed; } }
    }

    sealed class CancelFlag : ICancelable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxD.Disposable.Empty;
        public static IDisposable Create(Action disposeAction) { return RxD.Disposable.Create(disposeAction); }
    }

    public static class StableCompositeDisposable
    {
        public static IDisposable Create(IDisposable disposable1, IDisposable disposable2) { return RxD.StableCompositeDisposable.Create(disposable1, disposable2); }
    }

    /// <summary>
    /// Unlike UniRx's CompositeDisposable, this one does not implement ICancelable, so it has no
    /// IsDisposed property to ask whether it has been disposed.
    /// </summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly RxD.CompositeDisposable inner;
        public CompositeDisposable() { inner = new RxD.CompositeDisposable(); }
        public int Count { get { return inner.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(IDisposable item) { inner.Add(item); }
        public bool Remove(IDisposable item) { return inner.Remove(item); }
        public void Clear() { inner.Clear(); }
        public bool Contains(IDisposable item) { return inner.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { inner.CopyTo(array, arrayIndex); }
        public void Dispose() { inner.Dispose(); }
        public IEnumerator<IDisposable> GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, UnityEngine.GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var hook = gameObject.GetComponent<DisposeOnDestroy>() ?? gameObject.AddComponent<DisposeOnDestroy>();
            hook.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, UnityEngine.Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            return AddTo(disposable, gameObjectComponent.gameObject);
        }
    }

    // Hidden component that disposes what AddTo gave it when its GameObject is destroyed.
    public sealed class DisposeOnDestroy : UnityEngine.MonoBehaviour
    {
        readonly RxD.CompositeDisposable items = new RxD.CompositeDisposable();
        internal void Add(IDisposable d) { items.Add(d); }
        void OnDestroy() { items.Dispose(); }
    }

    public static class Observer
    {
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return System.Reactive.Observer.Create(onNext, onError, onCompleted);
        }
    }

    public static class ObservableExtensions
    {
        static readonly Action<Exception> Throw = e => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(System.Reactive.Observer.Create(onNext, Throw, () => { }));
        }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(System.Reactive.Observer.Create(onNext, onError, () => { }));
        }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Subscribe(System.Reactive.Observer.Create(onNext, Throw, onCompleted));
        }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return source.Subscribe(System.Reactive.Observer.Create(onNext, onError, onCompleted));
        }
    }
}
