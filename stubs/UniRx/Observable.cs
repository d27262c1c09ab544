// Stand-in for UniRx's Observable: operators hand on to System.Reactive.Linq; time and frames run on the engine loop (FrameLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using R = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        static IScheduler Clock { get { return FrameLoop.Instance; } }

        // Factories
        public static IObservable<T> Return<T>(T value) => R.Return(value);
        public static IObservable<T> Empty<T>() => R.Empty<T>();
        public static IObservable<T> Throw<T>(Exception error) => R.Throw<T>(error);
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => R.Create(subscribe);
        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) => R.ToObservable(source, Scheduler.Immediate);
        public static IObservable<TEventArgs> FromEvent<TDelegate, TEventArgs>(Func<Action<TEventArgs>, TDelegate> conversion, Action<TDelegate> addHandler, Action<TDelegate> removeHandler)
            => R.FromEvent(conversion, addHandler, removeHandler);

        // Filtering and projection
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => R.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => R.Select(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => R.SelectMany(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector) => R.SelectMany(source, selector);
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => R.AsObservable(source);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => R.Take(source, count);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => R.TakeWhile(source, predicate);
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => R.TakeUntil(source, other);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => R.Skip(source, count);
        public static IObservable<T> First<T>(this IObservable<T> source) => R.FirstAsync(source);
        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => R.SkipWhile(source, predicate);
        public static IObservable<T> SkipUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => R.SkipUntil(source, other);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => R.DistinctUntilChanged(source);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source, IEqualityComparer<T> comparer) => R.DistinctUntilChanged(source, comparer);
        public static IObservable<TAcc> Scan<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator) => R.Scan(source, seed, accumulator);
        public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator) => R.Scan(source, accumulator);

        // Side effects and errors
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => R.Do(source, onNext);
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => R.Finally(source, finallyAction);
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler) where TException : Exception
            => R.Catch(source, errorHandler);
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError) where TException : Exception
            => OnErrorRetry(source, onError, int.MaxValue);
        /// <summary>
        /// Each retry resubscribes directly inside the Catch handler; UniRx instead routes every
        /// retry through the current-thread scheduler. A source that fails at once on every
        /// subscription therefore nests one subscription deeper per retry here.
        /// </summary>
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, int retryCount) where TException : Exception
            => R.Defer(() =>
            {
                var count = 0;
                IObservable<T> self = null;
                self = R.Catch(source, (TException e) =>
                {
                    onError(e);
                    return ++count < retryCount ? self : R.Throw<T>(e);
                });
                return self;
            });

        // Combining
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) => R.Merge(sources, Scheduler.Immediate);
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds) => R.Merge(Scheduler.Immediate, new[] { first }.Concat(seconds).ToArray());
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) => R.Concat(sources);
        public static IObservable<IList<T>> Zip<T>(this IEnumerable<IObservable<T>> sources) => R.Zip(sources);
        public static IObservable<IList<T>> Zip<T>(params IObservable<T>[] sources) => R.Zip(sources);
        public static IObservable<TResult> Zip<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector) => R.Zip(left, right, selector);
        public static IObservable<TResult> Zip<T1, T2, T3, TResult>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TResult> selector) => R.Zip(source1, source2, source3, selector);
        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources) => R.CombineLatest(sources);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => R.Switch(sources);
        public static IObservable<T> Repeat<T>(this IObservable<T> source) => R.Repeat(source);
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) => new ConnectableObservable<T>(R.Publish(source));
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source, T initialValue) => new ConnectableObservable<T>(R.Publish(source, initialValue));
        public static IConnectableObservable<T> PublishLast<T>(this IObservable<T> source) => new ConnectableObservable<T>(R.PublishLast(source));

        // Engine time (Time.time, checked each frame)
        public static IObservable<long> Timer(TimeSpan dueTime) => R.Timer(dueTime, Clock);
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => R.Timer(dueTime, period, Clock);
        public static IObservable<long> Interval(TimeSpan period) => R.Interval(period, Clock);
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => R.Delay(source, dueTime, Clock);
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => R.Throttle(source, dueTime, Clock);
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => R.Timeout(source, dueTime, Clock);
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) => R.Buffer(source, timeSpan, Clock);

        // Engine frames
        public static IObservable<long> EveryUpdate() => R.Create<long>(o =>
        {
            long n = 0;
            return FrameLoop.Instance.EveryFrame(() => o.OnNext(n++));
        });

        /// <summary>
        /// A frameCount of zero or below still waits one frame, because AfterFrames raises it to at
        /// least 1. UniRx throws ArgumentOutOfRangeException for a negative frameCount.
        /// </summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) => R.Create<T>(o =>
        {
            var pending = new System.Reactive.Disposables.CompositeDisposable();
            pending.Add(source.Subscribe(System.Reactive.Observer.Create<T>(
                x => pending.Add(FrameLoop.Instance.AfterFrames(frameCount, () => o.OnNext(x))),
                o.OnError,
                () => pending.Add(FrameLoop.Instance.AfterFrames(frameCount, o.OnCompleted)))));
            return pending;
        });

        // Coroutines (run by MainThreadDispatcher; disposing stops them at their next step)
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
            => FromCoroutine<T>((o, c) => Cancellable(coroutine(o), o, c));

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) => R.Create<T>(o =>
        {
            var cancel = new CancelFlag();
            MainThreadDispatcher.StartCoroutine(coroutine(o, new CancellationToken(cancel)));
            return cancel;
        });

        static IEnumerator Cancellable<T>(IEnumerator inner, IObserver<T> observer, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                bool hasNext;
                try { hasNext = inner.MoveNext(); }
                catch (Exception e) { observer.OnError(e); yield break; }
                if (!hasNext) yield break;
                yield return inner.Current;
            }
        }
    }
}
