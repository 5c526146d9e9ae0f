// Part of the client object model stand-in: reads and writes farm object properties by name, converting between
// the value types of the two models (their enums share member names, ids are Guid or int on both sides).
using System;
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

        public static object Invoke(object server, string method, params object[] args)
        {
            MethodInfo info = server.GetType().GetMethod(method, Lookup, null, Array.ConvertAll(args, a => a.GetType()), null);
            if (info == null)
                return null;
            try
            {
                return info.Invoke(server, args);
            }
            catch (TargetInvocationException e)
            {
                throw new ServerException(e.InnerException.Message);
            }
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
            if (value.GetType().IsEnum)
                value = System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type);
            return value;
        }
    }
}
