// Engine stand-in: which fields the engine serializes (public or [SerializeField], not static, const,
// readonly or [NonSerialized]), and the engine's habit of starting serialized arrays, lists, strings and
// [Serializable] class fields non-null on the objects it creates.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> _fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly Assembly _engine = typeof(Object).Assembly;

        /// <summary>Fields copied by Instantiate: the game's serialized fields; for the engine's own
        /// component types, their whole state past the object model's bookkeeping.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            return _fields.GetOrAdd(type, t =>
            {
                var list = new List<FieldInfo>();
                for (Type b = t; b != null && b != typeof(Object) && b != typeof(Component) && b != typeof(MonoBehaviour)
                    && b != typeof(Transform) && b != typeof(object); b = b.BaseType)
                {
                    foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        // Unlike the engine, the field's type is not checked, so a public
                        // dictionary or interface field is listed too.
                        if (b.Assembly == _engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                    }
                }
                return list.ToArray();
            });
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(string);
        }

        internal static object Create(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void InitFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == _engine) continue;
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsSerializableClass(t))
                {
                    object value = Create(t);
                    InitFields(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }
}
