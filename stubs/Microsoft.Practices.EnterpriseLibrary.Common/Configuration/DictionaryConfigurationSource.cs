// Stand-in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.DictionaryConfigurationSource:
// configuration sections held in memory by name.
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class DictionaryConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<string, object> sections = new Dictionary<string, object>();

        public object GetSection(string sectionName)
        {
            object section;
            return sections.TryGetValue(sectionName, out section) ? section : null;
        }

        /// <summary>
        /// Any object can be stored as a section here, such as a LoggingSettings, while the
        /// library's Add takes a ConfigurationSection.
        /// </summary>
        public void Add(string sectionName, object configurationSection)
        {
            sections[sectionName] = configurationSection;
        }

        public void Remove(string sectionName)
        {
            sections.Remove(sectionName);
        }

        public bool Contains(string sectionName)
        {
            return sections.ContainsKey(sectionName);
        }

        internal IEnumerable<object> Sections { get { return sections.Values; } }
    }
}
