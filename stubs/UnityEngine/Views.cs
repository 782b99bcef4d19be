// Stand-in for Unity's scene and prefab assets: Resources, SceneManager and the JSON view loader behind them,
// plus Instantiate (prefabs rebuilt from their view, live objects deep-copied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(GameObject));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            // Any path yields a Sprite, cached per path, even with no asset behind it, whereas
            // Unity returns null for a missing asset.
            if (type == typeof(Sprite)) return Views.Placeholder(path);
            var go = Views.Prefab(path);
            return go == null || type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
        }
        /// <summary>
        /// Always empty, whatever the path, unlike Unity, which returns every asset of type T in
        /// that folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new T[0]; // the project holds no art
    }

    static class Views
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        static Dictionary<string, Type> types;
        static readonly JsonSerializerOptions opt = new JsonSerializerOptions { IncludeFields = true };
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Clear() { prefabs.Clear(); sprites.Clear(); }

        internal static Sprite Placeholder(string path)
        {
            if (!sprites.TryGetValue(path, out var s) || !s) sprites[path] = s = new Sprite { name = path };
            return s;
        }

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out var go) && go) return go;
            string file = Path.Combine(EngineRuntime.AssetsPath, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var el = JsonDocument.Parse(File.ReadAllText(file)).RootElement.Clone();
            go = Build(new[] { el }, null, true)[0];
            go.view = el;
            return prefabs[path] = go;
        }

        internal static void LoadScene(string name)
        {
            string file = Path.Combine(EngineRuntime.AssetsPath, "Scenes", name + ".json");
            if (!File.Exists(file)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no " + file); return; }
            var roots = Build(JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("roots").EnumerateArray().ToArray(), null, false);
            foreach (var r in roots) EngineRuntime.Sync(r);
        }

        // Builds objects, then sets all view fields, with Awake held back until the caller's Sync.
        static List<GameObject> Build(IList<JsonElement> roots, GameObject parent, bool prefab)
        {
            var made = new List<GameObject>();
            var fields = new List<(JsonElement, Component)>();
            EngineRuntime.suspend++;
            try
            {
                foreach (var el in roots) made.Add(Make(el, parent, prefab, fields));
                foreach (var (el, c) in fields) SetFields(c, el, made);
            }
            finally { EngineRuntime.suspend--; }
            return made;
        }

        static GameObject Make(JsonElement el, GameObject parent, bool prefab, List<(JsonElement, Component)> fields)
        {
            var go = new GameObject(Str(el, "name") ?? "GameObject") { prefab = prefab && parent == null };
            if (parent != null) go.transform.SetParent(parent.transform);
            if (el.TryGetProperty("active", out var a)) go.active = a.GetBoolean();
            var claimed = new HashSet<Component>();
            if (el.TryGetProperty("components", out var cs))
                foreach (var ce in cs.EnumerateArray())
                {
                    var t = TypeOf(Str(ce, "type"));
                    if (t == null) { Debug.LogError("View: unknown component type " + Str(ce, "type")); continue; }
                    var c = go.comps.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                    claimed.Add(c);
                    fields.Add((ce, c));
                }
            if (el.TryGetProperty("children", out var ch))
                foreach (var ce in ch.EnumerateArray()) Make(ce, go, prefab, fields);
            return go;
        }

        static string Str(JsonElement el, string p) => el.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        internal static Type TypeOf(string name)
        {
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                var asms = new List<Assembly> { typeof(Object).Assembly };
                foreach (var n in new[] { "uAudio", "Assembly-CSharp" })
                    try { asms.Add(Assembly.Load(n)); } catch (Exception) { }
                asms.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")));
                foreach (var t in asms.Distinct().SelectMany(x => x.GetTypes()))
                    if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition) types.TryAdd(t.Name, t);
            }
            return name != null && types.TryGetValue(name, out var r) ? r : null;
        }

        static void SetFields(Component c, JsonElement el, List<GameObject> roots)
        {
            foreach (var p in el.EnumerateObject())
            {
                if (p.Name == "type") continue;
                FieldInfo f = null; PropertyInfo pr = null;
                for (var t = c.GetType(); t != null && f == null && pr == null; t = t.BaseType)
                { f = t.GetField(p.Name, All); pr = f == null ? t.GetProperty(p.Name, All) : null; }
                var mt = f?.FieldType ?? pr?.PropertyType;
                if (mt == null) { Debug.LogError("View: " + c.GetType().Name + " has no member " + p.Name); continue; }
                try
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(mt))
                    {
                        var ev = (UnityEventBase)(f != null ? f.GetValue(c) : pr.GetValue(c));
                        if (ev == null) { ev = (UnityEventBase)Activator.CreateInstance(mt, true); if (f != null) f.SetValue(c, ev); else pr.SetValue(c, ev); }
                        foreach (var call in p.Value.EnumerateArray()) ev.persistent.Add(Persistent(call, roots));
                        continue;
                    }
                    var v = Value(p.Value, mt, roots);
                    if (f != null) f.SetValue(c, v); else pr.SetValue(c, v);
                }
                catch (Exception e) { Debug.LogError("View: " + c.GetType().Name + "." + p.Name + ": " + e.Message); }
            }
        }

        static PersistentCall Persistent(JsonElement call, List<GameObject> roots)
        {
            var go = Ref(Str(call, "ref"), roots);
            string tn = Str(call, "type"), mn = Str(call, "method");
            Object target = tn == null || tn == "GameObject" ? go : go.GetComponent(tn);
            bool hasArg = call.TryGetProperty("arg", out var arg);
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.Name == mn && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length == (hasArg ? 1 : 0) ? 0 : 1).First();
            var ps = m.GetParameters();
            return new PersistentCall { target = target, method = m, args = ps.Length == 1 && hasArg ? new[] { Value(arg, ps[0].ParameterType, roots) } : null };
        }

        static GameObject Ref(string path, List<GameObject> roots)
        {
            int i = path.IndexOf('/');
            var root = roots.FirstOrDefault(r => r.name == (i < 0 ? path : path.Substring(0, i)));
            var go = i < 0 ? root : root?.transform.Find(path.Substring(i + 1))?.gameObject;
            if (go == null) throw new Exception("no object at " + path);
            return go;
        }

        static object Value(JsonElement v, Type t, List<GameObject> roots)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t);
            if (v.ValueKind == JsonValueKind.Array && (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color)))
            {
                var n = v.EnumerateArray().Select(x => x.GetSingle()).Concat(new[] { 0f, 0f, 0f, 1f }).ToArray();
                return t == typeof(Vector2) ? new Vector2(n[0], n[1]) : t == typeof(Vector3) ? new Vector3(n[0], n[1], n[2]) : (object)new Color(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(Sprite) && v.ValueKind == JsonValueKind.String) return Placeholder(v.GetString());
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.Object)
            {
                GameObject go = Str(v, "ref") is string r ? Ref(r, roots) : Prefab(Str(v, "prefab"));
                if (go == null) throw new Exception("no prefab " + Str(v, "prefab"));
                return t.IsAssignableFrom(typeof(GameObject)) ? go : go.GetComponent(t) ?? throw new Exception("no " + t.Name + " on " + go.name);
            }
            if (t.IsArray && v.ValueKind == JsonValueKind.Array)
            {
                var items = v.EnumerateArray().ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Value(items[i], t.GetElementType(), roots), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && v.ValueKind == JsonValueKind.Array)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) list.Add(Value(x, t.GetGenericArguments()[0], roots));
                return list;
            }
            return JsonSerializer.Deserialize(v.GetRawText(), t, opt);
        }

        // Instantiate: a prefab (root of a view) is rebuilt from its view; anything else is deep-copied,
        // with references into the copied tree pointing at the copies.
        internal static Object Clone(Object original)
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (!src) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject/Component.");
            GameObject copy;
            var map = new Dictionary<Object, Object>();
            if (src.view is JsonElement view)
            {
                // A prefab's copy is rebuilt from the JSON it was loaded from, so changes made at
                // runtime to the loaded prefab object do not reach the copy, whereas Unity's
                // Instantiate copies the object's current serialized values.
                copy = Build(new[] { view }, null, false)[0];
                map[src] = copy;
                if (original is Component oc) map[oc] = copy.comps[src.comps.IndexOf(oc)];
            }
            else
            {
                EngineRuntime.suspend++;
                try
                {
                    var pairs = new List<(Component, Component)>();
                    copy = CopyTree(src, null, map, pairs);
                    foreach (var (a, b) in pairs) CopyFields(a, b, map);
                }
                finally { EngineRuntime.suspend--; }
            }
            copy.name = src.name + "(Clone)";
            EngineRuntime.Sync(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { active = src.active };
            if (parent != null) go.transform.SetParent(parent.transform);
            map[src] = go;
            foreach (var c in src.comps.Where(x => !x.destroyed))
            {
                var d = c is Transform ? go.transform : go.comps.FirstOrDefault(x => x.GetType() == c.GetType() && !map.ContainsValue(x)) ?? go.AddComponent(c.GetType());
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform ch in src.transform) CopyTree(ch.gameObject, go, map, pairs);
            return go;
        }

        static void CopyFields(Component a, Component b, Dictionary<Object, Object> map)
        {
            // Public fields of any type are copied, and any reference that is not a UnityEngine
            // Object, event, list or non-primitive array is shared between original and clone
            // (Remap returns it unchanged), whereas Unity leaves fields of types it cannot
            // serialize, such as a Dictionary, at whatever value the clone's own initializer
            // gives.
            for (var t = a.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly))
                        f.SetValue(b, Remap(f.GetValue(a), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneFor(x => (Object)Remap(x, map));
                case Array arr when !(arr.GetType().GetElementType().IsPrimitive):
                    var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) na.SetValue(Remap(arr.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                default: return v;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Only records the name, and Step does the load, but Step destroys the current roots that
        /// are not marked to survive before it looks for the scene file, so an unknown name leaves
        /// an empty scene and logs an error, whereas Unity logs an error and keeps the current
        /// scene.
        /// </summary>
        public static void LoadScene(string sceneName) => EngineRuntime.pendingScene = sceneName;
    }
}
