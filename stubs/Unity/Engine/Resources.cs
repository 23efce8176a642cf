// Stand-in for UnityEngine.Resources: assets and prefabs read from <ResourcesRoot>/<path>.json. A file holds either
//   {"asset": "TypeName", "fields": {...}}: an asset (a ScriptableObject, an animator controller...) and its serialized fields, or
//   {"prefab": node}: a GameObject tree, node = {"name", "active", "tag", "rect" (true: a RectTransform), "position",
//   "rotation" (Euler angles), "scale", "components": [{"type", "enabled", "fields": {...}}], "children": [node, ...]}.
// Field values: numbers, strings, bools, enums by name, vectors and colours as arrays, lists and arrays, [Serializable]
// classes as objects, {"resource": path} for another asset or prefab, {"ref": path} for an object of the same prefab
// ("" = its root; a component field takes that object's component of the field's type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public partial class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The asset or prefab at the path (the same object on every call), or null when there is no such file.</summary>
        public static Object Load(string path)
        {
            string l_Key = path.Replace('\\', '/').Trim('/');
            if (s_Cache.TryGetValue(l_Key, out Object l_Cached) && !l_Cached.m_Destroyed)
            {
                return l_Cached;
            }
            string l_File = Path.Combine(UnityHost.ResourcesRoot, l_Key + ".json");
            return File.Exists(l_File) ? JsonLoader.Load(l_File, l_Key, s_Cache) : null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Null when the asset is not of the type; a component type asked of a prefab gives the root's component.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object l_O = Load(path);
            if (l_O is GameObject l_Go && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return l_Go.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(l_O) ? l_O : null;
        }

        /// <summary>Forgets the asset (the next Load reads the file again); the object itself stays usable.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            // A prefab root is dropped from the cache like any other asset here; Unity's
            // UnloadAsset refuses GameObjects and components with an error, and it frees a real
            // asset's memory rather than just forgetting a cached object.
            foreach (string l_Key in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
            {
                s_Cache.Remove(l_Key);
            }
        }

        internal static void ClearCache() => s_Cache.Clear();
    }

    internal static class JsonLoader
    {
        private sealed class Context
        {
            public string m_File;
            public GameObject m_Root;
        }

        private static Dictionary<string, List<Type>> s_Types;

        internal static Object Load(string i_File, string i_Key, Dictionary<string, Object> io_Cache)
        {
            JsonDocumentOptions l_Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            Context l_Ctx = new Context { m_File = i_File };
            try
            {
                using JsonDocument l_Doc = JsonDocument.Parse(File.ReadAllText(i_File), l_Options);
                return Build(l_Doc.RootElement, i_Key, l_Ctx, io_Cache);
            }
            catch (Exception e)
            {
                io_Cache.Remove(i_Key);
                throw e is JsonException ? Fail(l_Ctx, "bad JSON: " + e.Message) : e;
            }
        }

        private static Object Build(JsonElement i_Root, string i_Key, Context i_Ctx, Dictionary<string, Object> io_Cache)
        {
            CheckKeys(i_Root, i_Ctx, "the file", "asset", "fields", "prefab");
            string l_Name = Path.GetFileName(i_Key);
            if (i_Root.TryGetProperty("prefab", out JsonElement l_Node))
            {
                List<(Component, JsonElement)> l_Pending = new List<(Component, JsonElement)>();
                GameObject l_Go = BuildNode(l_Node, null, i_Ctx, l_Pending, l_Name);
                i_Ctx.m_Root = l_Go;
                io_Cache[i_Key] = l_Go;
                foreach ((Component l_C, JsonElement l_Fields) in l_Pending)
                {
                    SetMembers(l_C, l_Fields, i_Ctx, UnityHost.GetPath(l_C.transform) + ":" + l_C.GetType().Name);
                }
                foreach (Component l_C in l_Go.GetComponentsInChildren<Component>(true))
                {
                    Serializer.InitNewComponent(l_C);
                }
                return l_Go;
            }
            if (!i_Root.TryGetProperty("asset", out JsonElement l_TypeName) || l_TypeName.ValueKind != JsonValueKind.String)
            {
                throw Fail(i_Ctx, "needs \"asset\": \"TypeName\" or \"prefab\": { ... }");
            }
            Type t = FindType(l_TypeName.GetString(), i_Ctx);
            if (!typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || t.IsAbstract)
            {
                throw Fail(i_Ctx, t.FullName + " is not an asset type");
            }
            Object l_Asset = (Object)Activator.CreateInstance(t, true);
            l_Asset.m_Name = l_Name;
            io_Cache[i_Key] = l_Asset;
            if (i_Root.TryGetProperty("fields", out JsonElement l_AssetFields))
            {
                SetMembers(l_Asset, l_AssetFields, i_Ctx, t.Name);
            }
            Serializer.InitDefaults(l_Asset, 0);
            (l_Asset as ScriptableObject)?.Wake();
            return l_Asset;
        }

        private static GameObject BuildNode(JsonElement i_Node, Transform i_Parent, Context i_Ctx, List<(Component, JsonElement)> o_Pending, string i_DefaultName)
        {
            CheckKeys(i_Node, i_Ctx, "a node", "name", "active", "tag", "rect", "position", "rotation", "scale", "components", "children");
            string l_Name = i_Node.TryGetProperty("name", out JsonElement l_N) ? l_N.GetString() : i_DefaultName;
            bool l_Rect = i_Node.TryGetProperty("rect", out JsonElement l_R) && l_R.GetBoolean();
            GameObject l_Go = new GameObject(l_Name, false, l_Rect);
            Transform l_T = l_Go.m_Transform;
            if (i_Parent is not null)
            {
                l_T.m_Parent = i_Parent;
                i_Parent.m_Children.Add(l_T);
            }
            string l_Where = UnityHost.GetPath(l_T);
            if (i_Node.TryGetProperty("active", out JsonElement l_Active))
            {
                l_Go.m_ActiveSelf = (bool)ReadValue(l_Active, typeof(bool), i_Ctx, l_Where + ".active");
            }
            if (i_Node.TryGetProperty("tag", out JsonElement l_Tag))
            {
                l_Go.tag = l_Tag.GetString();
            }
            if (i_Node.TryGetProperty("position", out JsonElement l_Pos))
            {
                l_T.m_LocalPosition = (Vector3)ReadValue(l_Pos, typeof(Vector3), i_Ctx, l_Where + ".position");
            }
            if (i_Node.TryGetProperty("rotation", out JsonElement l_Rot))
            {
                l_T.m_LocalRotation = Quaternion.Euler((Vector3)ReadValue(l_Rot, typeof(Vector3), i_Ctx, l_Where + ".rotation"));
            }
            if (i_Node.TryGetProperty("scale", out JsonElement l_Scale))
            {
                l_T.m_LocalScale = (Vector3)ReadValue(l_Scale, typeof(Vector3), i_Ctx, l_Where + ".scale");
            }
            if (i_Node.TryGetProperty("components", out JsonElement l_Components))
            {
                foreach (JsonElement l_C in l_Components.EnumerateArray())
                {
                    CheckKeys(l_C, i_Ctx, "a component of " + l_Where, "type", "enabled", "fields");
                    Type t = FindType(l_C.TryGetProperty("type", out JsonElement l_Type) ? l_Type.GetString() : "", i_Ctx);
                    if (!typeof(Component).IsAssignableFrom(t) || typeof(Transform).IsAssignableFrom(t) || t.IsAbstract)
                    {
                        throw Fail(i_Ctx, l_Where + ": " + t.FullName + " can't be a component here (transforms come from the node)");
                    }
                    l_Go.AddRequired(t);
                    Component l_Comp = l_Go.AddComponentRaw(t);
                    if (l_C.TryGetProperty("enabled", out JsonElement l_Enabled) && l_Comp is Behaviour l_B)
                    {
                        l_B.m_IsEnabled = l_Enabled.GetBoolean();
                    }
                    if (l_C.TryGetProperty("fields", out JsonElement l_Fields))
                    {
                        o_Pending.Add((l_Comp, l_Fields));
                    }
                }
            }
            if (i_Node.TryGetProperty("children", out JsonElement l_Children))
            {
                foreach (JsonElement l_Child in l_Children.EnumerateArray())
                {
                    BuildNode(l_Child, l_T, i_Ctx, o_Pending, "GameObject");
                }
            }
            return l_Go;
        }

        /// <summary>Serialized fields by name (engine types also take public settable properties); an unknown name is an error.</summary>
        private static void SetMembers(object i_Target, JsonElement i_Fields, Context i_Ctx, string i_Where)
        {
            if (i_Fields.ValueKind != JsonValueKind.Object)
            {
                throw Fail(i_Ctx, i_Where + ": fields must be a JSON object");
            }
            Type t = i_Target.GetType();
            foreach (JsonProperty l_P in i_Fields.EnumerateObject())
            {
                string l_Where = i_Where + "." + l_P.Name;
                FieldInfo l_F = Serializer.FindField(t, l_P.Name);
                if (l_F != null)
                {
                    l_F.SetValue(i_Target, ReadValue(l_P.Value, l_F.FieldType, i_Ctx, l_Where));
                    continue;
                }
                PropertyInfo l_Prop = null;
                for (Type b = t; b != null && l_Prop == null && Serializer.IsEngineType(b); b = b.BaseType)
                {
                    l_Prop = b.GetProperty(l_P.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                }
                if (l_Prop?.GetSetMethod() == null)
                {
                    throw Fail(i_Ctx, i_Where + ": " + t.FullName + " has no serialized field '" + l_P.Name + "'");
                }
                l_Prop.SetValue(i_Target, ReadValue(l_P.Value, l_Prop.PropertyType, i_Ctx, l_Where));
            }
        }

        private static object ReadValue(JsonElement v, Type t, Context i_Ctx, string i_Where)
        {
            try
            {
                return ReadValueCore(v, t, i_Ctx, i_Where);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException || e is OverflowException)
            {
                throw Fail(i_Ctx, i_Where + ": " + e.Message);
            }
        }

        private static object ReadValueCore(JsonElement v, Type t, Context i_Ctx, string i_Where)
        {
            Type l_Underlying = Nullable.GetUnderlyingType(t);
            if (l_Underlying != null)
            {
                if (v.ValueKind == JsonValueKind.Null)
                {
                    return null;
                }
                t = l_Underlying;
            }
            if (v.ValueKind == JsonValueKind.Null && !t.IsValueType)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : throw Mismatch(v, t, i_Ctx, i_Where);
            }
            if (t == typeof(bool))
            {
                return v.GetBoolean();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            }
            if (t.IsPrimitive)
            {
                if (t == typeof(float))
                {
                    return (float)v.GetDouble();
                }
                return t == typeof(double) ? v.GetDouble() : Convert.ChangeType(v.GetInt64(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return ReadObject(v, t, i_Ctx, i_Where);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (v.ValueKind != JsonValueKind.Array)
                {
                    throw Mismatch(v, t, i_Ctx, i_Where);
                }
                Type l_Elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList l_List = t.IsArray ? Array.CreateInstance(l_Elem, v.GetArrayLength()) : (IList)Activator.CreateInstance(t);
                int i = 0;
                foreach (JsonElement l_Item in v.EnumerateArray())
                {
                    object l_Value = ReadValue(l_Item, l_Elem, i_Ctx, i_Where + "[" + i + "]");
                    if (t.IsArray)
                    {
                        l_List[i] = l_Value;
                    }
                    else
                    {
                        l_List.Add(l_Value);
                    }
                    i++;
                }
                return l_List;
            }
            if (t.IsValueType && v.ValueKind == JsonValueKind.Array)
            {
                return FromArray(v, t, i_Ctx, i_Where);
            }
            if (v.ValueKind == JsonValueKind.Object && (t.IsValueType || Serializer.IsSerializableClass(t) || (Serializer.IsEngineType(t) && !t.IsAbstract)))
            {
                object l_Instance = Serializer.NewInstance(t);
                SetMembers(l_Instance, v, i_Ctx, i_Where);
                return l_Instance;
            }
            throw Mismatch(v, t, i_Ctx, i_Where);
        }

        /// <summary>Vectors, quaternions, colours, rects...: the constructor taking as many numbers as the array holds.</summary>
        private static object FromArray(JsonElement v, Type t, Context i_Ctx, string i_Where)
        {
            int l_Count = v.GetArrayLength();
            ConstructorInfo l_Best = null;
            foreach (ConstructorInfo l_Ctor in t.GetConstructors())
            {
                ParameterInfo[] l_Params = l_Ctor.GetParameters();
                if (l_Params.Length == l_Count && Array.TrueForAll(l_Params, p => p.ParameterType.IsPrimitive)
                    && (l_Best == null || Array.TrueForAll(l_Params, p => p.ParameterType == typeof(float))))
                {
                    l_Best = l_Ctor;
                }
            }
            if (l_Best == null)
            {
                throw Fail(i_Ctx, i_Where + ": " + t.Name + " can't be made from " + l_Count + " numbers");
            }
            ParameterInfo[] l_Ps = l_Best.GetParameters();
            object[] l_Args = new object[l_Count];
            for (int i = 0; i < l_Count; i++)
            {
                l_Args[i] = ReadValue(v[i], l_Ps[i].ParameterType, i_Ctx, i_Where + "[" + i + "]");
            }
            return l_Best.Invoke(l_Args);
        }

        /// <summary>{"resource": path} (another asset or prefab) or {"ref": path} (an object of this prefab, "" = root).</summary>
        private static object ReadObject(JsonElement v, Type t, Context i_Ctx, string i_Where)
        {
            int l_Keys = v.ValueKind == JsonValueKind.Object ? v.EnumerateObject().Count() : 0;
            Object l_Found;
            if (l_Keys == 1 && v.TryGetProperty("resource", out JsonElement l_Res))
            {
                l_Found = Resources.Load(l_Res.GetString());
                if (l_Found is null)
                {
                    throw Fail(i_Ctx, i_Where + ": no resource '" + l_Res.GetString() + "'");
                }
            }
            else if (l_Keys == 1 && v.TryGetProperty("ref", out JsonElement l_Ref))
            {
                if (i_Ctx.m_Root is null)
                {
                    throw Fail(i_Ctx, i_Where + ": \"ref\" is only for objects inside a prefab");
                }
                string l_Path = l_Ref.GetString();
                Transform l_T = l_Path == "" ? i_Ctx.m_Root.m_Transform : i_Ctx.m_Root.m_Transform.Find(l_Path);
                if (l_T is null)
                {
                    throw Fail(i_Ctx, i_Where + ": no object '" + l_Path + "' in the prefab");
                }
                l_Found = l_T.gameObject;
            }
            else
            {
                throw Fail(i_Ctx, i_Where + ": expected {\"resource\": path} or {\"ref\": path} for a " + t.Name);
            }
            if (t.IsInstanceOfType(l_Found))
            {
                return l_Found;
            }
            if (l_Found is GameObject l_Go && typeof(Component).IsAssignableFrom(t))
            {
                Component l_C = l_Go.GetComponent(t);
                return l_C ?? throw Fail(i_Ctx, i_Where + ": '" + l_Go.name + "' has no " + t.Name);
            }
            throw Fail(i_Ctx, i_Where + ": a " + l_Found.GetType().Name + " is not a " + t.Name);
        }

        private static void CheckKeys(JsonElement i_Object, Context i_Ctx, string i_What, params string[] i_Allowed)
        {
            if (i_Object.ValueKind != JsonValueKind.Object)
            {
                throw Fail(i_Ctx, i_What + " must be a JSON object");
            }
            foreach (JsonProperty l_P in i_Object.EnumerateObject())
            {
                if (!l_P.Name.StartsWith("_") && Array.IndexOf(i_Allowed, l_P.Name) < 0)
                {
                    throw Fail(i_Ctx, "unknown key '" + l_P.Name + "' in " + i_What);
                }
            }
        }

        private static Exception Mismatch(JsonElement v, Type t, Context i_Ctx, string i_Where) => Fail(i_Ctx, i_Where + ": a JSON " + v.ValueKind + " can't be read as " + t.Name);

        private static Exception Fail(Context i_Ctx, string i_Message) => new InvalidDataException("Resources file " + i_Ctx.m_File + ": " + i_Message);

        #region Types
        /// <summary>A UnityEngine.Object type by short or namespace-qualified name, in the stand-in or any assembly using it.</summary>
        private static Type FindType(string i_Name, Context i_Ctx)
        {
            if (s_Types == null || !s_Types.ContainsKey(i_Name))
            {
                s_Types = CollectTypes();
            }
            if (!s_Types.TryGetValue(i_Name, out List<Type> l_Types))
            {
                throw Fail(i_Ctx, "unknown type '" + i_Name + "'");
            }
            if (l_Types.Count > 1)
            {
                throw Fail(i_Ctx, "type name '" + i_Name + "' is ambiguous: " + string.Join(", ", l_Types.ConvertAll(x => x.FullName)));
            }
            return l_Types[0];
        }

        private static Dictionary<string, List<Type>> CollectTypes()
        {
            LoadReferencedAssemblies();
            Dictionary<string, List<Type>> l_Map = new Dictionary<string, List<Type>>();
            foreach (Assembly l_Asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (l_Asm != typeof(Object).Assembly && !Array.Exists(l_Asm.GetReferencedAssemblies(), r => r.Name == "UnityEngine"))
                {
                    continue;
                }
                foreach (Type t in l_Asm.GetTypes().Where(x => typeof(Object).IsAssignableFrom(x)))
                {
                    AddType(l_Map, t.Name, t);
                    AddType(l_Map, t.FullName.Replace('+', '.'), t);
                }
            }
            return l_Map;
        }

        private static void AddType(Dictionary<string, List<Type>> io_Map, string i_Name, Type t)
        {
            if (!io_Map.TryGetValue(i_Name, out List<Type> l_List))
            {
                io_Map[i_Name] = l_List = new List<Type>();
            }
            l_List.Remove(t);
            l_List.Add(t);
        }

        /// <summary>The game assembly may not be loaded yet when a test first asks for a resource.</summary>
        private static void LoadReferencedAssemblies()
        {
            Queue<Assembly> l_Queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            HashSet<string> l_Seen = new HashSet<string>(l_Queue.Select(a => a.GetName().Name));
            while (l_Queue.Count > 0)
            {
                foreach (AssemblyName l_Ref in l_Queue.Dequeue().GetReferencedAssemblies())
                {
                    string l_N = l_Ref.Name;
                    if (!l_Seen.Add(l_N) || l_N.StartsWith("System") || l_N.StartsWith("Microsoft") || l_N == "netstandard"
                        || l_N == "mscorlib" || l_N.StartsWith("xunit") || l_N.StartsWith("testhost"))
                    {
                        continue;
                    }
                    try
                    {
                        l_Queue.Enqueue(Assembly.Load(l_Ref));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion
    }
}
