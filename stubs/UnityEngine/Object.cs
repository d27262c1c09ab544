// Stand-in for UnityEngine's Object: identity, Unity's "destroyed equals null", Destroy/Instantiate/Find helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int m_id = ++nextId;
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && m_destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => (object)o == null || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here, so any live object is destroyed; Unity refuses to
        /// destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of whatever hierarchy holds the target, whereas Unity applies
            // DontDestroyOnLoad only to root GameObjects and warns when it is given a child.
            if (!IsNull(go)) go.transform.root.gameObject.m_keep = true;
        }

        public static Object Instantiate(Object original) => Clone(original, false, default, default);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Live(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();

        static IEnumerable<Object> Live(Type t)
        {
            foreach (var go in EngineLoop.objects.ToArray().Reverse())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) yield return go;
                else foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- cloning (Instantiate) ----
        static Object Clone(Object original, bool place, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            EngineLoop.deferDepth++;
            try
            {
                var root = CloneTree(srcGo, null, map, pairs);
                root.name = srcGo.name + "(Clone)";
                if (place) { root.transform.position = pos; root.transform.rotation = rot; }
                else { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
                foreach (var (a, b) in pairs) CopyFields(a, b, a.GetType(), map);
                return (Object)map[original];
            }
            finally { EngineLoop.EndDefer(); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.m_active = src.m_active;
            map[src] = g; map[src.transform] = g.transform;
            var st = src.transform; var t = g.transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = g.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                map[c] = n; pairs.Add((c, n));
            }
            foreach (var ch in st.m_children.ToArray()) CloneTree(ch.gameObject, t, map, pairs);
            return g;
        }

        static readonly Assembly engineAsm = typeof(Object).Assembly;
        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(object), typeof(ValueType) };
        static readonly object Skip = new object();

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && !baseTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Stand-in types (this assembly) copy every field; game scripts copy what Unity serializes.
        static void CopyFields(object from, object to, Type t, Dictionary<object, object> map)
        {
            bool all = t.Assembly == engineAsm;
            foreach (var f in Fields(t))
            {
                if (f.IsLiteral) continue;
                if (!all && (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                var v = CopyValue(f.GetValue(from), all, map);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        /// <summary>
        /// Unlike Unity's serializer, this keeps shared references and cycles by reusing the map
        /// entry. A null field stays null, where Unity fills a null serializable class field with a
        /// new instance. Any struct, delegate or Type is copied as it stands, while Unity leaves
        /// out delegates and custom structs not marked [Serializable].
        /// </summary>
        static object CopyValue(object v, bool all, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || v is Delegate || v is Type) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), all, map); na.SetValue(e == Skip ? null : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) { var c = CopyValue(e, all, map); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (all && v is IDictionary) try { return Activator.CreateInstance(t, v); } catch { return v; }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly || all && t.Assembly == engineAsm)
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = n;
                CopyFields(v, n, t, map);
                return n;
            }
            return all ? v : Skip;
        }

        static Object CloneAsset(Object o)
        {
            var c = (Object)o.MemberwiseClone();
            c.m_id = ++nextId;
            c.m_name = o.m_name + "(Clone)";
            for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v != null && (v is IList || v is IDictionary) && f.FieldType.IsAssignableFrom(v.GetType()))
                        try { f.SetValue(c, Activator.CreateInstance(v.GetType(), v)); } catch { }
                }
            return c;
        }
    }
}
