// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowTemplateCollection: the workflows installed on a
// site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplateCollection : IEnumerable<SPWorkflowTemplate>
    {
        private readonly List<SPWorkflowTemplate> templates = new List<SPWorkflowTemplate>();

        public int Count { get { return templates.Count; } }
        public SPWorkflowTemplate this[Guid id] { get { return templates.Find(t => t.Id == id); } }

        /// <summary>
        /// cultureInfo is ignored here; SharePoint matches the template's name in that culture.
        /// </summary>
        public SPWorkflowTemplate GetTemplateByName(string templateName, CultureInfo cultureInfo)
        {
            return templates.Find(t => string.Equals(t.Name, templateName, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(SPWorkflowTemplate template)
        {
            templates.RemoveAll(t => t.Id == template.Id);
            templates.Add(template);
        }

        public IEnumerator<SPWorkflowTemplate> GetEnumerator() { return templates.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
