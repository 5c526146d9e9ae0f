// Stand-in for Microsoft.SharePoint.Administration.SPQuotaTemplateCollection: the quota templates of the
// farm's content service, by position or name.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPQuotaTemplateCollection : IEnumerable<SPQuotaTemplate>
    {
        private readonly List<SPQuotaTemplate> templates = new List<SPQuotaTemplate>();

        public int Count { get { return templates.Count; } }

        public SPQuotaTemplate this[int index] { get { return templates[index]; } }

        public SPQuotaTemplate this[string name]
        {
            get { return templates.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(SPQuotaTemplate template)
        {
            template.QuotaID = templates.Count + 1;
            templates.Add(template);
        }

        public IEnumerator<SPQuotaTemplate> GetEnumerator() { return templates.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
