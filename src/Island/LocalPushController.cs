/*
 * Collects reserved local push notifications and, when the app pauses, schedules at most one per
 * timing group plus a fixed 24-hour fallback. Callers register a reservation and keep the returned
 * handle; disposing it only marks the entry, and the next pause removes it. Resuming cancels every
 * pending push, so scheduling is redone on each pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Island
{
	public class LocalPushController : MyMonoBehaviour
	{
		public static LocalPushController Instance { get; private set; }

		public class Reservation : IDisposable
		{
			public readonly DateTime Date;
			public readonly Timing Timing;
			public bool IsDisposed { get; private set; }
			public readonly Priority Priority;
			public readonly string Title;
			public readonly string Message;

			public Reservation(
				DateTime date, Timing timing, Priority priority, 
				string title, string message)
			{
				this.Date = date;
				this.Timing = timing;
				this.Priority = priority;
				this.Title = title;
				this.Message = message;
			}

			public void Dispose()
			{
				IsDisposed = true;
			}
		}

		public enum Timing
		{
			/// <summary>
			/// Values are delays in seconds (1800 and 86400); the pause handler adds them to now
			/// for the window and passes them as the push delay.
			/// </summary>
			After30Minutes = 30 * 60,
			After24Hours = 24 * 60 * 60,
		}

		public enum Priority
		{
			/// <summary>
			/// Lower number wins, since the pause handler sorts ascending and takes the first.
			/// </summary>
			First = 1,
			Second = 2,
			Third = 3,
			Fourth = 4,
		}

		/// <summary>
		/// Static, so entries are shared by all instances and outlive the component until disposed
		/// and pruned.
		/// </summary>
		public static List<Reservation> reservations = new List<Reservation>();

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		public IDisposable Register(
			DateTime date, Timing timing, Priority priority, 
			string title, string message)
		{
			var r = new Reservation(date, timing, priority, title, message);
			reservations.Add(r);
			return r;
		}

		protected void OnApplicationPause(bool paused)
		{
			if (paused) {
				reservations.RemoveAll((r) => r.IsDisposed);
				var now = Timer.NowDateTime();
				bool after24hoursPushExists = false;
				foreach (var timings in reservations.GroupBy((r) => r.Timing)) {
					var limit = now.AddSeconds((int)timings.Key);
					// Only dates strictly between now and now plus the group's delay qualify; with
					// After30Minutes, 20 minutes ahead qualifies, 40 does not.
					var max = timings
						.Where((r) => now < r.Date && r.Date < limit)
						.OrderBy((r) => (int)r.Priority)
						.FirstOrDefault();
					if (max != null) {
						string notificationID = string.Format("{0}_{1}", 
							Timer.NowUnixTime(), max.GetHashCode());
						// When the option sits at its minimum, nothing is scheduled, yet the
						// 24-hour flag below is still set.
						if (OptionManager.Instance.PushNotification.Value != 
							OptionManager.Instance.PushNotification.Min) {
							GameManager.Instance.LocalPush.SetLocalPushNotificationOnce(
								notificationID, max.Title + "\v" + max.Message, 
								"トゥモラン", ((int)max.Timing).ToString(), 
								"1", 
								"jingle_game_start.mp3");
						}
						if (max.Timing == Timing.After24Hours) {
							after24hoursPushExists = true;
						}
					}
				}
				// The fallback uses the same 24-hour delay but a fixed message.
				if (!after24hoursPushExists &&
					OptionManager.Instance.PushNotification.Value != 
					OptionManager.Instance.PushNotification.Min) {
					GameManager.Instance.LocalPush.SetLocalPushNotificationOnce(
						"after24hours", 
						"ねぇ、また無人島に遊びにおいでよ！\vキミと一緒にもっと色んな事をしたいんだ！", 
						"トゥモラン", 
						((int)Timing.After24Hours).ToString(), 
						"1", 
						"jingle_game_start.mp3");
				}
			} else {
				GameManager.Instance.LocalPush.CancelAllPushNotification();
			}
		}

		private void OnDestroy()
		{
			Instance = null;
		}
	}
}
