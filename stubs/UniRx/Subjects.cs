// Stand-in for UniRx's subjects and IConnectableObservable: thin wrappers over System.Reactive.Subjects.
using System;
using RxS = System.Reactive.Subjects;

namespace UniRx
{
    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }

    sealed class ConnectableObservable<T> : IConnectableObservable<T>
    {
        readonly RxS.IConnectableObservable<T> inner;
        public ConnectableObservable(RxS.IConnectableObservable<T> inner) { this.inner = inner; }
        public IDisposable Connect() { return inner.Connect(); }
        public IDisposable Subscribe(IObserver<T> observer) { return inner.Subscribe(observer); }
    }

    public abstract class SubjectWrapper<T> : ISubject<T>, IDisposable
    {
        internal abstract RxS.SubjectBase<T> Inner { get; }
        public void OnNext(T value) { Inner.OnNext(value); }
        public void OnError(Exception error) { Inner.OnError(error); }
        public void OnCompleted() { Inner.OnCompleted(); }
        public IDisposable Subscribe(IObserver<T> observer) { return Inner.Subscribe(observer); }
        public void Dispose() { Inner.Dispose(); }
    }

    public sealed class Subject<T> : SubjectWrapper<T>
    {
        readonly RxS.Subject<T> inner = new RxS.Subject<T>();
        internal override RxS.SubjectBase<T> Inner { get { return inner; } }
    }

    /// <summary>
    /// Unlike UniRx's BehaviorSubject, this one has no Value property, so the latest value can only
    /// be seen by subscribing.
    /// </summary>
    public sealed class BehaviorSubject<T> : SubjectWrapper<T>
    {
        readonly RxS.BehaviorSubject<T> inner;
        public BehaviorSubject(T defaultValue) { inner = new RxS.BehaviorSubject<T>(defaultValue); }
        internal override RxS.SubjectBase<T> Inner { get { return inner; } }
    }

    public sealed class ReplaySubject<T> : SubjectWrapper<T>
    {
        readonly RxS.ReplaySubject<T> inner = new RxS.ReplaySubject<T>();
        internal override RxS.SubjectBase<T> Inner { get { return inner; } }
    }
}
