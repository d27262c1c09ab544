// Stand-in for UnityEngine's inspector attributes, GUILayer/FlareLayer, ScriptableObject, TextAsset, Android bridge, GUI/GUILayout and Gizmos (draw nothing).
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        public TextAsset(byte[] bytes) { m_bytes = bytes ?? new byte[0]; }
        public byte[] bytes => m_bytes;
    }

    /// <summary>
    /// Every constructor, call and field read here does nothing: void calls return at once and
    /// typed ones give default(T) (0, false or null), while Unity's class talks to the Java VM on
    /// Android.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public T Get<T>(string fieldName) => default;
        public T GetStatic<T>(string fieldName) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        static string clicked;
        /// <summary>The host's click on the button that shows text: in the next OnGUI pass the first such button answers true.</summary>
        public static void SimulateClick(string text) { clicked = text; }
        internal static void Clear() { clicked = null; }
        /// <summary>
        /// Draws nothing and ignores the options; it answers true once for the text given to
        /// SimulateClick and then resets, whereas Unity's button answers true when the user clicks
        /// it.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            if (text != clicked) return false;
            clicked = null;
            return true;
        }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
