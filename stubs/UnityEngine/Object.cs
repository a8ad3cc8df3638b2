// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, ScriptableObject and copying (Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Unity's "fake null": a destroyed object equals null and converts to false.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj) EngineHost.doomed.Add(obj); }
        /// <summary>
        /// This does nothing in this stub. Unity instead keeps the target from being destroyed when
        /// a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.objects.Where(g => g.inScene && !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.comps.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copy(original, null, position, rotation);

        /// <summary>
        /// A GameObject (or a component's whole GameObject) is copied with its hierarchy; references
        /// inside the copy point at the copies. The copy is in the scene and wakes as a new object.
        /// </summary>
        static T Copy<T>(T original, Transform parent, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = (Object)Create(original.GetType());
                Copier.CopyFields(original, o, map);
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            GameObject copy = CloneTree(src, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component c) Copier.CopyFields(c, kv.Value, map);
            copy.name = src.name + "(Clone)";
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            else { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            EngineHost.Wake(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, active = src.active };
            map[src] = go;
            foreach (var c in src.comps)
            {
                Component cc = c is Transform ? go.transform : go.Attach((Component)Create(c.GetType()));
                if (c is RectTransform && !(cc is RectTransform)) cc = go.ToRect();
                map[c] = cc;
            }
            foreach (var child in src.transform.kids)
                CloneTree(child.gameObject, map).transform.Reparent(go.transform);
            return go;
        }

        internal static object Create(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
    }

    /// <summary>Unity's serialization rules, used for copies and for JsonUtility.</summary>
    static class Copier
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();
        static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        static bool Engine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || t.IsDefined(typeof(CompilerGeneratedAttribute));

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return Engine(t) || t.IsDefined(typeof(SerializableAttribute));
        }

        /// <summary>
        /// Public or [SerializeField] instance fields of a serializable type; the engine's own types
        /// keep all fields that are not [NonSerialized].
        /// </summary>
        internal static FieldInfo[] Fields(Type type, bool unityRules = false)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, unityRules), out var f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && !bases.Contains(t); t = t.BaseType)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!fi.IsDefined(typeof(NonSerializedAttribute)) && (!unityRules && Engine(t)
                            || !fi.IsInitOnly && (fi.IsPublic || fi.IsDefined(typeof(SerializeField))) && Serializable(fi.FieldType)))
                            list.Add(fi);
                return cache[(type, unityRules)] = list.ToArray();
            }
        }

        /// <summary>
        /// As after loading a scene or asset: a serialized field left null holds an empty string,
        /// array or list, or a new instance of its serializable class.
        /// </summary>
        internal static void Init(object o, int depth = 0)
        {
            if (depth > 7 || o is IEnumerable || Engine(o.GetType())) return;
            foreach (var f in Fields(o.GetType(), true))
            {
                Type t = f.FieldType;
                if (f.GetValue(o) != null || t.IsAbstract || typeof(Object).IsAssignableFrom(t)) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Object.Create(t);
                Init(v, depth + 1);
                f.SetValue(o, v);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
            if (src is Behaviour b) ((Behaviour)dst).on = b.on;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate d: return Remap(d, map);
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            Type t = v.GetType();
            if (t.IsValueType || !Engine(t) && !(Serializable(t) && t.IsDefined(typeof(SerializableAttribute)))) return v;
            if (map.TryGetValue(v, out var done)) return done;
            var c = map[v] = Object.Create(t);
            CopyFields(v, c, map);
            return c;
        }

        /// <summary>A listener on an object inside the copy is bound to that object's copy.</summary>
        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var p in d.GetInvocationList())
            {
                object target = p.Target is Object o && map.TryGetValue(o, out var m) ? m
                    : p.Target != null && p.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute)) ? CopyValue(p.Target, map)
                    : p.Target;
                r = Delegate.Combine(r, target == p.Target ? p : Delegate.CreateDelegate(p.GetType(), target, p.Method));
            }
            return r;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true;
        internal bool asset;
        /// <summary>False for a registered prefab and everything under it.</summary>
        internal bool inScene => !asset && (transform.par == null || transform.par.gameObject.inScene);
        /// <summary>
        /// Any string is accepted here. Unity throws when a tag is set that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            EngineHost.objects.Add(this);
        }

        public Transform transform => (Transform)comps[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.par == null || transform.par.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>Sends OnEnable/OnDisable (and a first Awake) to what becomes active or inactive.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            Copier.Init(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
            return c;
        }

        internal RectTransform ToRect()
        {
            var old = transform;
            var rt = new RectTransform { go = this, lp = old.lp, lr = old.lr, ls = old.ls, par = old.par, kids = old.kids };
            comps[0] = rt;
            if (old.par != null) old.par.kids[old.par.kids.IndexOf(old)] = rt;
            foreach (var k in rt.kids) k.par = rt;
            return rt;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform as RectTransform ?? ToRect();
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour mb && inScene && activeInHierarchy) EngineHost.WakeOne(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool all, List<T> list)
        {
            if (!all && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var k in t.kids) Collect(k, all, list);
        }
        /// <summary>
        /// In this stub, parents are searched whatever their active state. By default, Unity
        /// returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.par)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }

        /// <summary>An active scene object by name, or by a path "a/b/c" (leading "/" for a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var g in EngineHost.objects)
            {
                if (!g.inScene || g.destroyed || !g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.transform;
                int i = parts.Length - 2;
                for (; i >= 0 && t.par != null && t.par.name == parts[i]; i--) t = t.par;
                if (i < 0 && (!name.StartsWith("/") || t.par == null)) return g;
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        /// <summary>Sends OnEnable/OnDisable to a MonoBehaviour on an active object.</summary>
        public bool enabled
        {
            get => on;
            set { if (on != value) { on = value; if (this is MonoBehaviour mb) EngineHost.EnabledChanged(mb); } }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance here, whereas Unity calls both when it
        /// creates a ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Copier.Init(o);
            return o;
        }
    }
}
