using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

namespace galsaRio.Logic
{
    /// <summary>
    /// Reads the workflow associations of a source web, list or content type into
    /// WorkflowAssociationMigrationData before a copy, move or duplication, so that
    /// WorkflowAssociationMigration can create them again at the destination.
    /// </summary>
    public class WorkflowAssociationBeforeMigration
    {
        /// <summary>The folder of the web that holds the files of the designer workflows.</summary>
        public const string WorkflowsFolder = "Workflows";

        /// <summary>
        /// The settings of one association, under the given content type name (null for a list or
        /// web association).
        /// </summary>
        public static WorkflowAssociationMigrationData CreateWfmDataFromSPWfa(SPWorkflowAssociation wfa, string contentTypeName)
        {
            return new WorkflowAssociationMigrationData()
            {
                Id = wfa.Id,
                AssociationName = wfa.Name,
                BaseId = wfa.BaseId,
                TemplateName = wfa.BaseTemplate == null ? null : wfa.BaseTemplate.Name,
                AllowManual = wfa.AllowManual,
                AutoStartChange = wfa.AutoStartChange,
                AutoStartCreate = wfa.AutoStartCreate,
                AssociationData = wfa.AssociationData,
                Description = wfa.Description,
                Enabled = wfa.Enabled,
                HistoryListTitle = wfa.HistoryListTitle,
                TaskListTitle = wfa.TaskListTitle,
                ContentTypeName = contentTypeName
            };
        }

        /// <summary>
        /// Completes the data of an association: for a designer workflow the location of its files
        /// (xoml, rules, configuration), whether it is reusable (its configuration names no list), and
        /// the lists its files refer to, so that their ids can be replaced at the destination.
        /// </summary>
        public static WorkflowAssociationMigrationData GetWorkflowAssociationMigrationData(WorkflowAssociationMigrationData data, string contentTypeName, SPWeb web, string listId, bool isDesignerWorkflow)
        {
            if (data == null)
                return null;
            if (!string.IsNullOrEmpty(contentTypeName))
                data.ContentTypeName = contentTypeName;
            if (!isDesignerWorkflow)
                return data;

            string folder = string.IsNullOrEmpty(data.TemplateName) ? data.AssociationName : data.TemplateName;
            data.WorkflowFolderName = folder;
            data.XomlHref = WorkflowsFolder + "/" + folder + "/" + folder + ".xoml";
            data.RulesHref = data.XomlHref + ".rules";
            data.ConfigHref = data.XomlHref + ".wfconfig.xml";
            data.ListFieldValues = new List<DesignerFilesDetails>();

            string configListId = null;
            SPFile config = web.GetFile(data.ConfigHref);
            if (config != null && config.Exists)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(System.Text.Encoding.UTF8.GetString(config.OpenBinary()).TrimStart('\uFEFF'));
                XmlElement association = doc.GetElementsByTagName("Association").OfType<XmlElement>().FirstOrDefault();
                if (association != null && association.HasAttribute("ListID"))
                    configListId = association.GetAttribute("ListID");
            }
            data.IsReusableDesignerWorkflow = string.IsNullOrEmpty(configListId);

            AddListDetails(data, web, string.IsNullOrEmpty(configListId) ? listId : configListId, null, false, false);
            AddListDetails(data, web, null, data.TaskListTitle, true, false);
            AddListDetails(data, web, null, data.HistoryListTitle, false, true);
            return data;
        }

        private static void AddListDetails(WorkflowAssociationMigrationData data, SPWeb web, string listId, string listTitle, bool isTaskList, bool isHistoryList)
        {
            SPList list = null;
            Guid id;
            if (!string.IsNullOrEmpty(listId) && Guid.TryParse(listId.Trim('{', '}'), out id))
                list = web.Lists.Cast<SPList>().FirstOrDefault(l => l.ID == id);
            else if (!string.IsNullOrEmpty(listTitle))
                list = web.Lists.TryGetList(listTitle);
            if (list == null)
                return;
            data.ListFieldValues.Add(new DesignerFilesDetails(DesignerFilesDetails.FileType.Config)
            {
                ListId = list.ID.ToString(),
                ListName = list.Title,
                IsTaskList = isTaskList,
                IsHistoryList = isHistoryList
            });
        }

        /// <summary>
        /// Splits the associations of a collection into out-of-the-box and designer workflows, and
        /// gives the names of the reusable designer workflows among them.
        /// </summary>
        public static void GetWorkflowAssociationDetails(SPWeb web, SPWorkflowAssociationCollection associations, string contentTypeName,
            out List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData,
            out List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData,
            out List<string> reusableWorkflowNames, string listId)
        {
            OOTB_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            Designer_WorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
            reusableWorkflowNames = new List<string>();

            foreach (SPWorkflowAssociation wfa in associations)
            {
                bool isOOTB = WorkflowAssociationMigrationData.OOTB_Workflow_Guids.Contains(wfa.BaseId.ToString().ToUpper());
                WorkflowAssociationMigrationData data = GetWorkflowAssociationMigrationData(CreateWfmDataFromSPWfa(wfa, contentTypeName), contentTypeName, web, listId, !isOOTB);
                if (isOOTB)
                {
                    OOTB_WorkflowAssociationData.Add(data);
                }
                else
                {
                    Designer_WorkflowAssociationData.Add(data);
                    if (data.IsReusableDesignerWorkflow && !reusableWorkflowNames.Contains(data.WorkflowFolderName))
                        reusableWorkflowNames.Add(data.WorkflowFolderName);
                }
            }
        }
    }
}
