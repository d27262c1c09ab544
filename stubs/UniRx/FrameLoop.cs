// Stand-in for UniRx's main-thread timing: an Rx scheduler on engine time and per-frame callbacks, both run from EngineLoop.BeforeUpdate.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    internal sealed class FrameLoop : IScheduler, ISchedulerPeriodic, IServiceProvider
    {
        public static readonly FrameLoop Instance = new FrameLoop();
        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        sealed class Item : IDisposable
        {
            public double Due, Period = -1;
            public long Seq;
            public int Frames = -1; // >0: frames left; 0: every frame
            public Action Run;
            public bool Cancelled;
            public IDisposable Inner;
            public void Dispose() { Cancelled = true; if (Inner != null) Inner.Dispose(); }
        }

        readonly List<Item> items = new List<Item>();
        long seq;

        FrameLoop() { EngineLoop.BeforeUpdate += Tick; }

        static double Time_ { get { return EngineLoop.time; } }
        MainThreadDispatcher session;

        // EngineLoop.Reset destroys every object: work scheduled before it is dropped.
        void CheckSession()
        {
            if (session != null) return;
            if (!ReferenceEquals(session, null)) items.Clear();
            session = MainThreadDispatcher.Instance;
        }
        public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(Time_); } }

        Item Add(Item item)
        {
            CheckSession();
            item.Seq = seq++;
            items.Add(item);
            return item;
        }

        /// <summary>Runs action on each frame from the next one on, until disposed.</summary>
        public IDisposable EveryFrame(Action action) { return Add(new Item { Frames = 0, Run = action }); }

        /// <summary>Runs action once, frames frames from now (at least the next frame).</summary>
        public IDisposable AfterFrames(int frames, Action action) { return Add(new Item { Frames = Math.Max(1, frames), Run = action }); }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, TimeSpan.Zero, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var item = new Item { Due = Time_ + Math.Max(0, dueTime.TotalSeconds) };
            item.Run = () => item.Inner = action(this, state);
            return Add(item);
        }

        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            var p = Math.Max(0, period.TotalSeconds);
            var item = new Item { Due = Time_ + p, Period = p };
            item.Run = () => state = action(state);
            return Add(item);
        }

        public object GetService(Type serviceType) { return serviceType == typeof(ISchedulerPeriodic) ? this : null; }

        void Tick()
        {
            if (items.Count == 0) return;
            CheckSession();
            var now = Time_ + 1e-6;
            var due = new List<Item>(); // in the order they were scheduled, as UniRx's coroutines run
            foreach (var item in items.ToArray())
            {
                if (item.Cancelled) { items.Remove(item); continue; }
                if (item.Frames == 0) { due.Add(item); continue; }
                if (item.Frames > 0) { if (--item.Frames == 0) { items.Remove(item); due.Add(item); } continue; }
                if (item.Due > now) continue;
                if (item.Period < 0) items.Remove(item);
                due.Add(item);
            }
            foreach (var item in due)
            {
                if (item.Cancelled) continue;
                if (item.Period >= 0) item.Due += item.Period;
                try { item.Run(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>
    /// Only StartCoroutine is offered here; UniRx's dispatcher also has members such as Post and
    /// Send for queuing work onto the main thread, which this one lacks.
    /// </summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;

        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    var asset = EngineLoop.assetDepth;
                    EngineLoop.assetDepth = 0; // not part of a prefab being built
                    try
                    {
                        var go = new GameObject("MainThreadDispatcher");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<MainThreadDispatcher>();
                    }
                    finally { EngineLoop.assetDepth = asset; }
                }
                return instance;
            }
        }

        public static new Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return ((MonoBehaviour)Instance).StartCoroutine(routine);
        }
    }
}
