/*
 * A plain struct of host facts. Virtualized is nullable, so "unknown" stays distinct from false.
 */
namespace Belvovan.Core.Logic.Meter
{
    public struct HostInfo
    {
        public string Name;
        public string IPAddress;
        public string Locale;
        public bool? Virtualized;
        public string SourceLangName;
        public string SourceLangVersion;
    }
}
