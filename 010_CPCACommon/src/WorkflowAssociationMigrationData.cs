/*
 * Serializable data for migrating a single workflow association: its flags, names, links and
 * Guids, a list of DesignerFilesDetails entries, and a static list of Guid strings shared across
 * instances. Each DesignerFilesDetails records which file kind it belongs to through the nested
 * FileType enum, names the related list, field, site column and content type, and can carry a
 * ContentTypeDetails snapshot with the content type's schema XML and flags. Nothing here validates
 * or links these values; callers fill and read them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CPCACommon
{
   /// <summary>
   /// Guid properties such as BaseId and ParentAssociationId stay Guid.Empty unless assigned, and
   /// string properties stay null.
   /// </summary>
   [Serializable]
   public class WorkflowAssociationMigrationData
    {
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
        /// Holds DesignerFilesDetails entries and is null until a caller assigns a list.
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
        /// <summary>
        /// Static, so one list is shared by every instance and any change to it is seen everywhere;
        /// the entries are uppercase Guid text, while Guid.ToString() produces lowercase, so
        /// matching a Guid against them needs a case-insensitive comparison.
        /// </summary>
        public static List<String> OOTB_Workflow_Guids = new List<string>
                                                             {
                                                                 "C6964BFF-BF8D-41AC-AD5E-B61EC111731A",
                                                                 "DD19A800-37C1-43C0-816D-F8EB5F4A4145",
                                                                 "3BFB07CB-5C6A-4266-849B-8D6711700409",
                                                                 "8AD4D8F0-93A7-4941-9657-CF3706F00409",
                                                                 "77C71F43-F403-484B-BCB2-303710E00409",
                                                                 "1BE2E16E-961B-4898-9DFD-D33D15981EAE",
                                                                 "49A1FFA8-B55F-486A-8D8B-0963C3027F45",
                                                                 "C6964BFF-BF8D-41AC-AD5E-B61EC111731C",
                                                                 "46C389A4-6E18-476C-AA17-289B0C79FB8F",
                                                                 "2F213931-3B93-4F81-B021-3022434A3114",
                                                                 "E43856D2-1BB4-40EF-B08B-016D89A00409"
                                                             };
    }

    [Serializable]
    public class DesignerFilesDetails
    {
        /// <summary>
        /// The parameterless constructor leaves CurrentFileType at Xoml, the first enum member with
        /// value zero.
        /// </summary>
        public DesignerFilesDetails() { }

        /// <summary>
        /// Sets only the file kind; every other property stays null, false or Guid.Empty.
        /// </summary>
        public DesignerFilesDetails(FileType currentFileType)
        {
            CurrentFileType = currentFileType;
        }

        public ContentTypeDetails ContentType { get; set; }
        public string ContentTypeId { get; set; }
        public string ContentTypeName { get; set; }
        public string ContentTypeXml { get; set; }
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

        /// <summary>
        /// DataContract and EnumMember mark the enum for DataContractSerializer, which writes each
        /// member by its name (Xoml, Rules or Config).
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute]
        public enum FileType
        {
            [System.Runtime.Serialization.EnumMember]
            Xoml,
            [System.Runtime.Serialization.EnumMember]
            Rules,
            [System.Runtime.Serialization.EnumMember]
            Config
        }
    }

    /// <summary>
    /// Snapshot attached through DesignerFilesDetails.ContentType; FieldSchemaXml keeps the field
    /// schema as one XML string.
    /// </summary>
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
}
