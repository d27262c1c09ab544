/*
 * Runs one ActionTask at a time from a waiting list. After every add or finish, CheckTask takes
 * the highest-priority group and sorts it oldest first. From that group it picks a task that may
 * interrupt everything, else one allowed to interrupt the running tag, else the oldest.
 * ExecuteTask starts the pick only when nothing is running, or when the pick outranks the running
 * task and may interrupt it. Reusable tasks that finish, fail or are interrupted are re-queued
 * with a fresh date.
 */
using System.Collections.Generic;
using UniRx;
using System.Linq;
using System;

namespace Island.Task {
	public class TaskManager : IDisposable
    {
		protected List<ActionTask> tasks = new List<ActionTask>();
		protected ActionTask running;

        public void AddTask(ActionTask task)
        {
			// A task whose tag is already waiting is ignored, so tags act as keys. The running
			// task is not in the list, so its tag can be queued again.
			if (tasks.Any (t => t.Tag == task.Tag)) {
				return;
			}

			task.Date = DateTime.Now;
            tasks.Add(task);
            CheckTask();
        }

		protected void CheckTask()
		{
			// 優先度順にタスクを並び替え
			var list = from task in tasks
				group task by task.Priority into g
				orderby (int)g.Key descending
				select g;

			// 最優先のタスクを取得
			IEnumerable<ActionTask> curTasks = list.FirstOrDefault ();

			if (curTasks != null) {
				// ここでDateの早い順に並び変え
				curTasks = curTasks.OrderBy (t => t.Date);
				var curTask = curTasks.FirstOrDefault (t => t.CanInterruptAll);
				if (curTask == null && running != null) {
					curTask = curTasks.FirstOrDefault (t => t.CanInterruptTags.Contains (running.Tag));
				}
				if (curTask == null) {
					curTask = curTasks.First ();
				}
				ExecuteTask (curTask);
			}
		}

		protected void ExecuteTask(ActionTask task){
			if (running != null) {
				// Equal priority never interrupts, so a waiting task at the running task's
				// priority starts only after the current one ends.
				if (task.Priority <= running.Priority) {
					// 実行中のタスクの優先度以下
					return;
				}
				if (!task.CanInterruptAll && !task.CanInterruptTags.Contains (running.Tag)) {
					// 割り込み不可
					return;
				}
				// 割り込み
				StopRunningTask ();
			}
				
			tasks.Remove (task);
			running = task;

			disposable = task.Execute ().Subscribe(
				t => {},
				e => {
					StopRunningTask();
					CheckTask();
				},
				() => {
					StopRunningTask();
					CheckTask();
				}
			);
		}

		protected IDisposable disposable;

		/// <summary>
		/// With kill set to true, a reusable task is dropped instead of re-queued.
		/// </summary>
		protected void StopRunningTask(bool kill = false){
			if (disposable != null) {
				disposable.Dispose ();
			}
			if (running != null) {
				var removed = running;
				running.Stop ();
				running = null;
				if (!kill && removed.IsLoop) {
					removed.Date = DateTime.Now;
					tasks.Add (removed);
				}
			}
		}

		public void RemoveTask(ActionTask task)
		{
			if (tasks.Contains (task)) {
				tasks.Remove (task);
			} 

			if (running == task) {
				StopRunningTask (true);
				CheckTask ();
			}
		}

		public void RemoveAllTask()
		{
			if (running != null) {
				StopRunningTask (true);
			}
			foreach(var t in tasks.ToArray()){
				RemoveTask (t);
			}
		}
				
		public void Dispose(){
			StopRunningTask ();
			tasks.Clear();
		}
    }
}
