// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowTemplate: a workflow installed on a site
// collection by a feature's <Workflow Id Name Description CodeBesideClass CodeBesideAssembly> element.
using System;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
        internal SPWorkflowTemplate(XElement element)
        {
            Id = new Guid((string)element.Attribute("Id"));
            Name = (string)element.Attribute("Name");
            Description = (string)element.Attribute("Description") ?? "";
            CodeBesideClass = (string)element.Attribute("CodeBesideClass");
            CodeBesideAssembly = (string)element.Attribute("CodeBesideAssembly");
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        internal string CodeBesideClass { get; private set; }
        internal string CodeBesideAssembly { get; private set; }

        /// <summary>The status and start pages of the template's instances, and whether lists get a status column.</summary>
        public string StatusUrl { get; set; } = "_layouts/WrkStat.aspx";
        public string InstantiationUrl { get; set; } = string.Empty;
        public bool StatusColumn { get; set; } = true;
    }
}
