// Stand-in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ConfigurationSourceBuilder:
// collects the sections a block's fluent configuration builds (e.g. ConfigureLogging) and writes them
// into a configuration source.
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class ConfigurationSourceBuilder
    {
        private readonly Dictionary<string, object> sections = new Dictionary<string, object>();

        internal void AddSection(string sectionName, object section)
        {
            sections[sectionName] = section;
        }

        internal object GetSection(string sectionName)
        {
            object section;
            return sections.TryGetValue(sectionName, out section) ? section : null;
        }

        /// <summary>Puts the built sections into the source, replacing sections of the same name.</summary>
        public void UpdateConfigurationWithReplace(IConfigurationSource configurationSource)
        {
            foreach (KeyValuePair<string, object> section in sections)
            {
                configurationSource.Remove(section.Key);
                configurationSource.Add(section.Key, section.Value);
            }
        }
    }
}
