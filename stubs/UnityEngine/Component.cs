// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (coroutines, Invoke, messages).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public override string name { get => m_go != null ? m_go.name : base.name; set { if (m_go != null) m_go.name = value; else base.name = value; } }
        public string tag { get => m_go?.tag; set => m_go.tag = value; }
        public bool CompareTag(string tag) => m_go.tag == tag;

        public Renderer renderer => GetComponent<Renderer>();
        public Camera camera => GetComponent<Camera>();
        public Animation animation => GetComponent<Animation>();
        public Light light => GetComponent<Light>();

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public Component GetComponent(string type) => m_go.GetComponent(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_go.GetComponents(type);
        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
        public Component GetComponentInChildren(Type type) => m_go.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_go.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => m_go.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value) => m_go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_go.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_go.SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_go.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_go.BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_go.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !mb.m_destroyed)
                {
                    if (value) EngineLoop.Wake(mb);
                    else if (mb.m_live) { mb.m_live = false; EngineLoop.Call(mb, "OnDisable"); }
                }
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_live, m_started;
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var r = EngineLoop.Invoke(this, methodName, value, value != null) as IEnumerator;
            if (r == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return EngineLoop.StartCoroutine(this, r, methodName);
        }
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_name == methodName);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.m_root == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.mb, this));
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.mb, this) && i.name == methodName);
        public bool IsInvoking() => EngineLoop.invokes.Exists(i => ReferenceEquals(i.mb, this));
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Exists(i => ReferenceEquals(i.mb, this) && i.name == methodName);
    }
}
