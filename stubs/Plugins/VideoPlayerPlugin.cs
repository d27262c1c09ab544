// Stand-in for the native movie player plug-in: a movie "plays" for Length seconds of engine time (0: it ends at once).
using UnityEngine;

public class VideoPlayerPlugin : MonoBehaviour
{
    public static float Length; // host setting
    float end = float.NegativeInfinity;

    public bool IsPlaying { get { return Time.time < end; } }
    public void Play() { end = Time.time + Length; }
    public void Stop() { end = float.NegativeInfinity; }
}
