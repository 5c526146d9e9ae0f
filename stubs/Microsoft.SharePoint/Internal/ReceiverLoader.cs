// Part of the SharePoint stand-in (no counterpart in the object model): loads the product's classes
// the farm calls (feature and event receivers, workflows) from "assembly, class" names. A strong name
// that does not load (the stand-in's builds are not signed) falls back to the simple assembly name.
using System;
using System.Reflection;

namespace Microsoft.SharePoint.Internal
{
    internal static class ReceiverLoader
    {
        internal static Type LoadType(string assemblyName, string className)
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.Load(assemblyName);
            }
            catch (Exception)
            {
                assembly = Assembly.Load(new AssemblyName(assemblyName).Name);
            }
            Type type = assembly.GetType(className.Trim(), false);
            if (type == null)
                throw new SPException("Class " + className + " was not found in assembly " + assemblyName + ".");
            return type;
        }

        internal static object Create(string assemblyName, string className)
        {
            return Activator.CreateInstance(LoadType(assemblyName, className));
        }
    }
}
