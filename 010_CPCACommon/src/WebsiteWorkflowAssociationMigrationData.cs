/*
 * Bundles workflow association records for one web, list and content type into two separate lists;
 * [Serializable] lets runtime serializers handle it, which requires the element types to be
 * serializable as well.
 */
using System;
using System.Collections.Generic;

namespace CPCACommon
{
    [Serializable()]
    public class WebsiteWorkflowAssociationMigrationData
    {
        public List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationMigrationData { get; set; }
        public List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationMigrationData { get; set; }
        public string ListName { get; set; }
        public string WebUrl { get; set; }
        public string ContentTypeName { get; set; }
        public bool IsListAssociation { get; set; }
        public WorkflowHierarchyLevel HierarchyLevel { get; set; }
    }
}
