// Stand-in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.IConfigurationSource: where
// the blocks' configuration sections are read from.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        object GetSection(string sectionName);
        void Add(string sectionName, object configurationSection);
        void Remove(string sectionName);
    }
}
