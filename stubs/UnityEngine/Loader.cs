// Stand-in for Unity: the one loader of serialized data (asset files, prefabs, scene files), copies of objects,
// and the serializer's defaults. Data root: UNITY_DATA_PATH, default <AppContext.BaseDirectory>/Data; one JSON
// object a file; an asset's path is its file's path under the root without ".json", its name the file name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Audio;

#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] are what Unity reads

namespace UnityEngine
{
    // What Unity serializes: public or [SerializeField] fields (base classes too), not static, const, readonly or
    // [NonSerialized], of serializable types. Unset values are filled as Unity's serializer fills them.
    internal static class Serializer
    {
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields;
            if (s_fields.TryGetValue(type, out fields))
                return fields;
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        fields.Add(f);
            s_fields[type] = fields;
            return fields;
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        private static bool IsSerializable(Type t)
        {
            Type element = ElementType(t);
            if (element != null)
                return ElementType(element) == null && IsSerializable(element);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsNested(t);
        }

        // A [Serializable] class or struct of the game or the engine (not .NET's own: Unity keeps no Dictionary or Stack), by value.
        internal static bool IsNested(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsPrimitive && !t.IsEnum && !t.IsGenericTypeDefinition
                && !(t.Namespace ?? string.Empty).StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);
        }

        internal static bool IsArt(Type t)
        {
            return t == typeof(Sprite) || t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(AudioClip) || t == typeof(Material)
                || t == typeof(Mesh) || t == typeof(AudioMixer) || t == typeof(AudioMixerGroup);
        }

        internal static Object NewArt(Type t, string name)
        {
            // Art here is a blank object that carries only a name, and a texture is 1 by 1. No
            // image, mesh or sound data is read, unlike Unity, which imports each file's content.
            Object art = t == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(t, true);
            art.name = name;
            return art;
        }

        // AddComponent and CreateInstance: strings "", lists and arrays empty, [Serializable] values made; references null.
        internal static void FillDefaults(object target)
        {
            Fill(target, null, null, new List<Type>(), null);
        }

