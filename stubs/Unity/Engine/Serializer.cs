// Stand-in for Unity's serializer: which fields are serialized, serialized defaults, blank placeholders, Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nesting of [Serializable] classes stops at depth 7 in this stub; Unity's own
        /// serialization depth limit is 10 levels.
        /// </summary>
        private const int c_MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type i_Type) => i_Type.Assembly == typeof(Object).Assembly;

        /// <summary>Serialized fields (public or [SerializeField], not [NonSerialized], of a serializable type), base classes first.</summary>
        internal static FieldInfo[] GetFields(Type i_Type)
        {
            if (s_Fields.TryGetValue(i_Type, out FieldInfo[] l_Fields))
            {
                return l_Fields;
            }
            List<FieldInfo> l_List = new List<FieldInfo>();
            if (i_Type.BaseType != null && i_Type.BaseType != typeof(object))
            {
                l_List.AddRange(GetFields(i_Type.BaseType));
            }
            foreach (FieldInfo l_F in i_Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!l_F.IsInitOnly && !l_F.IsDefined(typeof(NonSerializedAttribute), false) && (l_F.IsPublic || l_F.IsDefined(typeof(SerializeField), true))
                    && IsSerializableType(l_F.FieldType, true))
                {
                    l_List.Add(l_F);
                }
            }
            l_Fields = l_List.ToArray();
            s_Fields[i_Type] = l_Fields;
            return l_Fields;
        }

        internal static FieldInfo FindField(Type i_Type, string i_Name) => Array.FindLast(GetFields(i_Type), f => f.Name == i_Name);

        /// <summary>T of T[] or List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                return t.GetElementType();
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        private static bool IsSerializableType(Type t, bool i_AllowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableStruct(t) || IsSerializableClass(t))
            {
                return true;
            }
            return i_AllowCollection && ElementType(t) is Type l_Elem && IsSerializableType(l_Elem, false);
        }

        private static bool IsSerializableStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && !t.IsGenericType
            && t.Assembly != typeof(object).Assembly && (IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false));

        internal static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);

        /// <summary>A [Serializable] class instance as Unity's serializer makes it: by its parameterless constructor, else without any.</summary>
        internal static object NewInstance(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        #region Defaults and placeholders
        /// <summary>After AddComponent: Unity's serialized defaults and blank placeholders (the game's own components only).</summary>
        internal static void InitNewComponent(Component i_C)
        {
            if (!IsEngineType(i_C.GetType()))
            {
                InitDefaults(i_C, 0);
                FillPlaceholders(i_C);
            }
        }

        /// <summary>Strings "" instead of null, [Serializable] classes created, lists and arrays empty (game types; engine types keep their own).</summary>
        internal static void InitDefaults(object i_Target, int i_Depth)
        {
            if (IsEngineType(i_Target.GetType()) || i_Depth > c_MaxDepth)
            {
                return;
            }
            foreach (FieldInfo l_F in GetFields(i_Target.GetType()))
            {
                Type t = l_F.FieldType;
                object l_Value = l_F.GetValue(i_Target);
                if (l_Value == null)
                {
                    l_Value = t == typeof(string) ? "" : ElementType(t) is Type l_E ? (t.IsArray ? Array.CreateInstance(l_E, 0) : Activator.CreateInstance(t))
                        : IsSerializableClass(t) && i_Depth < c_MaxDepth ? NewInstance(t) : null;
                    l_F.SetValue(i_Target, l_Value);
                }
                if (l_Value != null && IsSerializableClass(t))
                {
                    InitDefaults(l_Value, i_Depth + 1);
                }
                else if (l_Value is IList l_List && IsSerializableClass(ElementType(t) ?? typeof(object)))
                {
                    for (int i = 0; i < l_List.Count; i++)
                    {
                        l_List[i] ??= NewInstance(ElementType(t));
                        InitDefaults(l_List[i], i_Depth + 1);
                    }
                }
            }
        }

        private static bool IsPlaceholderType(Type t) => typeof(Object).IsAssignableFrom(t) && IsEngineType(t) && !t.IsAbstract
            && !typeof(ScriptableObject).IsAssignableFrom(t) && !typeof(RuntimeAnimatorController).IsAssignableFrom(t)
            && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        /// <summary>Each null serialized field of an engine type gets a blank one: a child object named after the field, or a new asset.</summary>
        internal static void FillPlaceholders(Component i_Owner)
        {
            // Unity leaves unassigned object-reference fields null after AddComponent. This stub
            // instead gives each null field of a concrete engine type a blank child GameObject,
            // Transform or added component, or a new asset. A game component with a null Text
            // field therefore gains a child object named after that field.
            foreach (FieldInfo l_F in GetFields(i_Owner.GetType()))
            {
                if (IsPlaceholderType(l_F.FieldType) && l_F.GetValue(i_Owner) is null)
                {
                    l_F.SetValue(i_Owner, MakePlaceholder(l_F.FieldType, l_F.Name, i_Owner.gameObject));
                }
            }
        }

        private static Object MakePlaceholder(Type t, string i_Name, GameObject i_Owner)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                string l_Ns = t.Namespace ?? "";
                bool l_Rect = i_Owner.m_Transform is RectTransform || typeof(RectTransform).IsAssignableFrom(t) || l_Ns == "UnityEngine.UI" || l_Ns == "TMPro";
                GameObject l_Go = new GameObject(i_Name, i_Owner.m_InScene, l_Rect);
                l_Go.m_Transform.m_Parent = i_Owner.m_Transform;
                i_Owner.m_Transform.m_Children.Add(l_Go.m_Transform);
                return t == typeof(GameObject) ? l_Go : typeof(Transform).IsAssignableFrom(t) ? l_Go.m_Transform : l_Go.AddComponent(t);
            }
            try
            {
                Object l_Asset = (Object)Activator.CreateInstance(t, true);
                l_Asset.name = i_Name;
                return l_Asset;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }
        #endregion

        #region Instantiate
        /// <summary>With a parent the local pose is kept; without, the original's world pose (or the one given).</summary>
        internal static Object Instantiate(Object i_Original, Transform i_Parent, Vector3? i_Position, Quaternion? i_Rotation)
        {
            if (i_Original is null || i_Original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (i_Original is ScriptableObject l_SO)
            {
                ScriptableObject l_Copy = (ScriptableObject)Activator.CreateInstance(l_SO.GetType(), true);
                CopyFields(l_SO, l_Copy, new Dictionary<Object, Object>(), 0);
                l_Copy.m_Name = l_SO.m_Name + "(Clone)";
                l_Copy.Wake();
                return l_Copy;
            }
            if (!(i_Original is GameObject) && !(i_Original is Component))
            {
                Object l_Asset = i_Original.ShallowCopy();
                l_Asset.m_Name = i_Original.m_Name + "(Clone)";
                return l_Asset;
            }
            GameObject l_Source = i_Original as GameObject ?? ((Component)i_Original).gameObject;
            Dictionary<Object, Object> l_Map = new Dictionary<Object, Object>();
            List<(Component, Component)> l_Pairs = new List<(Component, Component)>();
            GameObject l_Clone = CloneTree(l_Source, l_Map, l_Pairs);
            foreach ((Component l_From, Component l_To) in l_Pairs)
            {
                CopyFields(l_From, l_To, l_Map, 0);
            }
            l_Clone.m_Name = l_Source.m_Name + "(Clone)";
            Transform l_T = l_Clone.m_Transform;
            if (i_Parent is not null && !i_Parent.m_Destroyed)
            {
                l_T.m_Parent = i_Parent;
                i_Parent.m_Children.Add(l_T);
            }
            if (i_Position.HasValue)
            {
                l_T.position = i_Position.Value;
                l_T.rotation = i_Rotation.Value;
            }
            else if (l_T.m_Parent is null)
            {
                l_T.position = l_Source.m_Transform.position;
                l_T.rotation = l_Source.m_Transform.rotation;
            }
            UnityHost.ActivationChanged(l_Clone, false);
            return l_Map[i_Original];
        }

        private static GameObject CloneTree(GameObject i_Source, Dictionary<Object, Object> o_Map, List<(Component, Component)> o_Pairs)
        {
            GameObject l_Go = new GameObject(i_Source.m_Name, true, i_Source.m_Transform is RectTransform);
            l_Go.m_ActiveSelf = i_Source.m_ActiveSelf;
            l_Go.tag = i_Source.tag;
            l_Go.m_Transform.CopyLocal(i_Source.m_Transform);
            o_Map[i_Source] = l_Go;
            o_Map[i_Source.m_Transform] = l_Go.m_Transform;
            foreach (Component l_C in i_Source.m_Components)
            {
                if (l_C is Transform || l_C.m_Destroyed)
                {
                    continue;
                }
                Component l_Copy = l_Go.AddComponentRaw(l_C.GetType());
                if (l_C is Behaviour l_B)
                {
                    ((Behaviour)l_Copy).m_IsEnabled = l_B.m_IsEnabled;
                }
                o_Map[l_C] = l_Copy;
                o_Pairs.Add((l_C, l_Copy));
            }
            foreach (Transform l_Child in i_Source.m_Transform.m_Children)
            {
                GameObject l_ChildCopy = CloneTree(l_Child.m_GameObject, o_Map, o_Pairs);
                l_ChildCopy.m_Transform.m_Parent = l_Go.m_Transform;
                l_Go.m_Transform.m_Children.Add(l_ChildCopy.m_Transform);
            }
            return l_Go;
        }

        private static void CopyFields(object i_From, object i_To, Dictionary<Object, Object> i_Map, int i_Depth)
        {
            foreach (FieldInfo l_F in GetFields(i_From.GetType()))
            {
                l_F.SetValue(i_To, CloneValue(l_F.GetValue(i_From), i_Map, i_Depth));
            }
        }

        /// <summary>Deep copy of a serialized value: objects inside the cloned tree re-pointed to their copies, other objects shared.</summary>
        private static object CloneValue(object i_Value, Dictionary<Object, Object> i_Map, int i_Depth)
        {
            if (i_Value is Object l_O)
            {
                return i_Map.TryGetValue(l_O, out Object l_Mapped) ? l_Mapped : l_O;
            }
            Type t = i_Value?.GetType();
            if (i_Value is IList l_List && ElementType(t) is Type l_Elem)
            {
                IList l_New = t.IsArray ? Array.CreateInstance(l_Elem, l_List.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < l_List.Count; i++)
                {
                    object l_Item = CloneValue(l_List[i], i_Map, i_Depth);
                    if (t.IsArray)
                    {
                        l_New[i] = l_Item;
                    }
                    else
                    {
                        l_New.Add(l_Item);
                    }
                }
                return l_New;
            }
            if (t != null && i_Depth < c_MaxDepth && ((IsSerializableStruct(t) && !IsEngineType(t)) || IsSerializableClass(t)))
            {
                object l_Copy = t.IsValueType ? i_Value : NewInstance(t);
                CopyFields(i_Value, l_Copy, i_Map, i_Depth + 1);
                return l_Copy;
            }
            return i_Value;
        }
        #endregion
    }
}
