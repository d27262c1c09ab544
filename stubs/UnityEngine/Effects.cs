// Stand-in for UnityEngine's Light, LensFlare, ParticleSystem, audio components and NavMeshObstacle: they keep what is set on them.
using System;
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float fadeSpeed { get; set; } = 3f;
    }

    public class NavMeshObstacle : Behaviour
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; set; }
        public bool carving { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped => !isPlaying && !isPaused;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public bool enableEmission { get; set; } = true;
        public float time { get; set; }
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }
        public float emissionRate { get; set; } = 10f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public float startLifetime { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float gravityModifier { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public int maxParticles { get; set; } = 1000;
        public int particleCount { get; private set; }
        public int randomSeed { get; set; }
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
        public void Play(bool withChildren = true) => Each(withChildren, p => { p.isPlaying = true; p.isPaused = false; });
        public void Stop(bool withChildren = true) => Each(withChildren, p => { p.isPlaying = false; p.isPaused = false; });
        public void Pause(bool withChildren = true) => Each(withChildren, p => { if (p.isPlaying) { p.isPlaying = false; p.isPaused = true; } });
        public void Clear(bool withChildren = true) => Each(withChildren, p => p.particleCount = 0);
        public void Simulate(float t, bool withChildren = true, bool restart = true) => Each(withChildren, p => { p.time = restart ? t : p.time + t; p.isPaused = true; p.isPlaying = false; });
        public void Emit(int count) { particleCount = Math.Min(maxParticles, particleCount + Math.Max(0, count)); }
        public bool IsAlive(bool withChildren = true) { bool alive = false; Each(withChildren, p => alive |= p.isPlaying || p.particleCount > 0); return alive; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public int oneShots { get; private set; }
        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip != null && clip.length > 0f && (Time.time - startedAt) * Math.Abs(pitch) >= clip.length) playing = false;
                return playing;
            }
        }
        public void Play() { playing = true; time = 0f; startedAt = Time.time; }
        public void Play(ulong delay) => Play();
        public void Stop() { playing = false; time = 0f; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { oneShots++; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
