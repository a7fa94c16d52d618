// Stand-in for Unity's Instantiate: copies a GameObject with its components and children (or a ScriptableObject)
// through its serialized fields, and points references inside the copy at the copy's own objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object skip = new object();
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                // Only Awake is sent to the copy here, whereas Unity also calls OnEnable when it
                // instantiates a ScriptableObject.
                Engine.SendMessage(copy, "Awake");
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = cloneObject(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is GameObject)
                {
                    continue;
                }
                (pair.Key as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                copyFields(pair.Key, pair.Value, map);
                (pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            Transform t = root.transform;
            if (parent != null && !worldSpace)
            {
                t.SetParent(parent, false);
            }
            else
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
                t.localScale = source.transform.lossyScale;
                if (parent != null)
                {
                    t.SetParent(parent, true);
                }
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Engine.ActivateNew(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject cloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.activeFlag = source.activeFlag;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c == null)
                {
                    continue;
                }
                Component cc = Engine.CreateComponent(copy, c.GetType());
                if (cc is Transform ct)
                {
                    copy.transform = ct;
                    Transform st = (Transform)c;
                    ct.localPosition = st.localPosition;
                    ct.localRotation = st.localRotation;
                    ct.localScale = st.localScale;
                }
                if (cc is Behaviour cb)
                {
                    cb.enabledFlag = ((Behaviour)c).enabledFlag;
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = cloneObject(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        // As Unity's serializer leaves none null: serialized fields of [Serializable] classes, lists and arrays get an
        // empty instance when an object is created.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type type = f.FieldType;
                if (f.GetValue(target) != null || type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                {
                    continue;
                }
                if (type.IsArray && type.GetArrayRank() == 1)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(type));
                }
                else if (type.IsSerializable && !type.IsAbstract && !type.IsInterface && !type.IsGenericType && type.Namespace != "System" && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object inner = Activator.CreateInstance(type, true);
                    FillDefaults(inner, depth + 1);
                    f.SetValue(target, inner);
                }
            }
        }

        // The fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        fields.Add(f);
                    }
                }
            }
            fieldCache[type] = fields;
            return fields;
        }

        private static void copyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = copyValue(f.GetValue(from), map, depth);
                if (value != skip)
                {
                    f.SetValue(to, value);
                }
            }
        }

        private static object copyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object uo)
            {
                return map.TryGetValue(uo, out Object mapped) ? mapped : uo;
            }
            Type type = value.GetType();
            if (depth > 10)
            {
                return skip;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = copyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == skip ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object copied = copyValue(item, map, depth + 1);
                    list.Add(copied == skip ? null : copied);
                }
                return list;
            }
            if (type.IsValueType)
            {
                // A serializable struct is copied field by field, so references inside it point into the copy too.
                if (!type.IsSerializable || type.Namespace == "UnityEngine" || type.Namespace == "System")
                {
                    return value;
                }
                object boxed = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                copyFields(value, boxed, map, depth + 1);
                return boxed;
            }
            if (!type.IsSerializable || type.IsGenericType || type.Namespace == "System" || typeof(Delegate).IsAssignableFrom(type))
            {
                return skip;
            }
            object inner = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            copyFields(value, inner, map, depth + 1);
            (inner as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return inner;
        }
    }
}
