// Stand-in for Microsoft.SharePoint.SPWebTemplate: a site template webs can be created from (name "STS#0", title, language).
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Every template built here reports CompatibilityLevel 15, whatever its name or language.
    /// </summary>
    public class SPWebTemplate
    {
        internal SPWebTemplate(string name, string title, uint lcid, int id, int configuration)
        {
            Name = name;
            Title = title;
            Lcid = lcid;
            ID = id;
            Configuration = configuration;
            CompatibilityLevel = 15;
        }

        public string Name { get; private set; }
        public string Title { get; private set; }
        public string Description { get; internal set; }
        public uint Lcid { get; private set; }
        public int ID { get; private set; }
        public int Configuration { get; private set; }
        public bool IsHidden { get; internal set; }
        public bool IsRootWebOnly { get; internal set; }
        public bool IsSubWebOnly { get; internal set; }
        public bool IsCustomTemplate { get; internal set; }
        public string DisplayCategory { get; internal set; }
        public int CompatibilityLevel { get; internal set; }
    }
}
