/*
 * Recreates at a destination site the workflow associations recorded for a source site or list,
 * and returns the messages of what could not be done. The two entry points open the destination
 * web and turn on unsafe updates for the duration. They then pass each group of out-of-the-box and
 * designer associations to AssociateOOTBWorkflows and AssociateDesignerWorkflows. Those two
 * methods share CreateAssociation, which finds or creates the task and history lists and copies
 * the settings. Designer workflows first have their xoml, rules and configuration files copied
 * from the source web with source list ids replaced by destination ones. A separate client object
 * model method associates an approval workflow with a list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.Logic.CommonProcessing;
using ClientOM = Microsoft.SharePoint.Client;

namespace galsaRio.Logic
{
    /// <summary>
    /// Creates again at a destination web or list the workflow associations that
    /// WorkflowAssociationBeforeMigration read at the source: out-of-the-box workflows are associated
    /// with the same template, designer workflows get their files (xoml, rules, configuration) copied
    /// with the list ids replaced, then are associated. Every method answers with the messages of
    /// what could not be done; a message that starts with "Warning:" means done with a remark.
    /// </summary>
    public class WorkflowAssociationMigration
    {
        /// <summary>
        /// Appended to a skipped reusable designer workflow's message, so callers can recognise
        /// that case by this text.
        /// </summary>
        public const string DefinitionExistsMessage = "was not migrated because a workflow definition with the same name already exists at the destination";

        /// <summary>Writes each message to the task log of the copy or move.</summary>
        public static void AddMessageToTaskAuditLog(SiteActions.MovingSiteParameters param, List<string> messages)
        {
            // Null and empty entries are skipped, so a message list gathered with gaps writes only
            // real lines.
            foreach (string message in messages.Where(m => !string.IsNullOrEmpty(m)))
            {
                SiteActions.SetTaskDetail(param, message);
            }
        }

        /// <summary>
        /// The associations of a moved or copied web: those of the web itself, then those of its lists
        /// and subsites recorded in WebsiteMigrationData.
        /// </summary>
        public static List<string> MigrateSiteWorkflowAssociations(SiteActions.MovingSiteParameters param)
        {
            // Gathers one entry per non-empty message from the associate calls; a failure while
            // opening the destination adds a single entry instead.
            List<string> errors = new List<string>();
            try
            {
                using (SPSite site = new SPSite(param.DestionationSiteFullURL))
                using (SPWeb web = site.OpenWeb())
                {
                    // The earlier setting is kept so it can be restored once all associations are
                    // added, since creating lists and associations from code needs unsafe updates
                    // on.
                    bool oldAllowUnsafeUpdates = web.AllowUnsafeUpdates;
                    web.AllowUnsafeUpdates = true;
                    if (param.IncludeWebWorkflowAssociations)
                    {
                        // The web's own associations use a null list title and isListWorkflow
                        // false, so they are added to the web rather than a list.
                        AddMessage(errors, AssociateOOTBWorkflows(web, null, param.OOTB_WorkflowAssociationData, false));
                        AddMessage(errors, AssociateDesignerWorkflows(param.SourceWebURL, web, null, param.Designer_WorkflowAssociationData, true,
                            param.ReusableWorkflowNames, false, false, param.SourceFarmBelvovanURL));
                    }
                    // A null WebsiteMigrationData is treated as empty, so only the web's own
                    // associations are processed.
                    foreach (WebsiteWorkflowAssociationMigrationData data in param.WebsiteMigrationData ?? new List<WebsiteWorkflowAssociationMigrationData>())
                    {
                        // An entry counts as a subsite when its level says so or when its WebUrl
                        // is relative; for example "sub" is a subsite, while an absolute "http"
                        // URL is treated as a list of this web.
                        bool isSubsite = data.HierarchyLevel == WorkflowHierarchyLevel.Subsite_List || data.HierarchyLevel == WorkflowHierarchyLevel.Subsite_Web
                            || (!string.IsNullOrEmpty(data.WebUrl) && !data.WebUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase));
                        // Each kind of entry is skipped unless its own include flag is set.
                        if (isSubsite && !param.IncludeSubsitesWorkflowAssociations)
                            continue;
                        if (!isSubsite && !param.IncludeListWorkflowAssociations)
                            continue;

                        // Builds the subsite path from the destination web; for example
                        // ServerRelativeUrl "/sites/a/" and WebUrl "/sub/" give "/sites/a/sub".
                        SPWeb targetWeb = isSubsite ? site.OpenWeb(web.ServerRelativeUrl.TrimEnd('/') + "/" + data.WebUrl.Trim('/')) : web;
                        // The source URL is built the same way so designer files are read from the
                        // matching source subsite; list entries fall back to the source web URL
                        // when WebUrl is null.
                        string sourceWebUrl = isSubsite ? param.SourceWebURL.TrimEnd('/') + "/" + data.WebUrl.Trim('/') : (data.WebUrl ?? param.SourceWebURL);
                        try
                        {
                            // A null title for web-level entries makes both associate calls work
                            // on the web instead of a list.
                            string listTitle = data.IsListAssociation ? data.ListName : null;
                            AddMessage(errors, AssociateOOTBWorkflows(targetWeb, listTitle, data.OOTB_WorkflowAssociationMigrationData, data.IsListAssociation));
                            AddMessage(errors, AssociateDesignerWorkflows(sourceWebUrl, targetWeb, listTitle, data.Designer_WorkflowAssociationMigrationData, true,
                                param.ReusableWorkflowNames, false, false, param.SourceFarmBelvovanURL));
                        }
                        finally
                        {
                            // Only a subsite web opened in this loop is disposed; the destination
                            // web belongs to the outer using.
                            if (targetWeb != web)
                                targetWeb.Dispose();
                        }
                    }
                    // Not reached when an exception escapes, in which case the catch below reports
                    // the failure.
                    web.AllowUnsafeUpdates = oldAllowUnsafeUpdates;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch);
                // Messages collected before the exception stay in the list, so the caller sees
                // both the earlier failures and this one.
                errors.Add("Workflow associations were not migrated: " + ex.Message);
            }
            return errors;
        }

        /// <summary>The associations of a copied or moved list, on the list of the same name at the destination web.</summary>
        public static List<string> MigrateListWorkflowAssociations(SiteActions.MovingSiteParameters param)
        {
            List<string> errors = new List<string>();
            try
            {
                // A known site collection id takes precedence over the destination URL.
                using (SPSite site = param.DestinationSiteColId == Guid.Empty ? new SPSite(param.DestionationSiteFullURL) : new SPSite(param.DestinationSiteColId))
                using (SPWeb web = param.IsDestinationRootWeb || param.DestinationSiteGuidListItems == Guid.Empty ? site.OpenWeb() : site.OpenWeb(param.DestinationSiteGuidListItems))
                {
                    bool oldAllowUnsafeUpdates = web.AllowUnsafeUpdates;
                    web.AllowUnsafeUpdates = true;
                    // isListWorkflow true makes AssociateOOTBWorkflows require the list named in
                    // ListName and return at once if it is missing.
                    AddMessage(errors, AssociateOOTBWorkflows(web, param.ListName, param.OOTB_WorkflowAssociationData, true));
                    AddMessage(errors, AssociateDesignerWorkflows(param.SourceWebURL, web, param.ListName, param.Designer_WorkflowAssociationData, true,
                        param.ReusableWorkflowNames, false, false, param.SourceFarmBelvovanURL));
                    web.AllowUnsafeUpdates = oldAllowUnsafeUpdates;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch);
                errors.Add("Workflow associations were not migrated: " + ex.Message);
            }
            return errors;
        }

        /// <summary>The folder names of the reusable designer workflows among the associations.</summary>
        public static List<string> GetReusableWorkflowNames(List<WorkflowAssociationMigrationData> designerAssociations)
        {
            // A null input gives an empty list rather than null, so callers can use Contains
            // directly.
            if (designerAssociations == null)
                return new List<string>();
            // Only reusable associations with a folder name count, and Distinct keeps one name
            // when several associations share a workflow.
            return designerAssociations.Where(d => d.IsReusableDesignerWorkflow && !string.IsNullOrEmpty(d.WorkflowFolderName))
                .Select(d => d.WorkflowFolderName).Distinct().ToList();
        }

        /// <summary>
        /// Associates out-of-the-box workflows with the web (isListWorkflow false), or with the list
        /// of the given title, or with a content type of it when the data names one. calledFrom only
        /// goes to the trace.
        /// </summary>
        public static string AssociateOOTBWorkflows(SPWeb web, string listTitle, List<WorkflowAssociationMigrationData> associations, bool isListWorkflow, string calledFrom = null)
        {
            // Each failure is appended with a leading newline; the final TrimStart removes the
            // first one.
            StringBuilder messages = new StringBuilder();
            if (associations == null)
                return string.Empty;

            SPList list = null;
            if (isListWorkflow)
            {
                // When the list is missing, one message covers all its associations and nothing is
                // attempted.
                list = web.Lists.TryGetList(listTitle);
                if (list == null)
                    return "The list " + listTitle + " was not found at " + web.Url + "; its workflows were not migrated.";
            }

            foreach (WorkflowAssociationMigrationData data in associations)
            {
                try
                {
                    // A null calledFrom concatenates as an empty string, so the trace shows "()".
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Associating workflow " + data.AssociationName + " (" + calledFrom + ") at " + web.Url, SiteActions.SiteActionsSwitch);
                    // Lookup is by BaseId first; the template name is used only when that gives
                    // null and a name was recorded.
                    SPWorkflowTemplate template = web.WorkflowTemplates[data.BaseId];
                    if (template == null && !string.IsNullOrEmpty(data.TemplateName))
                        template = web.WorkflowTemplates.GetTemplateByName(data.TemplateName, System.Globalization.CultureInfo.CurrentCulture);
                    if (template == null)
                    {
                        // The message names the template by its recorded name, or by BaseId when
                        // no name was recorded.
                        messages.Append("\nWorkflow " + data.AssociationName + " was not migrated: its template " + (data.TemplateName ?? data.BaseId.ToString()) + " is not available at " + web.Url + ".");
                        continue;
                    }
                    // Only for list associations whose BaseId, in upper case, equals the entry at
                    // index 2 of OOTB_Workflow_Guids, and only when CanMigrateThreeStateWorkflow
                    // refuses the list for the recorded choice column.
                    if (list != null && WorkflowAssociationMigrationData.OOTB_Workflow_Guids[2] == data.BaseId.ToString().ToUpper() &&
                        !VersionCompatible.CanMigrateThreeStateWorkflow(data.AssociationData, list, list.Title, data.ChoiceColumnName))
                    {
                        messages.Append("\nWorkflow " + data.AssociationName + " was not migrated: the list " + list.Title + " has no choice column " + data.ChoiceColumnName + ".");
                        continue;
                    }

                    // Task and history lists may be created here, with warnings appended, before
                    // the content type check below.
                    SPWorkflowAssociation association = CreateAssociation(web, list, template, data, messages);

                    // A null list means a web association; a named content type targets that
                    // content type of the list, otherwise the list itself.
                    if (list == null)
                        VersionCompatible.AddWorkflowAssociationToWeb(web, association);
                    else if (!string.IsNullOrEmpty(data.ContentTypeName))
                    {
                        // Unlike the designer path, a content type missing on the destination list
                        // skips the association instead of falling back to the list.
                        if (list.ContentTypes[data.ContentTypeName] == null)
                        {
                            messages.Append("\nCannot migrate workflow " + data.AssociationName + ". The content type " + data.ContentTypeName + " is not defined on the list " + list.Title + ".");
                            continue;
                        }
                        VersionCompatible.AddWorkflowAssociationToListContentType(list, association, data.ContentTypeName);
                    }
                    else
                        VersionCompatible.AddWorkflowAssociationToList(list, association);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch);
                    // A failure skips only this association; the loop continues with the next.
                    messages.Append("\nWorkflow " + data.AssociationName + " was not migrated: " + ex.Message);
                }
            }
            // For example "\nA\nB" becomes "A\nB", so the result starts with the first message and
            // is empty when all succeeded.
            return messages.ToString().TrimStart('\n');
        }

        /// <summary>
        /// Copies the files of designer workflows from the source web (when migrateFiles) into the
        /// destination web's Workflows folder, with the ids of the lists they name replaced by the ids
        /// of the lists of the same title at the destination, then associates them. A reusable
        /// workflow whose definition already exists at the destination is not migrated.
        /// </summary>
        public static string AssociateDesignerWorkflows(string sourceWebUrl, SPWeb web, string listTitle, List<WorkflowAssociationMigrationData> associations,
            bool migrateFiles, List<string> reusableWorkflowNames, bool isWebAssociation, bool overwriteFiles, string sourceFarmUrl)
        {
            StringBuilder messages = new StringBuilder();
            // An empty list also returns early, so the destination list is not looked up.
            if (associations == null || associations.Count == 0)
                return string.Empty;

            // A title naming no destination list also leaves list null, so its associations are
            // added to the web instead.
            SPList list = string.IsNullOrEmpty(listTitle) ? null : web.Lists.TryGetList(listTitle);
            foreach (WorkflowAssociationMigrationData data in associations)
            {
                try
                {
                    // Checks whether the xoml file is already at the same path in the destination
                    // web.
                    SPFile existing = web.GetFile(data.XomlHref);
                    // A workflow counts as reusable either from its own flag or because its folder
                    // name is among those passed by the caller.
                    bool reusable = data.IsReusableDesignerWorkflow || (reusableWorkflowNames != null && reusableWorkflowNames.Contains(data.WorkflowFolderName));
                    // Callers in this class always pass overwriteFiles false, so an existing
                    // reusable definition is always skipped here.
                    if (reusable && existing != null && existing.Exists && !overwriteFiles)
                    {
                        messages.Append("\nWorkflow " + data.AssociationName + " " + DefinitionExistsMessage + ".");
                        continue;
                    }
                    if (migrateFiles)
                    {
                        // Any non-empty message means the copy failed, so the association is not
                        // attempted.
                        string copyMessage = CopyDesignerFiles(sourceWebUrl, web, list, data, sourceFarmUrl);
                        if (!string.IsNullOrEmpty(copyMessage))
                        {
                            messages.Append("\n" + copyMessage);
                            continue;
                        }
                    }

                    // The template is looked up by TemplateName, or by the workflow folder name
                    // when no template name was recorded.
                    SPWorkflowTemplate template = web.WorkflowTemplates.GetTemplateByName(data.TemplateName ?? data.WorkflowFolderName, System.Globalization.CultureInfo.CurrentCulture);
                    // The files may be present but not yet published as a template, so this is
                    // reported as a warning rather than a failure.
                    if (template == null)
                    {
                        messages.Append("\nWarning: the files of workflow " + data.AssociationName + " were copied to " + web.Url +
                            "; it is associated once SharePoint Designer publishes it there.");
                        continue;
                    }
                    SPWorkflowAssociation association = CreateAssociation(web, list, template, data, messages);
                    if (list == null)
                        VersionCompatible.AddWorkflowAssociationToWeb(web, association);
                    else if (!string.IsNullOrEmpty(data.ContentTypeName) && list.ContentTypes[data.ContentTypeName] != null)
                        VersionCompatible.AddWorkflowAssociationToListContentType(list, association, data.ContentTypeName);
                    else
                        VersionCompatible.AddWorkflowAssociationToList(list, association);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch);
                    messages.Append("\nWorkflow " + data.AssociationName + " was not migrated: " + ex.Message);
                }
            }
            return messages.ToString().TrimStart('\n');
        }

        /// <summary>
        /// Associates the approval workflow with the item's list through the client object model (the
        /// client-side path of the PII quarantine approval), with the task and history lists it names.
        /// </summary>
        public static string AssociateClientApprovalWorkflow(ClientOM.Site site, ClientOM.Web web, ClientOM.List list, ClientOM.ListItem item, WorkflowAssociationMigrationData data)
        {
            try
            {
                // All CSOM calls below queue on this context and only run at ExecuteQuery.
                ClientOM.ClientRuntimeContext context = web.Context;
                context.Load(web.WorkflowTemplates);
                context.Load(web.Lists);
                // Templates and lists must be loaded before they can be searched in memory below.
                context.ExecuteQuery();

                // The template is matched by BaseId only; no fallback by name exists on this path.
                ClientOM.Workflow.WorkflowTemplate template = web.WorkflowTemplates.FirstOrDefault(t => t.Id == data.BaseId);
                if (template == null)
                    return "Approval workflow template was not available at the site " + web.Url;

                // Relies on the lists loaded above; a null or empty title gives a null task or
                // history list.
                ClientOM.List taskList = GetOrCreateClientList(web, data.TaskListTitle, ClientOM.ListTemplateType.Tasks);
                ClientOM.List historyList = GetOrCreateClientList(web, data.HistoryListTitle, ClientOM.ListTemplateType.WorkflowHistory);
                // Add only queues the creation; the settings below are applied to the same pending
                // object.
                ClientOM.Workflow.WorkflowAssociation association = list.WorkflowAssociations.Add(new ClientOM.Workflow.WorkflowAssociationCreationInformation()
                {
                    Template = template,
                    Name = data.AssociationName,
                    TaskList = taskList,
                    HistoryList = historyList
                });
                association.AllowManual = data.AllowManual;
                association.AutoStartChange = data.AutoStartChange;
                association.AutoStartCreate = data.AutoStartCreate;
                association.Enabled = data.Enabled;
                association.AssociationData = data.AssociationData;
                association.Update();
                context.Load(association);
                // Loading the association after this query makes its server-assigned Id readable.
                context.ExecuteQuery();

                // As for a list association on the server: the name of the association to the id of the new one.
                Belvovan.CommonCore.xcCache.StoreCacheObject(association.Id.ToString(), data.AssociationName, CoreCommon.GetUIChacheExpiration());
                return string.Empty;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch);
                // Errors become the returned message instead of propagating, so the caller sees
                // success only as an empty string.
                return "Approval workflow " + data.AssociationName + " was not associated: " + ex.Message;
            }
        }

        /// <summary>The list of the title at the web (its lists loaded), created when missing.</summary>
        private static ClientOM.List GetOrCreateClientList(ClientOM.Web web, string title, ClientOM.ListTemplateType type)
        {
            // A missing title means no list, which the association creation then receives as null.
            if (string.IsNullOrEmpty(title))
                return null;
            // Titles are compared case-insensitively among the lists loaded by the caller.
            ClientOM.List list = web.Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
            if (list == null)
            {
                list = web.Lists.Add(new ClientOM.ListCreationInformation() { Title = title, TemplateType = (int)type });
                // The query runs at once so the new list exists on the server before the
                // association refers to it.
                web.Context.ExecuteQuery();
            }
            return list;
        }

        /// <summary>
        /// Rewrites every destination-list reference in one file's text; fileContent is replaced in
        /// place through ref.
        /// </summary>
        private static void CopyDesignerFilesReplace(ref string fileContent, WorkflowAssociationMigrationData data, SPWeb web)
        {
            // A null ListFieldValues means no replacements, so the file is copied unchanged.
            foreach (DesignerFilesDetails details in data.ListFieldValues ?? new List<DesignerFilesDetails>())
            {
                SPList destList = web.Lists.TryGetList(details.ListName);
                // Lists missing at the destination, or entries without a recorded id, are left as
                // they are in the text.
                if (destList == null || string.IsNullOrEmpty(details.ListId))
                    continue;
                Guid sourceId = new Guid(details.ListId);
                // Three textual forms of each id are replaced in order: braced upper case, braced
                // lower case as ToString("B") gives, then the plain hyphenated form. The braced
                // forms go first so the plain pass does not leave them half replaced.
                fileContent = fileContent.Replace(sourceId.ToString("B").ToUpper(), destList.ID.ToString("B").ToUpper())
                           .Replace(sourceId.ToString("B"), destList.ID.ToString("B"))
                           .Replace(sourceId.ToString(), destList.ID.ToString());
            }
        }

        /// <summary>
        /// Returns an empty string on success, or one message for the first file that could not be
        /// read or written.
        /// </summary>
        private static string CopyDesignerFiles(string sourceWebUrl, SPWeb web, SPList list, WorkflowAssociationMigrationData data, string sourceFarmUrl)
        {
            string message = string.Empty;
            // The delegate writes into message, which is read after the elevated block returns.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    using (SPSite sourceSite = new SPSite(sourceWebUrl))
                    using (SPWeb sourceWeb = sourceSite.OpenWeb())
                    {
                        // The three files are copied in this order; a missing one stops the loop,
                        // and files already written stay at the destination.
                        foreach (string href in new string[] { data.XomlHref, data.RulesHref, data.ConfigHref })
                        {
                            SPFile file = sourceWeb.GetFile(href);
                            if (file == null || !file.Exists)
                            {
                                message = "Workflow " + data.AssociationName + " was not migrated: " + href + " was not found at " + sourceWebUrl + ".";
                                // Returns only from the delegate; the outer method then returns
                                // the message set here.
                                return;
                            }
                            // The content is handled as UTF-8 text so list ids can be replaced
                            // before writing.
                            string fileContent = Encoding.UTF8.GetString(file.OpenBinary());
                            CopyDesignerFilesReplace(ref fileContent, data, web);
                            // The same relative href is used at the destination, and an existing
                            // file there is overwritten.
                            web.Files.Add(href, Encoding.UTF8.GetBytes(fileContent), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The source farm URL appears only in this trace line.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Designer files of " + data.AssociationName + " (source farm " + sourceFarmUrl + "): " + ex.ToString(), SiteActions.SiteActionsSwitch);
                    message = "Workflow " + data.AssociationName + " was not migrated: its files could not be read from " + sourceWebUrl + ".";
                }
            });
            return message;
        }

        /// <summary>
        /// The association of the template with the list (the web when list is null), with its task and
        /// history lists (created when missing) and the settings of data.
        /// </summary>
        private static SPWorkflowAssociation CreateAssociation(SPWeb web, SPList list, SPWorkflowTemplate template, WorkflowAssociationMigrationData data, StringBuilder messages)
        {
            // Both lists are resolved before the association is created; a missing title gives
            // null and a missing list is created with a warning.
            SPList taskList = GetOrCreateList(web, data.TaskListTitle, SPListTemplateType.Tasks, messages);
            SPList historyList = GetOrCreateList(web, data.HistoryListTitle, SPListTemplateType.WorkflowHistory, messages);
            // A null list selects a web association through VersionCompatible; otherwise a list
            // association is made from the template.
            SPWorkflowAssociation association = list != null
                ? SPWorkflowAssociation.CreateListAssociation(template, data.AssociationName, taskList, historyList)
                : VersionCompatible.CreateWebWorkflowAssociation(web, template.Id, data.AssociationName, taskList, historyList);
            association.AllowManual = data.AllowManual;
            association.AutoStartChange = data.AutoStartChange;
            association.AutoStartCreate = data.AutoStartCreate;
            association.AssociationData = data.AssociationData;
            association.Description = data.Description;
            association.Enabled = data.Enabled;
            return association;
        }

        /// <summary>The list of the title at the web, created when missing (with a warning).</summary>
        private static SPList GetOrCreateList(SPWeb web, string title, SPListTemplateType type, StringBuilder messages)
        {
            // A null or empty title leaves the caller with a null list.
            if (string.IsNullOrEmpty(title))
                return null;
            SPList list = web.Lists.TryGetList(title);
            if (list == null)
            {
                // Lists.Add returns the new list's id, which is used to fetch the created list.
                list = web.Lists[web.Lists.Add(title, string.Empty, type)];
                messages.Append("\nWarning: the list " + title + " was created at " + web.Url + ".");
            }
            return list;
        }

        private static void AddMessage(List<string> errors, string message)
        {
            // Empty results from the associate calls mean success and are not recorded.
            if (!string.IsNullOrEmpty(message))
                errors.Add(message);
        }
    }
}
