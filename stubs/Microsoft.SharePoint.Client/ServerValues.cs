// Part of the client object model stand-in: reads and writes farm object properties by name, converting between
// the value types of the two models (their enums share member names, ids are Guid or int on both sides).
using System;
using System.Linq;
using System.Reflection;

namespace Microsoft.SharePoint.Client
{
    internal static class ServerValues
    {
        private const BindingFlags Lookup = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public static bool TryRead(object server, string name, out object value)
        {
            value = null;
            PropertyInfo property = server.GetType().GetProperty(name, Lookup);
            if (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)
                return false;
            try
            {
                value = property.GetValue(server, null);
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }

        public static object Read(object server, string name)
        {
            if (server == null)
                return null;
            object value;
            TryRead(server, name, out value);
            return value;
        }

        public static void Write(object server, string name, object value)
        {
            PropertyInfo property = server.GetType().GetProperty(name, Lookup);
            if (property == null || !property.CanWrite)
                throw new ServerException("Property '" + name + "' cannot be set on " + server.GetType().Name + ".");
            property.SetValue(server, Convert(value, property.PropertyType), null);
        }

        /// <summary>Saves a farm object that has a save step (Update); objects of the in-memory farm without one
        /// hold their property values as soon as they are set.</summary>
        public static void Save(object server)
        {
            if (server != null && server.GetType().GetMethod("Update", Type.EmptyTypes) != null)
                Invoke(server, "Update");
        }

        /// <summary>Calls a method of the farm object; arguments convert as property values do. A farm object
        /// without such a method fails the request.</summary>
        public static object Invoke(object server, string method, params object[] args)
        {
            if (server == null)
                throw new ServerException("The object does not exist on the server.");
            MethodInfo[] candidates = server.GetType().GetMethods(Lookup)
                .Where(m => string.Equals(m.Name, method, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length)
                .OrderByDescending(m => m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).Count(exact => exact))
                .ToArray();
            foreach (MethodInfo info in candidates)
            {
                object[] converted;
                try
                {
                    converted = info.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    continue;
                }
                try
                {
                    return info.Invoke(server, converted);
                }
                catch (TargetInvocationException e)
                {
                    throw new ServerException(e.InnerException.Message);
                }
            }
            throw new ServerException("The operation " + method + " is not supported on " + server.GetType().Name + ".");
        }

        public static object Convert(object value, Type target)
        {
            if (value == null)
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (type.IsEnum)
            {
                string text = value.ToString();
                try
                {
                    return Enum.Parse(type, text, true);
                }
                catch (ArgumentException)
                {
                    return Enum.ToObject(type, System.Convert.ToInt64(value.GetType().IsEnum ? System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value));
                }
            }
            if (type == typeof(Guid))
                return new Guid(value.ToString());
            if (type == typeof(BasePermissions))
                return BasePermissions.FromMask(System.Convert.ToUInt64(value));
            if (value.GetType().IsEnum)
                value = System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type);
            ConstructorInfo fromText = type.GetConstructor(new[] { typeof(string) });
            if (fromText != null)
                return fromText.Invoke(new object[] { value.ToString() });
            throw new InvalidCastException("A " + value.GetType().Name + " value cannot be used as " + type.Name + ".");
        }
    }
}
