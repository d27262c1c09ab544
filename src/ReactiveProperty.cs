using UniRx;
using System;

//! この実装は原作者のPull Requestを参考に容易した.
//  https://github.com/neuecc/UniRx/pull/136
// UniRx.ReactivePropertyのコードを改造したもの
// self.Value = self.Value; しても一席通知～みたいなことができるようになっている
// ReactiveProperty<T>
// 値を保持して、Push時に通知する
/// <summary>Represents a object that has a value.</summary>
public class ReactiveProperty<T> : IDisposable, IObservable<T> {
    protected T latestValue;
    protected IObservable<T> source;
    protected IDisposable sourceDisposable;
    /// <summary>
    /// Creates a source that never emits, so values arrive only through the Value setter.
    /// </summary>
    public ReactiveProperty(T initialValue = default(T))
        : this( // self.Value = self.Value; しても絶対に一度 OnNext通知されます.
            Observable.Create<T>(observer => Disposable.Create(() => { })), 
            initialValue /* タイミングによっては 受け取れない OnNext */) {
        
    }
    protected Subject<T> anotherTrigger = new Subject<T>();
    /// <summary>Constructor for create derived collection.</summary>
    public ReactiveProperty(IObservable<T> source, T initialValue = default(T))
    {
        this.latestValue = initialValue;
        // DistinctUntilChanged applies only to values that flow through the merged stream, so
        // setting an equal value reaches no subscriber.
        var connectableSource = Observable.Merge(source, anotherTrigger)
                                          .DistinctUntilChanged()
                                          .Publish(initialValue /* subjects are already works */);
        // Connected in the constructor, so values set before anyone subscribes still update
        // latestValue.
        this.sourceDisposable = connectableSource.Connect();

        connectableSource.Subscribe(x => this.latestValue = x);
        this.source = connectableSource;
    }
    /// <summary>Get or set currentvalue, set value is notify OnNext.</summary>
    public virtual T Value {
        get { return latestValue; }
        set {
            // Set before the trigger fires, so the getter returns the new value even when the
            // stream filters it out.
            latestValue = value;
            anotherTrigger.OnNext(value);
        }
    }

    public IDisposable Subscribe(IObserver<T> observer) {
        return source.Subscribe(observer);
    }
    public void Dispose() {
        sourceDisposable.Dispose();
    }
}
public static class ToReactivePropertyExtention {
    public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initValue = default(T)) {
        return new ReactiveProperty<T>(source, initValue);
    }
}
