// Stand-in for Unity's serializer: which fields Instantiate copies (public or [SerializeField], no delegates),
// how it copies them (references inside the original point at the copy, lists, arrays and [Serializable]
// classes are copied), and the empty arrays and lists it gives a new component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute)) : field.IsDefined(typeof(SerializeField));
                    if (serialized && !typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly)
                    {
                        yield return field;
                    }
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in Fields(from.GetType()))
            {
                if (Copyable(field.FieldType))
                {
                    field.SetValue(to, Copy(field.GetValue(from), map));
                }
            }
        }

        internal static void FillEmpty(object component)
        {
            foreach (FieldInfo field in Fields(component.GetType()))
            {
                if (field.GetValue(component) == null && (field.FieldType.IsArray || IsList(field.FieldType)))
                {
                    field.SetValue(component, field.FieldType.IsArray
                        ? Array.CreateInstance(field.FieldType.GetElementType(), 0)
                        : Activator.CreateInstance(field.FieldType));
                }
            }
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool Copyable(Type type)
        {
            // Nested arrays and lists pass here, so this stub copies jagged arrays and lists of
            // lists, which Unity's serializer skips.
            if (type.IsArray)
            {
                return Copyable(type.GetElementType());
            }
            if (IsList(type))
            {
                return Copyable(type.GetGenericArguments()[0]);
            }
            // Any struct counts as copyable here, while Unity serializes custom structs only when
            // they carry [Serializable].
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type));
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Copy(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Copy(item, map));
                    }
                    return newList;
            }
            if (value.GetType().IsValueType)
            {
                return value;
            }
            object copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
