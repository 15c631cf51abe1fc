using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Syvidor.Daltavia.Stubble.ExtensionPoints
{
    internal static class Reflection
    {
        private const BindingFlags AnyInstanceMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// A delegate bound to the object's public instance method of that name, whatever its
        /// parameters, or null when it has none.
        /// </summary>
        public static Delegate GetDynamicMethodDelegateOrDefault(object obj, string methodName)
        {
            var method = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && !m.IsGenericMethodDefinition);
            if (method == null)
                return null;

            var signature = method.GetParameters().Select(p => p.ParameterType).Concat(new[] { method.ReturnType }).ToArray();
            return Delegate.CreateDelegate(Expression.GetDelegateType(signature), obj, method);
        }

        /// <summary>
        /// Sets the service into every writable field and property of the object whose type it fits.
        /// </summary>
        public static void SetAnyFieldOrProperty(object obj, object service)
        {
            var type = obj.GetType();
            foreach (var field in type.GetFields(AnyInstanceMember).Where(f => !f.IsInitOnly && f.FieldType.IsInstanceOfType(service)))
                field.SetValue(obj, service);
            foreach (var property in type.GetProperties(AnyInstanceMember).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.PropertyType.IsInstanceOfType(service)))
                property.SetValue(obj, service);
        }
    }
}
