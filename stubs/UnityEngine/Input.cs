// Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode: state that the host sets between frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        Escape = 27
    }

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
        {
            this.fingerId = fingerId; this.position = position; this.phase = phase;
        }
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 mouse;
        static bool held, prevHeld, down, up;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        static readonly HashSet<string> buttons = new HashSet<string>();

        // ---- host setters ----
        public static void SetMouse(Vector3 position, bool buttonDown) { mouse = position; held = buttonDown; }
        public static void SetTouches(params Touch[] touches) => current = touches ?? new Touch[0];
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetButton(string buttonName, bool down) { if (down) buttons.Add(buttonName); else buttons.Remove(buttonName); }

        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Only button 0 is tracked, so this and GetMouseButtonUp give false for any other index,
        /// where Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static int touchCount => current.Length;
        public static Touch[] touches => (Touch[])current.Clone();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// An unknown name just gives false here, unlike Unity, which throws an ArgumentException
        /// for a button not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);

        internal static void BeginFrame()
        {
            down = held && !prevHeld; up = !held && prevHeld; prevHeld = held;
            keysDown.Clear(); keysDown.UnionWith(keys.Except(prevKeys));
            keysUp.Clear(); keysUp.UnionWith(prevKeys.Except(keys));
            prevKeys.Clear(); prevKeys.UnionWith(keys);
        }

        internal static void EndFrame()
        {
            down = up = false; keysDown.Clear(); keysUp.Clear();
            current = current.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        internal static void Reset()
        {
            mouse = Vector3.zero; held = prevHeld = down = up = false;
            keys.Clear(); buttons.Clear(); prevKeys.Clear(); keysDown.Clear(); keysUp.Clear(); current = new Touch[0];
        }
    }
}
