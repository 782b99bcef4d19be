// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform and
// RectTransform: a destroyed object compares equal to null, every object carries a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string nm;
        public string name { get => this is Component c && c.gameObject is not null ? c.gameObject.nm : nm; set { if (this is Component c && c.gameObject is not null) c.gameObject.nm = value; else nm = value; } }
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the short type name, as "Menu (GameObject)"; Unity's ToString uses the full name,
        /// as "Menu (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) => EngineRuntime.MarkDestroy(o);
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // Marks the root of whatever object is passed; Unity applies DontDestroyOnLoad only to
            // root objects and warns when it is given a child.
            if (go) go.transform.root.gameObject.dontDestroy = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Views.Clone(original);
        public static Object FindObjectOfType(Type t) =>
            EngineRuntime.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).FirstOrDefault(c => t.IsInstanceOfType(c));
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> comps = new List<Component>();
        [NonSerialized] internal bool active = true, prefab, dontDestroy;
        [NonSerialized] internal System.Text.Json.JsonElement? view; // prefab views are rebuilt from this on Instantiate
        [NonSerialized] internal RectTransform rt;

        public GameObject(string name)
        {
            this.name = name;
            rt = new RectTransform { gameObject = this };
            comps.Add(rt);
            EngineRuntime.all.Add(this);
        }
        public Transform transform => rt;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (rt.parent == null ? !prefab && !destroyed : rt.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineRuntime.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return rt;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            comps.Add(c);
            if (c is MonoBehaviour mb) EngineRuntime.behaviours.Add(mb);
            EngineRuntime.Sync(this);
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public Component GetComponent(string type) => comps.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        // The object itself first, then its children that are active themselves.
        public T GetComponentInChildren<T>() => (T)(object)InChildren(typeof(T));
        Component InChildren(Type t)
        {
            var c = GetComponent(t);
            if (c != null) return c;
            foreach (var ch in rt.children.ToList())
                if (ch.gameObject.activeSelf && (c = ch.gameObject.InChildren(t)) != null) return c;
            return null;
        }

        // Calls the named method (any visibility) on every MonoBehaviour of this object; one argument if it takes one.
        public void SendMessage(string methodName, object value = null)
        {
            bool found = false;
            // The receivers are called even when this object is inactive in the hierarchy; Unity
            // sends no message to an inactive object.
            foreach (var mb in comps.OfType<MonoBehaviour>().ToList())
                if (EngineRuntime.Method(mb.GetType(), methodName) != null)
                {
                    found = true;
                    EngineRuntime.Call(mb, methodName, value);
                }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // The first active object of that name, root by root.
        public static GameObject Find(string name) =>
            EngineRuntime.RootObjects.SelectMany(r => r.transform.Walk()).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go?.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string type) => go.GetComponent(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool en = true;
        public bool enabled { get => en; set { if (en == value) return; en = value; EngineRuntime.Sync(gameObject); } }
        public bool isActiveAndEnabled => en && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;      // what the top routine yielded last
        internal float until;      // WaitForSeconds end time
        internal int frame;        // frame of the last resume
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onState;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            EngineRuntime.routines.Add(co);
            EngineRuntime.Advance(co);
            return co;
        }
        public void StopAllCoroutines() { foreach (var c in EngineRuntime.routines) if (c.owner == this) c.done = true; }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 eulerAngles { get; set; }
        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        /// <summary>
        /// Adds each Euler component and wraps it with %, so the result can be negative (for
        /// example -30 stays -30). Unity composes the rotation as a quaternion in local space,
        /// which gives a different result once more than one axis turns.
        /// </summary>
        public void Rotate(Vector3 e) => eulerAngles = new Vector3((eulerAngles.x + e.x) % 360, (eulerAngles.y + e.y) % 360, (eulerAngles.z + e.z) % 360);
        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// worldPositionStays is ignored, and localPosition stays as it is. When it is true, Unity
        /// changes the local position, rotation and scale so that the world ones stay the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var a = p; a != null; a = a.parentT) if (a == this) return;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            EngineRuntime.Sync(gameObject);
        }
        // Direct children by name (inactive too); "a/b" walks down.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal IEnumerable<GameObject> Walk()
        {
            yield return gameObject;
            foreach (var c in children.ToList()) foreach (var g in c.Walk()) yield return g;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
    }
}
