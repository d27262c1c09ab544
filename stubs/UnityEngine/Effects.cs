// Stand-in for UnityEngine's Light, LensFlare, ParticleSystem, audio components and NavMeshObstacle: they keep what is set on them.
using System;
namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public class NavMeshObstacle : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool loop { get; set; } = true;
        public float time { get; set; }
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public float emissionRate { get; set; } = 10f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public int particleCount { get; private set; }
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
        /// <summary>
        /// Play and Stop only set the state flags, so unlike Unity no particles are emitted and
        /// particleCount stays 0.
        /// </summary>
        public void Play(bool withChildren = true) => Each(withChildren, p => { p.isPlaying = true; p.isPaused = false; });
        public void Stop(bool withChildren = true) => Each(withChildren, p => { p.isPlaying = false; p.isPaused = false; });
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        /// <summary>
        /// Play only records that it started and resets time, and unlike Unity no sound is
        /// produced.
        /// </summary>
        public void Play() { playing = true; time = 0f; startedAt = Time.time; }
        public void Stop() { playing = false; time = 0f; }
    }

    public class AudioListener : Behaviour
    {
    }
}
