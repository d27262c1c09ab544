using System;
using UnityEngine;

namespace Island
{
    /// <summary>
    /// Time of day and weather of a 3D scene. Time runs TimeRate times faster than real time while
    /// AutoProgress is on; cloud, rain and fog keep the levels last set (no sky is drawn here).
    /// </summary>
    public class WeatherManager : MonoBehaviour
    {
        public DateTime CurrentTime { get; private set; }
        public bool AutoProgress { get; set; }
        public int TimeRate { get; set; }
        public float CloudLevel { get; private set; }
        public float CloudSpeedLevel { get; private set; }
        public float RainLevel { get; private set; }
        public float FogLevel { get; private set; }

        void Awake()
        {
            CurrentTime = DateTime.Today.AddHours(12);
            TimeRate = 1;
        }

        /// <summary>
        /// Sets the clock to the given hour of today.
        /// </summary>
        public void ApplyTime(int hour)
        {
            CurrentTime = DateTime.Today.AddHours(hour);
        }

        void Update()
        {
            if (AutoProgress) CurrentTime = CurrentTime.AddSeconds(Time.deltaTime * TimeRate);
        }

        public void Cloud(float level) { CloudLevel = level; }
        public void CloudSpeed(float level) { CloudSpeedLevel = level; }
        public void Rain(float level) { RainLevel = level; }

        public void RainWithDuration(float level, TimeSpan duration)
        {
            RainLevel = level;
            Invoke("StopRain", (float)duration.TotalSeconds);
        }

        public void FogWithDuration(float level, TimeSpan duration)
        {
            FogLevel = level;
            Invoke("StopFog", (float)duration.TotalSeconds);
        }

        void StopRain() { RainLevel = 0; }
        void StopFog() { FogLevel = 0; }
    }
}
