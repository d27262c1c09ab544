// Stand-in for EasyTouch 3 (EasyTouch, Gesture): reads the engine's touch (or mouse) state each frame and raises the
// static gesture events src subscribes to: taps, long tap, swipe/drag, two-finger swipe/drag, pinch and twist.
using System.Collections.Generic;
using UnityEngine;

public class Gesture
{
    public int fingerIndex, touchCount;
    public Vector2 position, deltaPosition;
    public float deltaPinch, twistAngle;
    public GameObject pickObject;
}

public class EasyTouch : MonoBehaviour
{
    public delegate void GestureHandler(Gesture gesture);
    public static event GestureHandler On_TouchStart, On_TouchUp, On_SimpleTap, On_LongTapStart, On_Swipe, On_Drag,
        On_Swipe2Fingers, On_Drag2Fingers, On_PinchIn, On_PinchOut, On_PinchEnd, On_Twist;

    public static EasyTouch instance;
    /// <summary>
    /// Stored but never read here, so touches over NGUI widgets still raise gestures; the library
    /// uses this flag to skip touches that hit NGUI.
    /// </summary>
    public bool enabledNGuiMode;

    const float MoveTolerance = 10f, LongTapTime = 1f, PinchTolerance = 1f, TwistTolerance = 0.5f;

    class Finger { public int id; public Vector2 start, pos, prev; public float startTime; public bool moved, longTap; public GameObject pick; }

    static readonly List<Finger> fingers = new List<Finger>();
    static bool pinching;
    bool enable = true;                 // this scene's object's on/off state
    static int lastFrame = -1;

    /// <summary>
    /// Gestures are computed from a static engine-loop hook, so events fire even when no EasyTouch
    /// object exists in the scene; the library does this work in the component's own Update.
    /// </summary>
    static EasyTouch() { EngineLoop.BeforeUpdate += Tick; }

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }

    public static void SetEnabled(bool enable) { if (instance != null) instance.enable = enable; }

    public static int GetTouchCount() { return fingers.Count; }

    static void Raise(GestureHandler h, Finger f, int count, Vector2 delta, float pinch = 0, float twist = 0)
    {
        if (h != null) h(new Gesture { fingerIndex = f.id, touchCount = count, position = f.pos, deltaPosition = delta, deltaPinch = pinch, twistAngle = twist, pickObject = f.pick });
    }

    static GameObject Pick(Vector2 pos)
    {
        var cam = Camera.main;
        RaycastHit hit;
        // Picking uses only Camera.main and an unmasked raycast; the library's pick settings for
        // cameras and layers have no counterpart here.
        if (cam != null && Physics.Raycast(cam.ScreenPointToRay(new Vector3(pos.x, pos.y, 0)), out hit)) return hit.collider.gameObject;
        return null;
    }

    static void Tick()
    {
        if (Time.frameCount < lastFrame) { fingers.Clear(); pinching = false; } // the engine was reset
        lastFrame = Time.frameCount;
        if (instance != null && !instance.enable) { fingers.Clear(); pinching = false; return; }

        var down = new List<KeyValuePair<int, Vector2>>();
        foreach (var t in Input.touches)
            if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) down.Add(new KeyValuePair<int, Vector2>(t.fingerId, t.position));
        if (Input.touchCount == 0 && Input.GetMouseButton(0))
            down.Add(new KeyValuePair<int, Vector2>(0, new Vector2(Input.mousePosition.x, Input.mousePosition.y)));

        int before = fingers.Count;
        foreach (var f in fingers.ToArray())
        {
            int i = down.FindIndex(d => d.Key == f.id);
            if (i >= 0) { f.prev = f.pos; f.pos = down[i].Value; continue; }
            fingers.Remove(f);
            if (pinching && fingers.Count < 2) { pinching = false; Raise(On_PinchEnd, f, before, Vector2.zero); }
            Raise(On_TouchUp, f, before, Vector2.zero);
            if (!f.moved && !f.longTap && before == 1) Raise(On_SimpleTap, f, before, Vector2.zero);
        }
        foreach (var d in down)
            if (!fingers.Exists(f => f.id == d.Key))
            {
                var f = new Finger { id = d.Key, start = d.Value, pos = d.Value, prev = d.Value, startTime = Time.time };
                fingers.Add(f);
                f.pick = Pick(f.pos);
                Raise(On_TouchStart, f, down.Count, Vector2.zero);
            }

        if (fingers.Count == 1)
        {
            var f = fingers[0];
            if (!f.moved && (f.pos - f.start).magnitude > MoveTolerance) f.moved = true;
            if (f.moved) Raise(f.pick != null ? On_Drag : On_Swipe, f, 1, f.pos - f.prev);
            else if (!f.longTap && Time.time - f.startTime >= LongTapTime) { f.longTap = true; Raise(On_LongTapStart, f, 1, Vector2.zero); }
        }
        else if (fingers.Count == 2)
        {
            Finger a = fingers[0], b = fingers[1];
            foreach (var f in fingers) f.moved = true;
            Vector2 da = a.pos - a.prev, db = b.pos - b.prev;
            if (da == Vector2.zero && db == Vector2.zero) return;
            var mid = new Finger { id = a.id, pos = (a.pos + b.pos) * 0.5f, pick = a.pick ?? b.pick };
            if (Vector2.Dot(da, db) > 0)
            {
                Raise(mid.pick != null ? On_Drag2Fingers : On_Swipe2Fingers, mid, 2, (da + db) * 0.5f);
                return;
            }
            float pinch = (a.pos - b.pos).magnitude - (a.prev - b.prev).magnitude;
            if (Mathf.Abs(pinch) >= PinchTolerance) { pinching = true; Raise(pinch < 0 ? On_PinchIn : On_PinchOut, mid, 2, Vector2.zero, Mathf.Abs(pinch)); }
            Vector2 v0 = a.prev - b.prev, v1 = a.pos - b.pos;
            float twist = Mathf.Atan2(v0.x * v1.y - v0.y * v1.x, Vector2.Dot(v0, v1)) * Mathf.Rad2Deg;
            if (Mathf.Abs(twist) >= TwistTolerance) Raise(On_Twist, mid, 2, Vector2.zero, 0, twist);
        }
    }
}
