// Stand-in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject: keeps names, the component lists,
// active state, Destroy (== null afterwards), Instantiate (copies the tree) and calls the messages the scripts define by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        string m_Name;
        readonly int m_Id = System.Threading.Interlocked.Increment(ref s_NextId);
        public virtual string name { get => m_Name ?? ""; set => m_Name = value; }
        public int GetInstanceID() => m_Id;
        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override string ToString() => $"{name} ({GetType().FullName})";
        internal static bool Alive(Object o) => o is not null && !o.m_Destroyed;
        /// <summary>As Unity: a destroyed object equals null; two references are equal only when they are the same object.</summary>
        public static bool operator ==(Object a, Object b) => a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            // Called outside a frame, Destroy with no delay takes effect at once here, while Unity
            // always waits until after the current Update loop before destroying.
            if (t > 0f || PlayerLoopHost.inFrame) PlayerLoopHost.QueueDestroy(obj, t);
            else DestroyImmediate(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and any object is destroyed, while Unity refuses to
        /// destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!Alive(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => CloneInto(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => CloneInto(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneInto(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneInto(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneInto(original, parent, true, position, rotation);

        static Object CloneInto(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Objects that are neither GameObject nor Component get a shallow MemberwiseClone, so
            // their arrays and lists are shared with the original, while Unity copies their
            // serialized data into the new object.
            if (src == null) { var o = original.CloneObject(); o.m_Destroyed = false; o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>();
            var copy = src.CloneTree(map);
            copy.name = src.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>().ToList()) c.RemapFields(map);
            if (parent != null) copy.transform.SetParent(parent, worldStays);
            if (pos.HasValue) { copy.transform.position = pos.Value; copy.transform.rotation = rot.Value; }
            if (copy.activeInHierarchy) copy.Activate(true);
            return map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
        static IEnumerable<Object> FindAll(Type type, bool inactive)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!Alive(go) || !(inactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray()) if (Alive(c) && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var so in ScriptableObject.s_All.ToArray()) if (Alive(so) && type.IsInstanceOfType(so)) yield return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        bool m_Active = true;
        /// <summary>
        /// Any int is accepted here, while Unity allows only layers 0 to 31 and reports an error
        /// for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.Attach(this);
            s_All.Add(this);
            if (components != null) foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(bool bare) { s_All.Add(this); }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !m_Destroyed && (m_Transform.parent is null || m_Transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false, while Unity
        /// reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_Active == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Activate(!was);
        }

        internal void Activate(bool on)
        {
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && Alive(b)) { if (on) b.OnActivate(); else b.OnDeactivate(); }
            foreach (Transform ch in m_Transform.m_Children.ToArray()) if (ch.gameObject.m_Active) ch.gameObject.Activate(on);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 }) if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                var old = m_Transform;
                var nt = (Transform)Activator.CreateInstance(type, true);
                nt.CopyPose(old);
                m_Components.Remove(old);
                m_Transform = nt; nt.Attach(this);
                old.m_Destroyed = true;
                return nt;
            }
            // Activator throws for an abstract type or for one it cannot construct, and
            // DisallowMultipleComponent is not checked, while Unity logs an error and returns null
            // for a type it cannot add and refuses a second instance of a component with that
            // attribute.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoopHost.Register(mb);
            if (c is Behaviour b && activeInHierarchy) b.OnActivate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (Alive(c) && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => Alive(c) && c.GetType().Name == type);
        public T[] GetComponents<T>() => m_Components.Where(c => Alive(c) && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => Alive(c) && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy) { var c = GetComponent(type); if (c != null) return c; }
            foreach (Transform ch in m_Transform.m_Children) { var c = ch.gameObject.GetComponentInChildren(type, includeInactive); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(l, includeInactive); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); CollectChildren(result, includeInactive); }
        public void GetComponentsInChildren<T>(List<T> result) => GetComponentsInChildren(false, result);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();
        void CollectChildren<T>(List<T> l, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            l.AddRange(GetComponents<T>());
            foreach (Transform ch in m_Transform.m_Children) ch.gameObject.CollectChildren(l, inactive);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in s_All.ToArray()) if (Alive(r) && r.m_Transform.parent is null && r.name == parts[0]) { var t = r.m_Transform.Find(parts[1]); if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                return null;
            }
            return s_All.FirstOrDefault(g => Alive(g) && g.name == name && g.activeInHierarchy);
        }

        /// <summary>As Unity: OnDisable through the tree, then OnDestroy (each object's components, then its children's),
        /// all while the hierarchy is whole; then the objects are gone and the root leaves its parent.</summary>
        internal void DestroyTree()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) Activate(false);
            DestroyComponents();
            Drop();
            m_Transform.SetParentRaw(null);
        }

        void DestroyComponents()
        {
            foreach (var c in m_Components.ToArray().Reverse()) if (!(c is Transform)) c.DestroyComponent(false);
            foreach (Transform ch in m_Transform.m_Children.ToArray()) ch.gameObject.DestroyComponents();
        }

        void Drop()
        {
            foreach (Transform ch in m_Transform.m_Children) ch.gameObject.Drop();
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var g = new GameObject(true) { name = name, layer = layer, tag = tag, m_Active = m_Active };
            map[this] = g;
            foreach (var c in m_Components)
            {
                if (!Alive(c)) continue;
                // MemberwiseClone copies every field, private and non-serialized ones too, while
                // Unity's Instantiate copies only serialized fields and leaves the rest at the
                // values the new object's initializers give.
                var n = (Component)c.CloneObject();
                n.m_GameObject = g; n.ResetState();
                g.m_Components.Add(n);
                map[c] = n;
                if (c == m_Transform) g.m_Transform = (Transform)n;
                if (n is MonoBehaviour mb) PlayerLoopHost.Register(mb);
            }
            foreach (Transform ch in m_Transform.m_Children) ch.gameObject.CloneTree(map).m_Transform.SetParentRaw(g.m_Transform);
            return g;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public override string name { get => m_GameObject?.name ?? base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public bool CompareTag(string t) => m_GameObject.tag == t;
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => m_GameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public void GetComponentsInChildren<T>(List<T> result) => m_GameObject.GetComponentsInChildren(false, result);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void ResetState() { m_Destroyed = false; }
        internal void DestroyComponent() => DestroyComponent(m_GameObject != null && m_GameObject.activeInHierarchy);
        internal virtual void DestroyComponent(bool wasActive)
        {
            if (m_Destroyed) return;
            if (this is Transform) { m_GameObject.DestroyTree(); return; }
            if (this is Behaviour b) b.OnDestroyed(wasActive);
            m_Destroyed = true;
            m_GameObject?.m_Components.Remove(this);
        }
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] RefFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var r)) return r;
                var l = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.FieldType.IsValueType && f.FieldType != typeof(string)));
                return s_Fields[type] = l.ToArray();
            }
        }
        /// <summary>After the shallow copy of Instantiate: references into the copied tree point at the copies, arrays, lists,
        /// dictionaries and sets are the clone's own, and UnityEvents are new with the persistent listeners, remapped into the
        /// copy (runtime listeners are not copied, as in Unity).</summary>
        internal void RemapFields(Dictionary<Object, Object> map)
        {
            if (this is Transform) return;
            foreach (var f in RefFields(GetType()))
            {
                var v = f.GetValue(this);
                if (v == null) continue;
                if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(this, n); }
                else if (v is Events.UnityEventBase unityEvent) f.SetValue(this, unityEvent.CloneFor(map));
                else if (v is Array a)
                {
                    var na = (Array)a.Clone(); f.SetValue(this, na);
                    if (na.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < na.Length; i++) if (na.GetValue(i) is Object e && map.TryGetValue(e, out var ne)) na.SetValue(ne, i);
                }
                else if (v.GetType().IsGenericType && v.GetType().Namespace == "System.Collections.Generic")
                {
                    var g = v.GetType().GetGenericTypeDefinition();
                    if (g == typeof(List<>))
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType()); f.SetValue(this, nl);
                        foreach (var e in (IList)v) nl.Add(e is Object eo && map.TryGetValue(eo, out var ne) ? ne : e);
                    }
                    else if (g == typeof(Dictionary<,>) || g == typeof(HashSet<>)) f.SetValue(this, Activator.CreateInstance(v.GetType(), v));
                }
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awoken, m_OnEnabled;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken) return;
                if (value) { m_OnEnabled = true; PlayerLoopHost.Send(this, "OnEnable"); }
                else if (m_OnEnabled) { m_OnEnabled = false; PlayerLoopHost.Send(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
        internal override void ResetState() { base.ResetState(); m_Awoken = false; m_OnEnabled = false; }
        internal virtual void OnActivate()
        {
            if (PlayerLoopHost.Defer(this)) return;
            if (!m_Awoken) { m_Awoken = true; PlayerLoopHost.Send(this, "Awake"); }
            if (m_Enabled && !m_OnEnabled && !m_Destroyed && m_GameObject.activeInHierarchy) { m_OnEnabled = true; PlayerLoopHost.Send(this, "OnEnable"); }
        }
        internal virtual void OnDeactivate()
        {
            if (m_OnEnabled) { m_OnEnabled = false; PlayerLoopHost.Send(this, "OnDisable"); }
        }
        internal virtual void OnDestroyed(bool wasActive)
        {
            if (wasActive) OnDeactivate();
            if (m_Awoken) PlayerLoopHost.Send(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started, m_Registered;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal List<PlayerLoopHost.Timer> m_Invokes = new List<PlayerLoopHost.Timer>();
        internal PlayerLoopHost.Messages m_Msg;
        public static void print(object message) => Debug.Log(message);

        internal override void ResetState()
        {
            base.ResetState(); m_Started = false; m_Registered = false; m_Msg = null;
            m_Coroutines = new List<Coroutine>(); m_Invokes = new List<PlayerLoopHost.Timer>();
        }
        internal override void OnDeactivate() { base.OnDeactivate(); StopAllCoroutines(); }
        internal override void OnDestroyed(bool wasActive)
        {
            base.OnDestroyed(wasActive);
            StopAllCoroutines(); m_Invokes.Clear();
            PlayerLoopHost.Unregister(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = PlayerLoopHost.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var c = StartCoroutine(r); c.m_Method = methodName; return c;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in m_Coroutines.ToArray()) if (c.m_Method == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); m_Coroutines.Clear(); }

        public void Invoke(string methodName, float time) => m_Invokes.Add(new PlayerLoopHost.Timer { method = methodName, next = Time.time + time, interval = -1 });
        /// <summary>
        /// A repeat rate of zero or less is accepted here and later run at least 1e-4 seconds
        /// apart, while Unity throws for a repeat rate that is too small.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => m_Invokes.Add(new PlayerLoopHost.Timer { method = methodName, next = Time.time + time, interval = repeatRate });
        public void CancelInvoke() => m_Invokes.Clear();
        public void CancelInvoke(string methodName) => m_Invokes.RemoveAll(t => t.method == methodName);
        public bool IsInvoking() => m_Invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_Invokes.Any(t => t.method == methodName);
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();
        public ScriptableObject() { lock (s_All) s_All.Add(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoopHost.Send(so, "Awake"); PlayerLoopHost.Send(so, "OnEnable");
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class MissingComponentException : Exception { public MissingComponentException(string message) : base(message) { } }
}
