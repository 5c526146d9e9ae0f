using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// This class holds all of the UI data for AssociateWorkflow
    /// </summary>
    [Serializable]
    public class AssociateWorkflowData : ActionDataHolder, IValidatedModel
    {
        public string WorkflowAssociationName { get; set; }
        public string WorkflowAssociationId { get; set; }
        public string ListType { get; set; }
        public string ListNameContains { get; set; }
        public string ContentType { get; set; }

        public string srcName { get; set; }
        public string srcUrl { get; set; }
        public string srcType { get; set; }
        public Guid srcSiteGuid { get; set; }
        public Guid srcWebGuid { get; set; }
        public Guid srcListGuid { get; set; }
        public Guid srcFarmGuid { get; set; }
        public string srcFarmUrl { get; set; }
        public Guid srcBaseTemplateId { get; set; }

        public bool bMatchNameTemplate { get; set; }
        public bool bMatchNameOnly { get; set; }
        public bool bMatchTemplateOnly { get; set; }
        public bool bRemoveOperation { get; set; }
        public bool bRemoveWorkflowAndTemplate { get; set; }
        public bool bIsSrcClaimsEnabled { get; set; }

        /// <summary>
        /// Added to seperate the SPD and OOTB workflows
        /// </summary>
        public WorkflowAssociationMigrationData workflowAssociationMD { get; set; }
        /// <summary>
        /// OOTB_WorkflowAssociations and SPD_WorkflowAssociations are never created here, so they
        /// stay null until a caller assigns them.
        /// </summary>
        public List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociations { get; set; }
        public List<WorkflowAssociationMigrationData> SPD_WorkflowAssociations { get; set; }
        public bool isSPDWorkflow { get; set; }
        public bool isOOTBWorkflow { get; set; }
        public bool isNintexWorkflow { get; set; }
        public bool isSiteWorkflow { get; set; }
        public string HistoryListName { get; set; }
        public string TaskListName { get; set; }
        public string websiteURL { get; set; }
        public string wfaName { get; set; }
        public string ContentTypeName { get; set; }

        /// <summary>
        /// Always returns an empty list, so these settings never block the action at this stage.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            return errors;
        }
    }

    /// <summary>
    /// Addes this to get the workflow association client settings from the v2061 and from the OOTB workflow
    /// </summary>
    [Serializable]
    public class WorkflowAssociationIdentity
    {
        /// <summary>
        /// The constructor is the only way to build this type, since it has no parameterless
        /// constructor.
        /// </summary>
        public WorkflowAssociationIdentity(string name, Guid baseid)
        {
            this.WorkflowName = name;
            this.WorkflowBaseTemplateId = baseid;
        }
        public string WorkflowName { get; set; }
        public System.Guid WorkflowBaseTemplateId { get; set; }
    }

    /// <summary>
    /// This will hold the details of any workflow association irrespective of which site/list it is at
    /// </summary>
    [Serializable]
    public class WorkflowAssociationMigrationData
    {
        /// <summary>
        /// Static, mutable and shared by every instance; the entries are uppercase GUID strings, so
        /// a match against a formatted Guid needs a case-insensitive comparison or an uppercase
        /// format.
        /// </summary>
        public static List<string> OOTB_Workflow_Guids = new List<string>() { 
            "C6964BFF-BF8D-41AC-AD5E-B61EC111731A", //Approval - SharePoint 2010
            "DD19A800-37C1-43C0-816D-F8EB5F4A4145", //Approval
            "3BFB07CB-5C6A-4266-849B-8D6711700409", //Three-State
            "8AD4D8F0-93A7-4941-9657-CF3706F00409", //Collect Feedback - SharePoint 2010 
            "77C71F43-F403-484B-BCB2-303710E00409", //Collect Feedback
            "1BE2E16E-961B-4898-9DFD-D33D15981EAE", //Collect Signatures - SharePoint 2010
            "49A1FFA8-B55F-486A-8D8B-0963C3027F45", //Collect Signatures   
            "C6964BFF-BF8D-41AC-AD5E-B61EC111731C", //Disposition Approval - SharePoint 2010
            "46C389A4-6E18-476C-AA17-289B0C79FB8F", //Disposition Approval
            "2F213931-3B93-4F81-B021-3022434A3114", //Publishing Approval Disposition Workflow
            "E43856D2-1BB4-40EF-B08B-016D89A00409" //Translation Management
        };
        public bool AllowAsyncManualStart { get; set; }
        public bool AllowManual { get; set; }
        public bool AutoStartChange { get; set; }
        public bool AutoStartCreate { get; set; }
        public string AssociationData { get; set; }
        public string AssociationName { get; set; }
        public bool AssociationNameChanged { get; set; }
        public Guid BaseId { get; set; }
        public string ChoiceColumnName { get; set; }
        public string ConfigHref { get; set; }
        public string ContentTypeName { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public string HistoryListTitle { get; set; }
        public Guid Id { get; set; }
        public bool IsReusableDesignerWorkflow { get; set; }
        /// <summary>
        /// Never created here, so it is null until a caller assigns it.
        /// </summary>
        public List<DesignerFilesDetails> ListFieldValues { get; set; }
        public bool LockItem { get; set; }
        public bool MarkedForDelete { get; set; }
        public Guid ParentAssociationId { get; set; }
        public string PermissionsManual { get; set; }
        public string RulesHref { get; set; }
        public string TaskListTitle { get; set; }
        public string TemplateName { get; set; }
        public string WorkflowFolderName { get; set; }
        public string XomlHref { get; set; }
    }

    /// <summary>
    /// This class holds the migration info directly from the webservice
    /// We should be able to get the workflow association details or 
    /// can be replaced by WebsiteWorkflowAssociationMigrationData
    /// </summary>
    [Serializable]
    public class WebsiteWorkflowAssociationMigrationData
    {
        /// <summary>
        /// Neither list is created here; readers must handle null.
        /// </summary>
        public List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationMigrationData { get; set; }
        public List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationMigrationData { get; set; }

        public string ListName { get; set; }
        public string WebUrl { get; set; }
        public string ContentTypeName { get; set; }
        public bool IsListAssociation { get; set; }
        public WorkflowHierarchyLevel HierarchyLevel { get; set; }
    }

    [Serializable]
    public class ContentTypeDetails
    {
        public string Description { get; set; }
        public string FieldSchemaXml { get; set; }
        public string Group { get; set; }
        public bool Hidden { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public bool ReadOnly { get; set; }
    }

    [Serializable]
    public class DesignerFilesDetails
    {
        [DataContract]
        public enum FileType
        {
            [EnumMember]
            Xoml,
            [EnumMember]
            Rules,
            [EnumMember]
            Config
        }
        /// <summary>
        /// Kept so serializers and object initializers can build an instance without a file type.
        /// </summary>
        public DesignerFilesDetails()
        {
        }

        /// <summary>
        /// Constructor to create a new DesignerFilesDetails class for a particular file type(this is for easy reference of the file type)
        /// </summary>
        /// <param name="currentFileType">File type for designer file (Xoml, Rules or Config)</param>
        public DesignerFilesDetails(FileType currentFileType)
        {
            CurrentFileType = currentFileType;
        }

        public ContentTypeDetails ContentType { get; set; }
        public string ContentTypeId { get; set; }
        public string ContentTypeName { get; set; }
        public string ContentTypeXml { get; set; }

        /// <summary>
        /// Current DesighnerFile type(Xoml, Rules or Config)
        /// </summary>
        public FileType CurrentFileType { get; set; }
        public string FieldId { get; set; }
        public string FieldName { get; set; }
        public bool IsHistoryList { get; set; }
        public bool IsSiteLevelField { get; set; }
        public bool IsTaskList { get; set; }
        public string ListId { get; set; }
        public string ListName { get; set; }
        public Guid ListTemplateFeatureId { get; set; }
        public string SiteColumnId { get; set; }
        public string SiteColumnName { get; set; }
    }
}
