using System.Collections;

namespace Island.Tutorial
{
	/// <summary>
	/// A coroutine that starts at once on the shared coroutine host and can be stopped.
	/// </summary>
	public class Task
	{
		readonly IEnumerator routine;
		bool stopped;

		public bool Running { get; private set; }

		public Task(IEnumerator routine)
		{
			this.routine = routine;
			Running = true;
			SingletonMonobehaviour.Instance.StartCoroutine(Run());
		}

		IEnumerator Run()
		{
			while (!stopped && routine.MoveNext()) yield return routine.Current;
			Running = false;
		}

		public void Stop()
		{
			stopped = true;
			Running = false;
		}
	}
}
