// Stand-in for the licensing vendor's SDK: the banner its utilities print first.
using System.Reflection;

namespace Slps.Common
{
    public static class CopyrightBanner
    {
        public static string ForUtilityInAssembly(string utilityName, Assembly assembly)
        {
            var copyright = (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            return utilityName + " version " + assembly.GetName().Version + (copyright != null ? "\n" + copyright.Copyright : string.Empty);
        }
    }
}
