/*
 * Wraps a factory of observables as a schedulable task with a priority, a tag, interrupt rules and
 * a stop callback, all set through chained setters. Execute calls the factory once and hands back
 * the same observable until that observable terminates or Stop clears it.
 */
using System;
using UnityEngine;
using UniRx;
using System.Linq;

namespace Island.Task {
    public class ActionTask
    {
		Func<IObservable<Unit>> getter;

		/// <summary>
		/// コイツを呼び出せば実行を止めることが出来る。
		/// </summary>
		Action stopper = () => { };

		IObservable<ActionTask> running;

		public ActionTask(Func<IObservable<Unit>> getter) {
            // By default a task has the lowest priority and an empty tag, is not re-queued after
            // it ends, and has no right to interrupt.
            Priority = Task.Priority.Lowest;
			this.Tag = string.Empty;
            IsLoop = false;
            CanInterruptAll = false;
			this.getter = getter;
        }

        public Priority Priority { get; private set; }
		public string Tag { get; private set; }
		public bool IsLoop { get; private set; }
		public bool CanInterruptAll { get; private set; }
		public string[] CanInterruptTags = new string[0];

		// キューイング時間。同優先度の実行順は、この日付の小さい順で動く
		public DateTime Date { get; set; }

		public ActionTask SetStopper(Action stopper){
			this.stopper = stopper;
			return this;
		}

		public ActionTask SetPriority(Priority priority){
			this.Priority = priority;
			return this;
		}

		public ActionTask SetTag(string tag){
			this.Tag = tag;
			return this;
		}

        public ActionTask SetIsReusable(bool isReusable) {
            this.IsLoop = isReusable;
            return this;
        }

		public ActionTask SetCanInterruptAll(bool canInterrupt){
			CanInterruptAll = canInterrupt;
			return this;
		}

		public ActionTask SetCanInterruptTags(params string[] tags){
			this.CanInterruptTags = tags;
			return this;
		}

		public IObservable<ActionTask> Execute()
		{
			// Reusing the cached observable means repeated calls share one factory call. Finally
			// clears the cache, so the next Execute calls the factory again.
			if (running == null) {
				running = getter ()
					.Select (_ => this)
					.Finally (() => {
						this.running = null;
					});
			}
			return running;
		}

		/// <summary>
		/// 要素での中断時に実行する処理
		/// </summary>
		public void Stop() {
			if (stopper != null) {
				stopper ();
				running = null;
			}
		}

		public ActionTask AddTo(TaskManager manager)
		{
			manager.AddTask (this);
			return this;
        }
    }
}
