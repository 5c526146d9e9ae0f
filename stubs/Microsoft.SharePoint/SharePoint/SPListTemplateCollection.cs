// Stand-in for Microsoft.SharePoint.SPListTemplateCollection: list templates by name (display or
// internal); a missing name throws.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPListTemplateCollection : IEnumerable<SPListTemplate>
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(IEnumerable<SPListTemplate> templates)
        {
            this.templates = new List<SPListTemplate>(templates);
        }

        public int Count { get { return templates.Count; } }
        public SPListTemplate this[int index] { get { return templates[index]; } }

        public SPListTemplate this[string strName]
        {
            get
            {
                SPListTemplate template = templates.Find(t => string.Equals(t.Name, strName, StringComparison.OrdinalIgnoreCase))
                    ?? templates.Find(t => string.Equals(t.InternalName, strName, StringComparison.OrdinalIgnoreCase));
                if (template == null) throw new ArgumentException("Value does not fall within the expected range. List template '" + strName + "' does not exist.");
                return template;
            }
        }

        public IEnumerator<SPListTemplate> GetEnumerator() { return templates.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
