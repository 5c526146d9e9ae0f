// Stand-in for Microsoft.SharePoint.SPContentType: a content type of a web or list: its name, id, parent, columns (field links).
using System;

namespace Microsoft.SharePoint
{
    public class SPContentType
    {
        private readonly SPFieldCollection fields;

        public SPContentType(SPContentType parentContentType, SPContentTypeCollection parentCollection, string name)
        {
            Parent = parentContentType;
            Name = name;
            Id = new SPContentTypeId((parentContentType == null ? "0x01" : parentContentType.Id.ToString()) + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant());
            FieldLinks = new SPFieldLinkCollection();
            if (parentContentType != null)
                foreach (SPFieldLink link in parentContentType.FieldLinks)
                    FieldLinks.Add(link);
            Collection = parentCollection;
        }

        internal SPContentTypeCollection Collection { get; set; }
        public SPContentTypeId Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool Sealed { get; set; }
        public bool ReadOnly { get; set; }
        public bool Hidden { get; set; }
        public SPContentType Parent { get; private set; }
        public SPFieldLinkCollection FieldLinks { get; private set; }

        /// <summary>The columns the content type links to, taken from the fields of its list or web.</summary>
        public SPFieldCollection Fields
        {
            get
            {
                SPFieldCollection all = Collection == null ? null : Collection.FieldSource;
                SPFieldCollection result = SPFieldCollection.Detached();
                if (all != null)
                    foreach (SPFieldLink link in FieldLinks)
                    {
                        SPField f = all.GetFieldOrNull(link.Name);
                        if (f != null) result.AddExisting(f);
                    }
                return result;
            }
        }

        /// <summary>Saves the changes; with updateChildren the child content types get the parent's field links too.</summary>
        public void Update(bool updateChildren)
        {
            if (updateChildren && Collection != null)
                foreach (SPContentType child in Collection)
                    if (child.Parent == this)
                        foreach (SPFieldLink link in FieldLinks)
                            if (child.FieldLinks[link.Id] == null) child.FieldLinks.Add(link);
        }

        public void Update()
        {
            Update(false);
        }

        private Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection workflowAssociations;
        /// <summary>The workflows attached to the content type.</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return workflowAssociations ?? (workflowAssociations = new Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection(null)); }
        }

        /// <summary>Adds the workflow association to the associations here.</summary>
        public Microsoft.SharePoint.Workflow.SPWorkflowAssociation AddWorkflowAssociation(Microsoft.SharePoint.Workflow.SPWorkflowAssociation workflowAssociation)
        {
            return WorkflowAssociations.Add(workflowAssociation);
        }

        /// <summary>The web the content type is defined on: the web of its list, else the web whose
        /// own content types hold it.</summary>
        public SPWeb ParentWeb
        {
            get
            {
                SPFieldCollection source = Collection == null ? null : Collection.FieldSource;
                if (source != null && source.List != null) return source.List.ParentWeb;
                foreach (Microsoft.SharePoint.Administration.SPWebApplication app in Microsoft.SharePoint.Administration.SPWebService.ContentService.WebApplications)
                    foreach (SPSite site in app.Sites)
                        foreach (SPWeb web in site.AllWebs)
                        {
                            foreach (SPContentType t in web.ContentTypes)
                                if (t == this) return web;
                            foreach (SPList list in web.Lists)
                                foreach (SPContentType t in list.ContentTypes)
                                    if (t == this) return web;
                        }
                return null;
            }
        }
    }
}
