using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace NAudio.Wave
{
    /// <summary>
    /// Binder die alleen de eigen datatypes van de applicatie toelaat bij het deserialiseren
    /// </summary>
    internal sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The type must resolve through an assembly-qualified name. Types that cannot be
            // resolved are rejected just like types that are not allowed.
            Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed: " + typeName);
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays and List<T> are allowed only if their element types are allowed, checked
            // recursively. Every other generic type is refused.
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() != typeof(List<>))
                {
                    return false;
                }
                return type.GetGenericArguments().All(IsAllowed);
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(object))
            {
                return true;
            }
            // Besides the listed primitive-like types and plain objects (the lock objects of the
            // stored smoothing parameters), only types from the application's own assemblies are
            // accepted.
            Assembly assembly = type.Assembly;
            return assembly == typeof(PreMergeToMergedDeserializationBinder).Assembly
                || assembly == typeof(Vector2D).Assembly
                || assembly == typeof(Utilities.SmoothingParameter).Assembly;
        }
    }
}
