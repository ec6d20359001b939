// Stand-in for Unity's serialized scenes and prefabs (the view reader): builds GameObject trees from the JSON
// views under Assets/ through the engine stand-in's public API, and runs the asset stand-ins' deferred work.
//
// VIEW FORMAT (scenes: Assets/Scenes/<Name>.json; prefabs: files named in the Addressables catalog)
//   A view is one object node (a prefab) or {"objects": [node, ...]} (a scene's root objects). Comments allowed.
//   node:  { "name": "Canvas", "tag": "Canvas", "layer": 5, "active": true,
//            "position": [x,y,z], "rotation": [x,y,z] (Euler degrees) or [x,y,z,w], "scale": [x,y,z],   (local)
//            "components": [ {"TypeName": {member: value, ...}}, "TypeName", ... ],
//            "children": [node, ...],
//            "prefab": "<address>" }   (optional, children only: the node is an instance of that prefab)
//   TypeName: full ("Torrevan.UI.GSLogin") or simple ("GSLogin") type name, looked up in every loaded assembly.
//   A component the GameObject already has (Transform, or one added by [RequireComponent]) is reused;
//   "RectTransform" turns the Transform into a RectTransform.
//   member: a public or [SerializeField] field, else a settable property, else any field of that name.
//   value, by the member's type:
//     number / string / bool / enum name; [a,b,...] for Vector2/3/4, Quaternion, Color, Rect, Vector2Int (ctor args);
//     arrays and List<T> as JSON arrays; other classes/structs as JSON objects of their members;
//     {"ref": "Root/Child/Grandchild"} - an object of this view (path from a top-level node's name), as the
//         GameObject, its Transform or its component of the member's type; "component": "TypeName" picks one;
//     {"asset": "<address>"} - a prefab from the catalog (GameObject or a component on it), or any other asset;
//     for an art/data asset member (Sprite, AudioClip, ...) a plain string is its address: a blank placeholder
//         named after it (the catalog's entry for that address, if any, gives its field values);
//     {"type": "AnimationClip", "name": "AM_Born", "length": 0.5} - an inline blank asset with member values;
//     AssetReference: "<address>";
//     UnityEvent (e.g. Button "onClick"): [{"target": "<path>", "component": "TypeName", "method": "OnStartBtnClick"}]
//         (persistent listeners; optional "argument": a fixed int/float/string/bool).
//   Objects are built inactive, every member is set, then the top-level nodes are activated (Awake/OnEnable),
//   so Awake already sees its references, as with Unity's deserialization.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Views
    {
        // ---------------- deferred work (completes asset operations on a later frame) ----------------
        sealed class Pending { public Func<bool> step; public int frame; }
        static readonly List<Pending> s_Pending = new List<Pending>();
        static GameObject s_PumpObject, s_PrefabHolder;

        internal sealed class Pump : MonoBehaviour
        {
            void Update() { Tick(); }
        }

        // Runs step once per frame, from the next frame on, until it returns true.
        internal static void Schedule(Func<bool> step)
        {
            s_Pending.Add(new Pending { step = step, frame = Time.frameCount });
            if (!s_PumpObject)
            {
                s_PumpObject = new GameObject("[StandIn asset loader]");
                s_PumpObject.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(s_PumpObject);
                s_PumpObject.AddComponent<Pump>();
            }
        }

        internal static void Tick()
        {
            for (int i = 0; i < s_Pending.Count; i++)
            {
                var p = s_Pending[i];
                if (p.frame >= Time.frameCount) continue;
                bool done;
                try { done = p.step(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) { s_Pending.Remove(p); i--; }
            }
        }

        // Drops every scene, catalog and prefab state (StandIn.Engine.Reset calls it).
        public static void Reset()
        {
            s_Pending.Clear();
            s_PumpObject = null; s_PrefabHolder = null;
            UnityEngine.SceneManagement.SceneManager.StandInReset();
            UnityEngine.AddressableAssets.Addressables.StandInReset();
        }

        // ---------------- building ----------------
        sealed class Build
        {
            public readonly Dictionary<string, GameObject> paths = new Dictionary<string, GameObject>();
            public readonly List<(Component c, JObject members)> members = new List<(Component, JObject)>();
            public string file;
        }

        internal static JToken ReadFile(string file)
        {
            using (var r = new Newtonsoft.Json.JsonTextReader(new StreamReader(file)))
                return JToken.ReadFrom(r, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
        }

        // Builds a scene view's top-level objects into the current scene and activates them.
        internal static List<GameObject> BuildScene(JToken view, string file)
        {
            var b = new Build { file = file };
            var roots = new List<(GameObject go, bool active)>();
            foreach (var n in Nodes(view))
            {
                var go = new GameObject(Str(n, "name", "GameObject"));
                go.SetActive(false);
                roots.Add((go, Bool(n, "active", true)));
                Fill(b, go, n, go.name);
            }
            Apply(b);
            var list = new List<GameObject>();
            foreach (var r in roots) { r.go.SetActive(r.active); list.Add(r.go); }
            return list;
        }

        // Builds a prefab template: kept under a hidden inactive holder, so it never wakes; Instantiate copies it.
        internal static GameObject BuildPrefab(JToken view, string file)
        {
            if (!s_PrefabHolder)
            {
                s_PrefabHolder = new GameObject("[StandIn prefabs]");
                s_PrefabHolder.SetActive(false);
                s_PrefabHolder.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(s_PrefabHolder);
            }
            JObject n = null;
            foreach (var x in Nodes(view)) { n = x; break; }
            if (n == null) throw new FormatException("View has no object: " + file);
            var b = new Build { file = file };
            var go = new GameObject(Str(n, "name", System.IO.Path.GetFileNameWithoutExtension(file)));
            go.transform.SetParent(s_PrefabHolder.transform, false);
            go.SetActive(Bool(n, "active", true));
            Fill(b, go, n, go.name);
            Apply(b);
            return go;
        }

        static IEnumerable<JObject> Nodes(JToken view)
        {
            if (view is JObject o && o["objects"] is JArray a) { foreach (var x in a) if (x is JObject xo) yield return xo; }
            else if (view is JObject single) yield return single;
            else throw new FormatException("A view is an object node or {\"objects\": [...]}");
        }

        static void Fill(Build b, GameObject go, JObject n, string path)
        {
            if (!b.paths.ContainsKey(path)) b.paths.Add(path, go);
            if (n["tag"] != null) go.tag = (string)n["tag"];
            if (n["layer"] != null) go.layer = (int)n["layer"];
            var t = go.transform;
            if (n["components"] is JArray comps)
            {
                var used = new HashSet<Component>();
                foreach (var entry in comps)
                {
                    string typeName; JObject mem = null;
                    if (entry.Type == JTokenType.String) typeName = (string)entry;
                    else { var p = ((JObject)entry).First as JProperty; typeName = p.Name; mem = p.Value as JObject; }
                    var type = FindType(typeName, typeof(Component));
                    if (type == null) { Debug.LogWarning("The referenced script (" + typeName + ") on '" + path + "' is missing! (" + b.file + ")"); continue; }
                    Component c = null;
                    foreach (var existing in go.GetComponents(type))
                        if (existing.GetType() == type && !used.Contains(existing)) { c = existing; break; }
                    if (c == null) c = go.AddComponent(type);
                    used.Add(c);
                    if (mem != null) b.members.Add((c, mem));
                }
                t = go.transform; // RectTransform may have replaced it
            }
            if (n["position"] is JArray pos) t.localPosition = (Vector3)Convert(b, pos, typeof(Vector3), path);
            if (n["rotation"] is JArray rot)
                t.localRotation = rot.Count == 4 ? (Quaternion)Convert(b, rot, typeof(Quaternion), path)
                    : Quaternion.Euler((Vector3)Convert(b, rot, typeof(Vector3), path));
            if (n["scale"] is JArray sc) t.localScale = (Vector3)Convert(b, sc, typeof(Vector3), path);
            if (n["children"] is JArray children)
                foreach (JObject cn in children)
                {
                    GameObject child;
                    string addr = (string)cn["prefab"];
                    if (addr != null)
                    {
                        var template = UnityEngine.AddressableAssets.Addressables.StandInLoadSync(addr, typeof(GameObject)) as GameObject;
                        child = Object.Instantiate(template, t);
                        child.name = Str(cn, "name", template.name);
                    }
                    else
                    {
                        child = new GameObject(Str(cn, "name", "GameObject"));
                        child.transform.SetParent(t, false);
                    }
                    child.SetActive(Bool(cn, "active", true));
                    Fill(b, child, cn, path + "/" + child.name);
                }
        }

        static void Apply(Build b)
        {
            foreach (var (c, mem) in b.members)
                foreach (var p in mem.Properties())
                {
                    try { SetMember(b, c, p.Name, p.Value, c.name); }
                    catch (Exception e) { Debug.LogError("View " + b.file + ": " + c.GetType().Name + "." + p.Name + " on '" + c.name + "': " + e.Message); }
                }
        }

        // ---------------- members and values ----------------
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void SetMember(Build b, object target, string name, JToken value, string where)
        {
            FieldInfo field = null, anyField = null; PropertyInfo prop = null;
            for (var t = target.GetType(); t != null && field == null; t = t.BaseType)
            {
                var f = t.GetField(name, Inst | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) field = f;
                else if (anyField == null) anyField = f;
            }
            if (field == null)
                for (var t = target.GetType(); t != null && prop == null; t = t.BaseType)
                    prop = t.GetProperty(name, Inst | BindingFlags.DeclaredOnly);
            if (field == null && prop == null) field = anyField;
            if (field == null && prop == null) throw new MissingMemberException(target.GetType().Name, name);

            Type type = field != null ? field.FieldType : prop.PropertyType;
            if (typeof(UnityEventBase).IsAssignableFrom(type) && value is JArray calls)
            {
                var ev = (UnityEventBase)(field != null ? field.GetValue(target) : prop.GetValue(target));
                if (ev == null)
                {
                    ev = (UnityEventBase)Activator.CreateInstance(type, true);
                    if (field != null) field.SetValue(target, ev); else prop.SetValue(target, ev);
                }
                foreach (JObject call in calls)
                {
                    var go = Path(b, (string)call["target"], where);
                    Object tgt = go;
                    if (go != null && call["component"] != null)
                    {
                        var ct = FindType((string)call["component"], typeof(Component));
                        tgt = ct == null ? null : go.GetComponent(ct);
                        if (tgt == null) Debug.LogError("View " + b.file + ": no " + call["component"] + " on '" + call["target"] + "'");
                    }
                    if (call["argument"] is JValue arg) ev.AddPersistentListener(tgt, (string)call["method"], arg.Value);
                    else ev.AddPersistentListener(tgt, (string)call["method"]);
                }
                return;
            }
            object v = Convert(b, value, type, where);
            if (field != null) field.SetValue(target, v);
            else
            {
                var set = prop.GetSetMethod(true);
                if (set == null) throw new MissingMemberException(target.GetType().Name, name + " (read-only)");
                set.Invoke(target, new[] { v });
            }
        }

        static object Convert(Build b, JToken v, Type type, string where)
        {
            if (v == null || v.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return ObjectValue(b, v, type, where);
            if (type.FullName == "UnityEngine.AddressableAssets.AssetReference" || IsSubclassOfName(type, "UnityEngine.AddressableAssets.AssetReference"))
                return Activator.CreateInstance(type, v.Type == JTokenType.String ? (string)v : (string)v["asset"]);
            if (type.IsArray && v is JArray arr)
            {
                var et = type.GetElementType();
                var a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(b, arr[i], et, where), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && v is JArray larr)
            {
                var et = type.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(type);
                foreach (var x in larr) l.Add(Convert(b, x, et, where));
                return l;
            }
            if (v is JArray args && !type.IsPrimitive)
            {
                foreach (var ctor in type.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length != args.Count) continue;
                    var vals = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++) vals[i] = args[i].ToObject(ps[i].ParameterType);
                    return ctor.Invoke(vals);
                }
                throw new FormatException("No " + type.Name + " constructor takes " + args.Count + " values");
            }
            if (v is JObject o && !type.IsPrimitive && type != typeof(string))
            {
                object inst = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
                foreach (var p in o.Properties()) SetMember(b, inst, p.Name, p.Value, where);
                return inst;
            }
            if (type.IsEnum && v.Type == JTokenType.String) return Enum.Parse(type, (string)v, true);
            if (v is JValue jv && jv.Value != null && !type.IsPrimitive && type != typeof(string))
                foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsPrimitive)
                        return m.Invoke(null, new[] { jv.ToObject(m.GetParameters()[0].ParameterType) });
            return v.ToObject(type);
        }

        static bool IsSubclassOfName(Type t, string fullName)
        {
            for (var x = t.BaseType; x != null; x = x.BaseType) if (x.FullName == fullName) return true;
            return false;
        }

        static object ObjectValue(Build b, JToken v, Type type, string where)
        {
            bool sceneObject = typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);
            if (v is JObject o && o["ref"] != null)
            {
                var go = Path(b, (string)o["ref"], where);
                return go == null ? null : Pick(b, go, type, (string)o["component"], (string)o["ref"]);
            }
            string address = v.Type == JTokenType.String && !sceneObject ? (string)v : (v as JObject)?["asset"]?.ToString();
            if (address != null)
            {
                if (sceneObject)
                {
                    var template = UnityEngine.AddressableAssets.Addressables.StandInLoadSync(address, typeof(GameObject)) as GameObject;
                    return Pick(b, template, type, (string)v["component"], address);
                }
                return UnityEngine.AddressableAssets.Addressables.StandInLoadSync(address, type);
            }
            if (v is JObject inline)
            {
                var t = inline["type"] != null ? FindType((string)inline["type"], typeof(Object)) : type;
                if (t == null || !type.IsAssignableFrom(t)) throw new FormatException("Inline asset type " + inline["type"] + " is not a " + type.Name);
                return CreateAsset(t, (string)inline["name"], inline, b.file);
            }
            throw new FormatException("A " + type.Name + " value is {\"ref\": path}, {\"asset\": address}, an address or an inline asset");
        }

        static Object Pick(Build b, GameObject go, Type type, string component, string what)
        {
            if (component != null)
            {
                var ct = FindType(component, typeof(Component));
                var c = ct == null ? null : go.GetComponent(ct);
                if (c == null) Debug.LogError("View " + b.file + ": no " + component + " on '" + what + "'");
                return c;
            }
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            var r = go.GetComponent(type);
            if (r == null) Debug.LogError("View " + b.file + ": no " + type.Name + " on '" + what + "'");
            return r;
        }

        static GameObject Path(Build b, string path, string where)
        {
            if (path != null && b.paths.TryGetValue(path, out var go)) return go;
            Debug.LogError("View " + b.file + ": no object at path '" + path + "' (from '" + where + "')");
            return null;
        }

        // A blank asset of the given type; fields (a catalog entry or an inline value) set its members.
        internal static Object CreateAsset(Type type, string name, JObject fields, string file)
        {
            Object a;
            if (type == typeof(Texture2D) || type == typeof(Texture))
                a = new Texture2D((int?)fields?["width"] ?? 1, (int?)fields?["height"] ?? 1);
            else if (type == typeof(Sprite))
            {
                var tex = new Texture2D((int?)fields?["width"] ?? 1, (int?)fields?["height"] ?? 1);
                a = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Material)) a = new Material((Shader)null);
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new FormatException("No blank asset of type " + type.Name);
            else a = (Object)Activator.CreateInstance(type, true);
            a.name = name;
            if (fields != null)
            {
                var b = new Build { file = file };
                foreach (var p in fields.Properties())
                {
                    if (p.Name == "type" || p.Name == "name" || ((type == typeof(Sprite) || a is Texture) && (p.Name == "width" || p.Name == "height"))) continue;
                    SetMember(b, a, p.Name, p.Value, name);
                }
            }
            return a;
        }

        // ---------------- types ----------------
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static Type FindType(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Types)
            {
                string key = baseType.FullName + ":" + name;
                if (s_Types.TryGetValue(key, out var cached)) return cached;
                Type found = null, simple = null; int simpleCount = 0;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    catch (NotSupportedException) { continue; }
                    foreach (var t in types)
                    {
                        if (t == null || !baseType.IsAssignableFrom(t)) continue;
                        if (t.FullName == name) { found = t; break; }
                        if (t.Name == name) { if (simple == null) simple = t; simpleCount++; }
                    }
                    if (found != null) break;
                }
                if (found == null && simpleCount > 1)
                    Debug.LogError("View type name '" + name + "' is ambiguous: give the full name");
                else if (found == null) found = simple;
                if (found != null) s_Types[key] = found;
                return found;
            }
        }

        static string Str(JObject n, string key, string def) { return n[key] != null ? (string)n[key] : def; }
        static bool Bool(JObject n, string key, bool def) { return n[key] != null ? (bool)n[key] : def; }
    }

    // An engine AsyncOperation that the asset stand-ins complete themselves.
    internal sealed class ViewsOperation : AsyncOperation { }
}