        // Fills the fields not in 'set'. With a data file: art gets a blank placeholder (an unset sound stays silent: null),
        // and in a scene or prefab an unset GameObject or Component reference gets a blank object (a type already being
        // filled up the chain stays null).
        internal static void Fill(object target, DataFile file, GameObject owner, List<Type> chain, HashSet<string> set)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (set != null && set.Contains(f.Name))
                    continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                    f.SetValue(target, Default(t, f.Name, file, owner, chain));
                else if (IsNested(t) && !chain.Contains(t))
                {
                    chain.Add(t);
                    Fill(value, file, owner, chain, null);
                    chain.RemoveAt(chain.Count - 1);
                    f.SetValue(target, value);
                }
            }
        }

        private static object Default(Type t, string name, DataFile file, GameObject owner, List<Type> chain)
        {
            if (t == typeof(string))
                return string.Empty;
            if (t.IsArray)
                return Array.CreateInstance(t.GetElementType(), 0);
            if (ElementType(t) != null)
                return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (file == null)
                    return null;
                // Unity leaves any unset object reference null, so the placeholders and blank
                // objects made below have no counterpart there.
                if (IsArt(t))
                    return t == typeof(AudioClip) ? null : NewArt(t, name);
                return file.m_blanks && owner != null ? AssetLoader.Blank(t, name, file, owner, chain) : null;
            }
            // Here a nested type that is already being filled up the chain stays null. Unity's
            // serializer instead nests such types down to a fixed depth limit.
            if (!IsNested(t) || chain.Contains(t))
                return null;
            object value = New(t);
            chain.Add(t);
            Fill(value, file, owner, chain, null);
            chain.RemoveAt(chain.Count - 1);
            return value;
        }

        // As Unity makes serialized values: by the parameterless constructor, or without one when there is none.
        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // A UnityEvent call's own argument, written as text.
        internal static object ParseValue(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    // Object.Instantiate: a deep copy, live in the active scene and awakened once whole.
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            GameObject go = original as GameObject;
            if (go == null && original is Component)
                go = ((Component)original).gameObject;
            if (go == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> wake = new List<GameObject>();
            Engine.BeginBuild();
            try
            {
                GameObject root = CopyNode(go, null, map);
                root.name = go.name + "(Clone)";
                wake.Add(root);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map);
            }
            finally
            {
                Engine.EndBuild(wake);
            }
            return map[original];
        }

        private static GameObject CopyNode(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            Transform from = original.transform;
            GameObject go = new GameObject(original.name, from.GetType());
            go.m_activeSelf = original.m_activeSelf;
            AssetLoader.Attach(go, parent);
            go.transform.localPosition = from.localPosition;
            go.transform.localEulerAngles = from.localEulerAngles;
            go.transform.localScale = from.localScale;
            map[original] = go;
            map[from] = go.transform;
            foreach (Component c in original.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component copy = AssetLoader.NewComponent(go, c.GetType());
                if (c is Behaviour)
                    ((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
                map[c] = copy;
            }
            foreach (Transform child in from.m_children)
                CopyNode(child.gameObject, go.transform, map);
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Serializer.Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        // References into the copied hierarchy go to the copies; other references are kept; values are copied.
        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(Copy(item, map));
                return copy;
            }
            object nested = t.IsValueType ? value : Serializer.New(t);
            CopyFields(value, nested, map);
            return nested;
        }
    }

    // One file being read: its path (for errors and '#' references), its root objects, and the blank objects made.
    internal sealed class DataFile
    {
        internal readonly string m_path;
        internal readonly bool m_scene;
        internal readonly bool m_blanks;
        internal readonly List<GameObject> m_roots = new List<GameObject>();
        internal readonly List<GameObject> m_made = new List<GameObject>();
        internal readonly List<KeyValuePair<Component, JsonElement>> m_components = new List<KeyValuePair<Component, JsonElement>>();

        internal DataFile(string path, bool scene, bool blanks)
        {
            m_path = path;
            m_scene = scene;
            m_blanks = blanks;
        }

        // Blank objects wake first (the last made first), then the file's objects in file order.
        internal List<GameObject> WakeOrder()
        {
            // Unity does not define the order in which the objects of a loaded scene wake; this
            // fixed order belongs to the stub alone.
            List<GameObject> order = new List<GameObject>(m_made);
            order.Reverse();
            order.AddRange(m_roots);
            return order;
        }
    }

    internal static class AssetLoader
    {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_art = new Dictionary<string, Object>();
        private static Dictionary<string, Type> s_fullNames;
        private static Dictionary<string, Type> s_shortNames;

        private static string root
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Data") : path;
            }
        }

        internal static void Clear()
        {
            s_assets.Clear();
            s_art.Clear();
        }

        // Every asset in the folder and below it, in path order.
        internal static IEnumerable<Object> LoadFolder(string path)
        {
            string folder = Path.Combine(root, path);
            List<Object> assets = new List<Object>();
            if (!Directory.Exists(folder))
                return assets;
            List<string> files = new List<string>(Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                Object asset = Load(relative.Substring(0, relative.Length - 5));
                if (asset != null)
                    assets.Add(asset);
            }
            return assets;
        }

        // An asset file: a ScriptableObject (or art) by its "$type", or a prefab (a GameObject node, kept as a template).
        internal static Object Load(string path)
        {
            Object asset;
            if (s_assets.TryGetValue(path, out asset))
                return asset;
            JsonElement json;
            if (!Parse(path, out json))
                return null;
            string name = Path.GetFileName(path);
            JsonElement typeName;
            if (json.TryGetProperty("$type", out typeName) && typeName.GetString() == "GameObject")
            {
                DataFile file = new DataFile(path, false, true);
                Engine.s_templates++;
                try
                {
                    GameObject go = BuildNode(json, null, file, name);
                    file.m_roots.Add(go);
                    s_assets[path] = go;
                    ReadComponents(file);
                    return go;
                }
                finally
                {
                    Engine.s_templates--;
                }
            }
            Type type = FindType(json.TryGetProperty("$type", out typeName) ? typeName.GetString() : "(none)", path);
            if (type == null)
                return null;
            if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Data file " + path + ": " + type.Name + " is no asset type");
                return null;
            }
            asset = Serializer.IsArt(type) ? Serializer.NewArt(type, name) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            s_assets[path] = asset;
            ReadObject(asset, json, new DataFile(path, false, false), null, new List<Type>());
            return asset;
        }

        // Scenes/<name>.json: {"objects":[node, ...]}, built live; Awake/OnEnable once the whole scene stands.
        internal static void LoadScene(string sceneName)
        {
            string path = "Scenes/" + sceneName;
            JsonElement json;
            if (!Parse(path, out json))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no data file " + path + ".json");
                return;
            }
            DataFile file = new DataFile(path, true, true);
            Engine.BeginBuild();
            try
            {
                JsonElement objects;
                if (json.TryGetProperty("objects", out objects))
                    foreach (JsonElement node in objects.EnumerateArray())
                        file.m_roots.Add(BuildNode(node, null, file, "GameObject"));
                ReadComponents(file);
            }
            finally
            {
                Engine.EndBuild(file.WakeOrder());
            }
        }

        private static bool Parse(string path, out JsonElement json)
        {
            json = default(JsonElement);
            string file = Path.Combine(root, path + ".json");
            if (!File.Exists(file))
                return false;
            try
            {
                JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                json = JsonDocument.Parse(File.ReadAllText(file), options).RootElement;
                return json.ValueKind == JsonValueKind.Object;
            }
            catch (JsonException exception)
            {
                Debug.LogError("Data file " + path + ": " + exception.Message);
                return false;
            }
        }

        // "$type": the short name when unique across the game, the plug-in and the engine, else the full name.
        private static Type FindType(string name, string path)
        {
            if (s_fullNames == null)
            {
                s_fullNames = new Dictionary<string, Type>();
                s_shortNames = new Dictionary<string, Type>();
                List<Assembly> assemblies = new List<Assembly> { typeof(Object).Assembly };
                foreach (string assemblyName in new[] { "Assembly-CSharp", "UltimateMobile" })
                {
                    try
                    {
                        assemblies.Add(Assembly.Load(new AssemblyName(assemblyName)));
                    }
                    catch (IOException)
                    {
                    }
                }
                foreach (Assembly assembly in assemblies)
                {
                    foreach (Type t in assembly.GetTypes())
                    {
                        s_fullNames[t.FullName.Replace('+', '.')] = t;
                        s_shortNames[t.Name] = s_shortNames.ContainsKey(t.Name) ? null : t;
                    }
                }
            }
            Type type;
            if (s_fullNames.TryGetValue(name, out type) || s_shortNames.TryGetValue(name, out type) && type != null)
                return type;
            Debug.LogError("Data file " + path + ": type " + name + (s_shortNames.ContainsKey(name) ? " is ambiguous, give the full name" : " unknown"));
            return null;
        }

        internal static void Attach(GameObject go, Transform parent)
        {
            if (ReferenceEquals(parent, null))
                return;
            go.transform.m_parent = parent;
            parent.m_children.Add(go.transform);
        }

        internal static Component NewComponent(GameObject go, Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = go;
            go.m_components.Add(component);
            return component;
        }

        // {"$type":"GameObject", "name", "active", "layer", "transform", "components", "children"}
        private static GameObject BuildNode(JsonElement node, Transform parent, DataFile file, string name)
        {
            JsonElement transform, rect;
            bool isRect = node.TryGetProperty("transform", out transform) && transform.ValueKind == JsonValueKind.Object
                && transform.TryGetProperty("rect", out rect) && rect.ValueKind != JsonValueKind.False;
            GameObject go = new GameObject(name, isRect ? typeof(RectTransform) : typeof(Transform));
            Attach(go, parent);
            foreach (JsonProperty p in node.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "$type":
                    // The layer is read past and not kept, unlike Unity, where each GameObject
                    // holds its layer.
                    case "layer":
                        break;
                    case "name":
                        go.name = p.Value.GetString();
                        break;
                    case "active":
                        go.m_activeSelf = p.Value.GetBoolean();
                        break;
                    case "transform":
                        ReadTransform(go.transform, p.Value, file);
                        break;
                    case "components":
                        foreach (JsonElement c in p.Value.EnumerateArray())
                        {
                            JsonElement typeName;
                            Type type = c.TryGetProperty("$type", out typeName) ? FindType(typeName.GetString(), file.m_path) : null;
                            if (type != null && (!typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type) || type.IsAbstract))
                                Debug.LogError("Data file " + file.m_path + ": " + type.Name + " is no component to add");
                            else if (type != null)
                                file.m_components.Add(new KeyValuePair<Component, JsonElement>(NewComponent(go, type), c));
                        }
                        break;
                    case "children":
                        foreach (JsonElement child in p.Value.EnumerateArray())
                            BuildNode(child, go.transform, file, "GameObject");
                        break;
                    default:
                        Debug.LogError("Data file " + file.m_path + ": unknown field GameObject." + p.Name);
                        break;
                }
            }
            return go;
        }

        private static void ReadTransform(Transform t, JsonElement json, DataFile file)
        {
            RectTransform rt = t as RectTransform;
            foreach (JsonProperty p in json.EnumerateObject())
            {
                if (p.Name == "position")
                    t.localPosition = (Vector3)ReadValue(p.Value, typeof(Vector3), null, file, null, new List<Type>());
                else if (p.Name == "euler")
                    t.localEulerAngles = (Vector3)ReadValue(p.Value, typeof(Vector3), null, file, null, new List<Type>());
                else if (p.Name == "scale")
                    t.localScale = (Vector3)ReadValue(p.Value, typeof(Vector3), null, file, null, new List<Type>());
                else if (p.Name == "rect" && p.Value.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty r in p.Value.EnumerateObject())
                    {
                        if (r.Name == "anchoredPosition")
                            rt.anchoredPosition = (Vector2)ReadValue(r.Value, typeof(Vector2), null, file, null, new List<Type>());
                        else if (!ReadField(rt, r, file, null, new List<Type>(), new HashSet<string>()))
                            Debug.LogError("Data file " + file.m_path + ": unknown field RectTransform." + r.Name);
                    }
                }
                else if (p.Name != "rect")
                    Debug.LogError("Data file " + file.m_path + ": unknown field Transform." + p.Name);
            }
        }

        private static void ReadComponents(DataFile file)
        {
            foreach (KeyValuePair<Component, JsonElement> pair in file.m_components)
                ReadObject(pair.Key, pair.Value, file, pair.Key.gameObject, new List<Type>());
        }

        // Sets the fields the file names (an unknown name is an error), then fills the others.
        private static void ReadObject(object target, JsonElement json, DataFile file, GameObject owner, List<Type> chain)
        {
            HashSet<string> set = new HashSet<string>();
            foreach (JsonProperty p in json.EnumerateObject())
            {
                if (p.Name == "$type")
                    continue;
                if (p.Name == "enabled" && target is Behaviour)
                    ((Behaviour)target).m_enabled = p.Value.GetBoolean();
                else if (!ReadField(target, p, file, owner, chain, set))
                    Debug.LogError("Data file " + file.m_path + ": unknown field " + target.GetType().Name + "." + p.Name);
            }
            Serializer.Fill(target, file, owner, chain, set);
        }

        // False for a name that is no serialized field; a value that fails to read is left to the defaults.
        private static bool ReadField(object target, JsonProperty p, DataFile file, GameObject owner, List<Type> chain, HashSet<string> set)
        {
            FieldInfo field = Serializer.Fields(target.GetType()).Find(f => f.Name == p.Name);
            if (field == null)
                return false;
            try
            {
                field.SetValue(target, ReadValue(p.Value, field.FieldType, field.GetValue(target), file, owner, chain));
                set.Add(p.Name);
            }
            catch (Exception exception)
            {
                Debug.LogError("Data file " + file.m_path + ": bad value for " + target.GetType().Name + "." + p.Name + ": " + p.Value.GetRawText() + " (" + exception.Message + ")");
            }
            return true;
        }

        private static object ReadValue(JsonElement v, Type t, object current, DataFile file, GameObject owner, List<Type> chain)
        {
            if (v.ValueKind == JsonValueKind.Null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string))
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool))
                return v.GetBoolean();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString());
            if (t.IsPrimitive)
                return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t))
                return ReadReference(v, t, file);
            Type element = Serializer.ElementType(t);
            if (element != null)
            {
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in v.EnumerateArray())
                    list.Add(ReadValue(item, element, null, file, owner, chain));
                if (!t.IsArray)
                    return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                List<float> n = new List<float>();
                foreach (JsonElement item in v.EnumerateArray())
                    n.Add(item.GetSingle());
                float z = n.Count > 2 ? n[2] : 0f;
                if (t == typeof(Vector2))
                    return new Vector2(n[0], n[1]);
                if (t == typeof(Vector3))
                    return new Vector3(n[0], n[1], z);
                if (t == typeof(Quaternion))
                    return Quaternion.Euler(new Vector3(n[0], n[1], z));
                if (t == typeof(Color))
                    return new Color(n[0], n[1], n[2], n.Count > 3 ? n[3] : 1f);
                if (t == typeof(Rect))
                    return new Rect(n[0], n[1], n[2], n[3]);
                throw new FormatException();
            }
            object value = current ?? Serializer.New(t);
            chain.Add(t);
            ReadObject(value, v, file, owner, chain);
            chain.RemoveAt(chain.Count - 1);
            return value;
        }

        // {"$ref": "Resources/a/b" | "Prefabs/X" | "Prefabs/X#a/b" | "#a/b" | "#"} with an optional ":TypeName";
        // art may be named by a plain string.
        private static Object ReadReference(JsonElement v, Type t, DataFile file)
        {
            JsonElement reference;
            if (v.ValueKind == JsonValueKind.String && Serializer.IsArt(t))
            {
                string key = t.Name + "/" + v.GetString();
                Object art;
                if (!s_art.TryGetValue(key, out art))
                    s_art[key] = art = Serializer.NewArt(t, v.GetString());
                return art;
            }
            if (v.ValueKind != JsonValueKind.Object || !v.TryGetProperty("$ref", out reference))
                throw new FormatException();
            string path = reference.GetString();
            string component = null;
            int colon = path.LastIndexOf(':');
            if (colon >= 0)
            {
                component = path.Substring(colon + 1);
                path = path.Substring(0, colon);
            }
            int hash = path.IndexOf('#');
            string asset = hash < 0 ? path : path.Substring(0, hash);
            Object found = asset.Length > 0 ? Load(asset) : null;
            if (hash >= 0)
            {
                List<GameObject> roots = asset.Length == 0 ? file.m_roots : new List<GameObject> { found as GameObject };
                found = Find(roots, path.Substring(hash + 1), asset.Length == 0 && file.m_scene);
            }
            GameObject go = found as GameObject;
            if (go != null && component != null)
                found = go.m_components.Find(c => c.GetType().Name == component || c.GetType().FullName.Replace('+', '.') == component);
            else if (go != null && typeof(Component).IsAssignableFrom(t))
                found = go.GetComponent(t);
            if (found == null || !t.IsInstanceOfType(found))
            {
                Debug.LogError("Data file " + file.m_path + ": reference not found: " + reference.GetString() + " (" + t.Name + ")");
                return null;
            }
            return found;
        }

        // "a/b": names from the file's root object (in a scene file, the first name is a root object's).
        private static GameObject Find(List<GameObject> roots, string inner, bool scene)
        {
            GameObject go = scene ? null : roots[0];
            if (inner.Length == 0)
                return scene && roots.Count > 0 ? roots[0] : go;
            foreach (string part in inner.Split('/'))
            {
                List<GameObject> choices = new List<GameObject>();
                if (go == null && scene)
                    choices = roots;
                else if (go != null)
                    foreach (Transform child in go.transform.m_children)
                        choices.Add(child.gameObject);
                go = choices.Find(c => c != null && c.name == part);
                if (go == null)
                    return null;
            }
            return go;
        }

        // A blank object as the scene would have held it: a child named after the field, with the component added.
        internal static Object Blank(Type t, string name, DataFile file, GameObject owner, List<Type> chain)
        {
            if (t.IsAbstract || chain.Contains(t) || t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
                return null;
            bool rect = t == typeof(RectTransform) || owner.transform is RectTransform || t.Namespace == "UnityEngine.UI";
            GameObject go = new GameObject(name, rect ? typeof(RectTransform) : typeof(Transform));
            Attach(go, owner.transform);
            file.m_made.Add(go);
            if (t == typeof(GameObject))
                return go;
            if (typeof(Transform).IsAssignableFrom(t))
                return go.transform;
            Component component = NewComponent(go, t);
            chain.Add(t);
            Serializer.Fill(component, file, go, chain, null);
            chain.RemoveAt(chain.Count - 1);
            return component;
        }
    }
}
