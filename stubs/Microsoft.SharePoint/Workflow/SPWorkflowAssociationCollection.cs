// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection: the workflows attached to
// a list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociationCollection : IEnumerable<SPWorkflowAssociation>
    {
        private readonly SPList list;
        private readonly List<SPWorkflowAssociation> associations = new List<SPWorkflowAssociation>();

        internal SPWorkflowAssociationCollection(SPList list)
        {
            this.list = list;
        }

        public int Count { get { return associations.Count; } }
        public SPWorkflowAssociation this[Guid associationId] { get { return associations.Find(a => a.Id == associationId); } }

        /// <summary>
        /// cultureInfo is ignored here; SharePoint matches the name in that culture.
        /// </summary>
        public SPWorkflowAssociation GetAssociationByName(string associationName, CultureInfo cultureInfo)
        {
            return associations.Find(a => string.Equals(a.Name, associationName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The association is kept only in memory; SharePoint's Add also saves it to the content
        /// database.
        /// </summary>
        public SPWorkflowAssociation Add(SPWorkflowAssociation association)
        {
            if (association.BaseTemplate == null)
                throw new SPException("The workflow association has no workflow template.");
            association.ParentList = list;
            associations.Add(association);
            return association;
        }

        public void Remove(SPWorkflowAssociation association)
        {
            associations.Remove(association);
        }

        public IEnumerator<SPWorkflowAssociation> GetEnumerator() { return associations.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Remove(Guid associationId)
        {
            associations.RemoveAll(a => a.Id == associationId);
        }
    }
}
