// Plain stand-in for the Unity engine: Instantiate's cloning (serialized-field copy, reference remapping, deep copy) and the serializer's non-null fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class CoreCloner
    {
        const int MaxDepth = 16;
        const int MaxFillDepth = 7;
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_UserFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_HasReferences = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, bool hasPose, Vector3 position, Quaternion rotation, Transform parent, bool hasParent)
        {
            if (!CoreEngine.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (hasParent && !CoreEngine.IsAlive(parent))
            {
                parent = null;
            }
            GameObject sourceGo = original as GameObject;
            if (original is Component comp)
            {
                sourceGo = comp.m_GameObject;
            }
            if (ReferenceEquals(sourceGo, null))
            {
                return ClonePlain(original);
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone;
            CoreEngine.s_Hold++;
            try
            {
                clone = CloneTree(sourceGo, map, pairs);
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map);
                    FillSerializedNulls(pair.Value);
                }
                Transform src = sourceGo.m_Transform;
                Transform dst = clone.m_Transform;
                if (parent != null)
                {
                    dst.AttachRaw(parent);
                    if (!clone.m_IsAsset && !parent.m_GameObject.m_IsAsset)
                    {
                        CoreEngine.SetSceneRecursive(clone, parent.m_GameObject.m_Scene);
                    }
                    if (hasPose)
                    {
                        dst.position = position;
                        dst.rotation = rotation;
                    }
                }
                else if (hasPose)
                {
                    dst.m_LocalPosition = position;
                    dst.m_LocalRotation = rotation;
                }
                else
                {
                    dst.m_LocalPosition = src.position;
                    dst.m_LocalRotation = src.rotation;
                }
                clone.m_Name = sourceGo.m_Name + "(Clone)";
            }
            finally
            {
                CoreEngine.s_Hold--;
            }
            if (CoreEngine.s_Hold == 0 && !clone.m_IsAsset)
            {
                CoreEngine.ActivateHierarchy(clone);
            }
            return ReferenceEquals(original, sourceGo) ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.m_Name, src.m_Transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Layer = src.m_Layer;
            go.m_Tag = src.m_Tag;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.m_Transform, go.m_Transform));
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = CoreEngine.CreateComponentRaw(go, c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject childClone = CloneTree(child.m_GameObject, map, pairs);
                childClone.m_Transform.AttachRaw(go.m_Transform);
            }
            return go;
        }

        static Object ClonePlain(Object original)
        {
            Type type = original.GetType();
            Object clone;
            try
            {
                clone = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                clone = (Object)RuntimeHelpers.GetUninitializedObject(type);
                CoreEngine.InitObject(clone);
            }
            CopyFields(original, clone, null);
            clone.m_Name = original.m_Name + "(Clone)";
            return clone;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopyFieldsOf(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

        // Engine types (this assembly) copy every field that is not [NonSerialized]; the game's
        // types copy what Unity's serializer keeps.
        static FieldInfo[] CopyFieldsOf(Type type)
        {
            if (s_CopyFields.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized)
                    {
                        continue;
                    }
                    if (t.Assembly == s_EngineAssembly || IsUserSerialized(f))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            s_CopyFields[type] = fields;
            return fields;
        }

        static bool IsUserSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                && IsSerializableType(f.FieldType);
        }

        static bool IsSystemAssembly(Assembly a)
        {
            string n = a.GetName().Name;
            return a == typeof(object).Assembly || n.StartsWith("System") || n == "mscorlib" || n == "netstandard";
        }

        static bool IsSerializableType(Type t)
        {
            if (s_Serializable.TryGetValue(t, out bool result))
            {
                return result;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                result = true;
            }
            else if (t.IsArray)
            {
                // An array or List whose elements are themselves arrays or Lists passes this test
                // here, while Unity's serializer does not serialize such nested collections.
                result = t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                result = IsSerializableType(t.GetGenericArguments()[0]);
            }
            else if (t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t.ContainsGenericParameters)
            {
                result = false;
            }
            else if (t.Assembly == s_EngineAssembly)
            {
                result = t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine.Events";
            }
            else if (IsSystemAssembly(t.Assembly))
            {
                result = false;
            }
            else
            {
                result = t.IsDefined(typeof(SerializableAttribute), false);
            }
            s_Serializable[t] = result;
            return result;
        }

        static bool HasReferences(Type t)
        {
            if (s_HasReferences.TryGetValue(t, out bool result))
            {
                return result;
            }
            if (t.IsPrimitive || t.IsEnum || t.IsPointer)
            {
                result = false;
            }
            else if (!t.IsValueType)
            {
                result = true;
            }
            else
            {
                result = false;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType != t && HasReferences(f.FieldType))
                    {
                        result = true;
                        break;
                    }
                }
            }
            s_HasReferences[t] = result;
            return result;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > MaxDepth)
            {
                return v;
            }
            if (t.IsValueType)
            {
                if (!HasReferences(t))
                {
                    return v;
                }
                foreach (FieldInfo f in CopyFieldsOf(t))
                {
                    f.SetValue(v, CopyValue(f.GetValue(v), map, depth + 1));
                }
                return v;
            }
            if (t.IsArray)
            {
                var array = (Array)v;
                Type element = t.GetElementType();
                if (array.Rank != 1 || !HasReferences(element))
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, list.Count);
                bool deep = HasReferences(t.GetGenericArguments()[0]);
                foreach (object item in list)
                {
                    copy.Add(deep ? CopyValue(item, map, depth + 1) : item);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dict = (IDictionary)v;
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                {
                    copy[e.Key] = CopyValue(e.Value, map, depth + 1);
                }
                return copy;
            }
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return v;
            }
            // The copy keeps the value's runtime type, so a derived instance stays derived;
            // without SerializeReference, Unity's serializer would store it as the field's
            // declared type and drop the derived part.
            if (t.Assembly == s_EngineAssembly || (!IsSystemAssembly(t.Assembly) && t.IsDefined(typeof(SerializableAttribute), false)))
            {
                object copy = CreateInstance(t);
                foreach (FieldInfo f in CopyFieldsOf(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                }
                return copy;
            }
            return v;
        }

        static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // Like Unity's serializer: a MonoBehaviour's serialized string, array, List and
        // serializable-class fields are never null.
        internal static void FillSerializedNulls(Component c)
        {
            // Only the game's MonoBehaviours are filled; other objects cloned through ClonePlain
            // keep their null fields, whereas Unity's serializer also fills those of a
            // ScriptableObject.
            if (c is MonoBehaviour && c.GetType().Assembly != s_EngineAssembly)
            {
                Fill(c, c.GetType(), 0);
            }
        }

        static FieldInfo[] UserFieldsOf(Type type)
        {
            if (s_UserFields.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t.Assembly != s_EngineAssembly && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsUserSerialized(f))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            s_UserFields[type] = fields;
            return fields;
        }

        static bool IsFillableClass(Type t)
        {
            return !t.IsValueType && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
        }

        static object NewEmpty(Type t)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            if (IsFillableClass(t))
            {
                return CreateInstance(t);
            }
            return null;
        }

        static void Fill(object target, Type type, int depth)
        {
            foreach (FieldInfo f in UserFieldsOf(type))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = NewEmpty(ft);
                    if (value == null)
                    {
                        continue;
                    }
                    f.SetValue(target, value);
                }
                if (depth >= MaxFillDepth)
                {
                    continue;
                }
                object filled = FillInside(value, ft, depth + 1);
                if (ft.IsValueType && filled != null)
                {
                    f.SetValue(target, filled);
                }
            }
        }

        // Fills the nested serialized fields of a value; returns the box for structs.
        static object FillInside(object value, Type declared, int depth)
        {
            if (declared.IsArray)
            {
                Type element = declared.GetElementType();
                if (NeedsFill(element))
                {
                    var array = (Array)value;
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(FillElement(array.GetValue(i), element, depth), i);
                    }
                }
                return null;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = declared.GetGenericArguments()[0];
                if (NeedsFill(element))
                {
                    var list = (IList)value;
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i] = FillElement(list[i], element, depth);
                    }
                }
                return null;
            }
            if (NeedsFill(declared))
            {
                Fill(value, value.GetType(), depth);
                return value;
            }
            return null;
        }

        static object FillElement(object element, Type type, int depth)
        {
            if (element == null)
            {
                element = NewEmpty(type);
                if (element == null)
                {
                    return null;
                }
            }
            Fill(element, element.GetType(), depth);
            return element;
        }

        static bool NeedsFill(Type t)
        {
            if (t.IsValueType)
            {
                return !t.IsPrimitive && !t.IsEnum && t.Assembly != s_EngineAssembly && IsSerializableType(t) && HasReferences(t);
            }
            return IsFillableClass(t) && t.Assembly != s_EngineAssembly;
        }
    }
}
