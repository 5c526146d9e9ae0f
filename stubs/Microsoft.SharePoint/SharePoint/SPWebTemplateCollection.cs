// Stand-in for Microsoft.SharePoint.SPWebTemplateCollection: site templates, by position or name.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Holds a copy of the templates it is given; a name that matches no template gives null.
    /// </summary>
    public class SPWebTemplateCollection : IEnumerable<SPWebTemplate>
    {
        private readonly List<SPWebTemplate> templates;

        internal SPWebTemplateCollection(IEnumerable<SPWebTemplate> templates)
        {
            this.templates = new List<SPWebTemplate>(templates);
        }

        public int Count { get { return templates.Count; } }
        public SPWebTemplate this[int index] { get { return templates[index]; } }
        public SPWebTemplate this[string name] { get { return templates.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public IEnumerator<SPWebTemplate> GetEnumerator() { return templates.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
