/*
 * Keeps a clock seeded with a server Unix time and advanced by Unity's real time since startup,
 * read through static methods. Pause freezes the reading at the pause moment until Restart, and
 * NowUnixTimeDouble returns 0 before Init.
 */
using UnityEngine;
using System;

namespace Island {
	public class Timer {
		public static Timer Instance;

		public static bool Ready {
			get {
				return Instance != null;
			}
		}

		public static void Init(int time){
			Instance = new Timer (time);
		}

		public static void Pause(){
			Instance.realtimeSinceStartupToPause = Time.realtimeSinceStartup;
			Instance.paused = true;
		}

		public static void Restart(){
			Instance.realtimeSinceStartupToPause = 0;
			Instance.paused = false;
		}

		int serverUnixTime;
		float realtimeSinceStartupToLogin;

		bool paused = false;
		float realtimeSinceStartupToPause;

		Timer (int serverUnixTiem) {
			Instance = this;
			serverUnixTime = serverUnixTiem;
			realtimeSinceStartupToLogin = Time.realtimeSinceStartup;
		}

		public static int NowUnixTime() {
			return (int)NowUnixTimeDouble ();
		}

		public static double NowUnixTimeDouble() {
			if (Instance != null) {
				// While paused, the stored pause moment stands in for the current real time.
				float realtimeNow = Instance.paused ? Instance.realtimeSinceStartupToPause : Time.realtimeSinceStartup;
				double diff = realtimeNow - Instance.realtimeSinceStartupToLogin;
				return Instance.serverUnixTime + diff;
			} else {
				return 0;
			}
		}

		public static DateTime NowDateTime() {
			var now = NowUnixTimeDouble ();
			return UnixTimeToDateTimeDouble(now);
		}

		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// The rate makes 70 real minutes equal one island day: 4200 / 86400 is about 0.0486.
		/// Dividing one real hour (3600 s) by it gives about 74057 s, roughly 20.6 island hours.
		/// </summary>
		public static DateTime NowIslandTime(){
			// 24 * 60 * 60 => 24 * 60(*60);
			double islandTimeRate =  60 * 70 / 24.0 / 60 / 60;

			var unixSpan = NowUnixTimeDouble () / islandTimeRate;
			return UnixEpoch + TimeSpan.FromSeconds (unixSpan);
		}

		/// <summary>
		/// Same conversion, with the real minutes per island day as a parameter. At the default, a
		/// span of 70 real minutes becomes 24 hours.
		/// </summary>
		public static TimeSpan ConvertToIslandSpan(TimeSpan realSpan, double timeRate = 70){
			double islandTimeRate = 60 * timeRate / 24.0f / 60 / 60;
			return TimeSpan.FromSeconds (realSpan.TotalSeconds / islandTimeRate);
		}
			


		public static DateTime UnixTimeToDateTime(int unixTime){
			return UnixTimeToDateTimeDouble (unixTime);
		}

		public static DateTime UnixTimeToDateTimeDouble(double unixTime){
			// UTC => Date なので日本時間+9H
			return UnixEpoch.AddSeconds (unixTime).AddHours (9);
		}

		void OnDestroy(){
			Instance = null;
		}
	}
}
