// Stand-in for UnityEngine's GameObject: name/tag/layer, active state, components, messages, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true, m_keep, m_asset;
        readonly Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_asset = EngineLoop.assetDepth > 0;
            m_transform = new Transform { m_go = this };
            m_components.Add(m_transform);
            if (!m_asset) EngineLoop.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// The setter accepts any string, whereas Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, whereas Unity rejects layers outside 0 to 31 and reports an
        /// error.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_active;
        public bool activeInHierarchy => !m_destroyed && m_active && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            // On a destroyed object this returns silently, where Unity throws a
            // MissingReferenceException.
            if (m_active == value || m_destroyed) return;
            bool before = activeInHierarchy;
            m_active = value;
            if (activeInHierarchy != before) EngineLoop.Propagate(this, !before);
        }

        public Renderer renderer => GetComponent<Renderer>();
        public Camera camera => GetComponent<Camera>();
        public Animation animation => GetComponent<Animation>();
        public Light light => GetComponent<Light>();

        // ---- components ----
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        public T[] GetComponents<T>() => Comps(typeof(T)).Cast<T>().ToArray();
        IEnumerable<Component> Comps(Type t) => m_components.Where(c => !c.m_destroyed && t.IsInstanceOfType(c)).ToList();

        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
        public Component GetComponentInChildren(Type t) => Tree(false).SelectMany(g => g.Comps(t)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.Comps(typeof(T))).Cast<T>().ToArray();
        /// <summary>
        /// The walk up through the parents ignores whether each GameObject is active, unlike Unity,
        /// which returns components only from active GameObjects here.
        /// </summary>
        public T GetComponentInParent<T>() => (T)(object)Up().SelectMany(g => g.Comps(typeof(T))).FirstOrDefault();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (m_destroyed || !includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_transform.m_children.ToArray())
                foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Up() { for (var t = m_transform; t != null; t = t.m_parent) yield return t.gameObject; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(string className)
        {
            var t = EngineLoop.FindType(className);
            if (t == null) { Debug.LogWarning("AddComponent asking for invalid class name '" + className + "'"); return null; }
            return AddComponent(t);
        }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && !need.IsAbstract && GetComponent(need) == null) AddComponent(need);
            return AddComponentRaw(type);
        }
        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb && !m_asset) { EngineLoop.behaviours.Add(mb); EngineLoop.Wake(mb); }
            return c;
        }
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Deliver(new[] { this }, methodName, value, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Deliver(Tree(false).ToList(), methodName, parameter, options);

        static void Deliver(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in targets)
                if (g.activeInHierarchy)
                    foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
                        if (!mb.m_destroyed && EngineLoop.Send(mb, name, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in Roots().SelectMany(r => r.Tree(false)))
            {
                if (rooted && g.m_transform.m_parent != null || g.name != parts[0]) continue;
                if (parts.Length == 1) return g;
                var t = g.m_transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        internal static IEnumerable<GameObject> Roots() => EngineLoop.objects.Where(g => !g.m_destroyed && g.m_transform.m_parent == null).ToList();
    }
}
