/*
 * Applies the action configured for a PII severity level to a SharePoint list item, mails the
 * people that action names, and reads quarantine records back from the PII database. ApplyPiiRule
 * picks the mild, moderate or severe action XML from a rule, runs Quarantine, Approval or
 * RemoveContent under elevated privileges, and hands back the action type and a filled-in email
 * body. SendEmailBySeverityLevel takes the same action XML and that body and mails the quarantine
 * group, the workflow starter or the listed users. QuarantineDocument stores a record of the item
 * and replaces its permissions with Administrator rights for the quarantine group, using
 * GetItemDetails to resolve the name, authors and URLs of a file, list item or attachment.
 * GetAllQuarantineDocuments and GetScopeBySubmissionId each open their own PII connection, query
 * it, and close it in a finally block.
 */
using System;
using System.Collections.Generic;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Xml;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using System.Diagnostics;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations;
using System.Net.Mail;
using System.IO;
using System.Transactions;
using quaveRex.Logic.CommonProcessing;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Belvovan.Core.Logic.Details;
using Belvovan.Lib;
using Microsoft.SharePoint.Administration;
using static CPCACommon.StringExtensions;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        /// <summary>
        /// Returns the action type read from the severity level's action XML, or an empty string
        /// when the level is unknown, the XML is empty, or a failure happens before the type is
        /// read. actionStatus receives the same type once it is parsed. emailBody receives the
        /// placeholder-filled template, the approval email, a quarantine error or an error message.
        /// approvalTemplates caches workflow ids keyed by web URL, list default view URL and
        /// severity level, so a workflow is associated with a list only once per level.
        /// </summary>
        public static string ApplyPiiRule(Guid cpDocSubmissionId, PIIProfileRules rules, string severityLevel, string taskId, WebDataManager dbmanFromMARS, string connNae, IxcCPSite site, IxcCPWeb web, IxcCPList list, int itemNo, int attachmentType, string fileName, string cpPiiSubmissionId, string cpDocPiiID, ref Dictionary<string, string> approvalTemplates,out string actionStatus, out string emailBody)
        {
			string actionType = string.Empty;
            string _emailBody = string.Empty;           
            string actionXml = string.Empty;
            int iteration = 0;
            // This is the caller's own dictionary object, so entries added below are visible to
            // the caller even before the ref parameter is assigned at the end.
            Dictionary<string, string> _approvalTemplates = approvalTemplates;
            string workflowAssociationData = string.Empty;
            string emailSubject = Belvovan.CommonCore.xcAdminResources.ComplianceAlertEmailSubject;
            string taskMessage = "";
            String tempActionStatus = "";
            string itmName = string.Empty;
            if (iteration == 0)
            {
                try
                {
                    // The item is fetched before the severity switch, so a missing item ends in
                    // the outer catch, where itmName is still empty.
                    IxcCPListItem item = list.GetItemById(itemNo);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, DateTime.Now.ToString() + ": item number " + itemNo + " list " + list.Title, SDASwitch);
                    CPCACommon.PIIItemDetails itemDetails = GetItemDetails(item, fileName, attachmentType);
                    itmName = itemDetails.name;
                    // The severity is matched after lowering its case. Any other value leaves
                    // actionXml empty, so no action runs and the email body stays empty. A null
                    // severityLevel throws and is reported by the outer catch.
                    switch (severityLevel.ToLower())
                    {
                        case "mild":
                            actionXml = rules.MildLevelActionDetails;
                            // Each level has its own email body template read from app settings.
                            // For non-approval actions its @@Action@@, @@ListUrl@@ and
                            // @@DocumentName@@ placeholders are filled in further down.
                            _emailBody = CoreCommon.getAppSettings("ComplianceMildLevelThreatsEmailBody");
                            break;
                        case "moderate":
                            actionXml = rules.ModerateLevelActionDetails;
                            _emailBody = CoreCommon.getAppSettings("ComplianceModerateLevelThreatsEmailBody");
                            break;
                        case "severe":
                            actionXml = rules.SevereLevelActionDetails;
                            _emailBody = CoreCommon.getAppSettings("ComplianceSevereLevelThreatsEmailBody");
                            break;

                    }

                    if (!string.IsNullOrEmpty(actionXml))
                    {
                        // Failures from here on are handled by the inner catch, which sets the
                        // email body and task message itself.
                        xcSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            try
                            {
                                XmlDocument doc = new XmlDocument();
                                XmlNode node;
                                // For approval actions, the text from <dfs:myFields onward is
                                // split off as workflow association data. The remaining prefix is
                                // closed with </ApprovalUsers></Action> so it loads as XML on its
                                // own. If the marker is absent, IndexOf returns -1, Substring
                                // throws, and the inner catch handles the failure.
                                if (actionXml.Contains("<Action><Type>Approval</Type>"))
                                {
                                    int index = actionXml.IndexOf("<dfs:myFields");
                                    workflowAssociationData = actionXml.Substring(index, actionXml.Length - 25 - index);
                                    actionXml = actionXml.Substring(0, index);
                                    actionXml = actionXml + "</ApprovalUsers></Action>";
                                }
                                doc.LoadXml(actionXml);
                                node = doc.SelectSingleNode("/Action");

                                
                                // A missing Type element throws a NullReferenceException here,
                                // which the inner catch reports with an empty action status.
                                actionType = node.SelectSingleNode("Type").InnerText;
                                tempActionStatus = actionType;
                                // Placeholders are only filled for actions other than Approval,
                                // whose body is rebuilt from the approval template below. For
                                // example, a Quarantine action turns @@Action@@ into 'Quarantine',
                                // including the quotes.
                                if (actionType != "Approval" && !string.IsNullOrEmpty(_emailBody))
                                {
                                    _emailBody = _emailBody.Contains("@@Action@@") ? _emailBody.ReplaceCaseInsensitive("@@Action@@", "'" + actionType + "'") : _emailBody;
                                    // The list location is the web URL plus the root folder URL,
                                    // wrapped as "' <web url>/<folder> '" with spaces inside the
                                    // quotes.
                                    _emailBody = _emailBody.Contains("@@ListUrl@@") ? _emailBody.ReplaceCaseInsensitive("@@ListUrl@@", "' " + web.Url + "/" + list.RootFolder.URL + " '") : _emailBody;
                                    _emailBody = _emailBody.Contains("@@DocumentName@@") ? _emailBody.ReplaceCaseInsensitive("@@DocumentName@@", "'" + item.Name + "'") : _emailBody;
                                }

                                // The original AllowUnsafeUpdates value is captured so it can be
                                // put back after the action, even if the action throws.
                                bool allowUnsafeUpdateOrig = web.AllowUnsafeUpdates;
                                bool wDigestEnabled = false;
                                // Unsafe updates are enabled for the item changes below and
                                // restored to the captured value in the finally block.
                                web.AllowUnsafeUpdates = true;

                                // DisableWebAppDigest is called only under the server object
                                // model. Its result is handed back to RestoreWAPDigest in the
                                // finally block.
                                if (!SPAccessC.isClientOM)
                                    wDigestEnabled = Details1.DisableWebAppDigest(site);

                                try
                                {
                                switch (actionType)
                                {

                                    case "Quarantine":
                                        using (new DisabledItemEventsScope())
                                        {
                                            string error = string.Empty;
                                            // QuarantineDocument returns true when it failed. Only
                                            // then does its error text replace the email body; on
                                            // success the templated body is kept.
                                            if (QuarantineDocument(cpDocSubmissionId, cpPiiSubmissionId, cpDocPiiID, site, web, list, itemNo, attachmentType, fileName, out error))
                                                _emailBody = error;
                                        }
                                        break;

                                    case "Approval":
                                        string workflowStarter = doc.SelectSingleNode("Action/ApprovalUsers/WorkflowStarter").InnerText;
                                        string workflowId = string.Empty;
                                        // The cache key is the plain concatenation of web URL,
                                        // list default view URL and severity level. On a miss, the
                                        // workflow is associated with the list and the returned id
                                        // is stored, so later items on the same list and level
                                        // reuse it without another association.
                                        if (_approvalTemplates  != null && !_approvalTemplates.ContainsKey(web.Url + list.DefaultViewUrl + severityLevel))
                                        {
                                            workflowId = AssociateApprovalWorkflowsToLists(workflowAssociationData, rules, doc, site, web, list, item);
                                            _approvalTemplates.Add(web.Url + list.DefaultViewUrl + severityLevel, workflowId);
                                        }
                                        else
                                            workflowId = _approvalTemplates[web.Url + list.DefaultViewUrl + severityLevel];

                                        // A value that is not a GUID is not used as a workflow id.
                                        // It is put into the email body as is.
                                        if (!string.IsNullOrEmpty(workflowId) && galsaRio.Logic.Common.IsGuid(workflowId))
                                        {
                                            // The link opens the workflow start page for this
                                            // list, item and template, with the list and template
                                            // ids wrapped in braces.
                                            string workflowLink = web.Url + "/_layouts/IniWrkflIP.aspx"
                                                + "?List={" + list.ID.ToString() + "}" + "&ID=" + itemNo + "&TemplateID={" + workflowId +"}";
                                            string templatedEmailBody = Belvovan.CommonCore.xcAdminResources.ApprovalWorkflowEmailBody;
                                            // @@SeverityLevel, @@DocumentName and @@WorkflowLink
                                            // are replaced without regard to case, while
                                            // @@DocumentLocation uses plain, case-sensitive
                                            // Replace.
                                            _emailBody = templatedEmailBody.ReplaceCaseInsensitive("@@SeverityLevel", severityLevel)
                                                .ReplaceCaseInsensitive("@@DocumentName", item.Name).Replace("@@DocumentLocation", item.Url)
                                                .ReplaceCaseInsensitive("@@WorkflowLink", workflowLink);
                                        }
                                        else
                                        {
                                            _emailBody = workflowId;
                                        }
                                        break;
                                    case "RemoveContent":
                                        // The list and item are fetched again by ID through
                                        // web.Lists before the item is deleted. The reassigned
                                        // list is the one whose title appears in the task message
                                        // below.
                                        list = web.Lists[list.ID];
                                        item = list.GetItemById(itemNo);
                                        item.DeleteObject();
                                        break;
                                    default:
                                        // NoAction and any unrecognised type leave the item
                                        // untouched, but a task message is still recorded.
                                        break; // case NoAction is handled here
                                }
                                }
                                finally
                                {
                                // Both settings are restored whether or not the action threw.
                                web.AllowUnsafeUpdates = allowUnsafeUpdateOrig;
                                if (!SPAccessC.isClientOM)
                                    Details1.RestoreWAPDigest(site, wDigestEnabled);
                                }
                                // Reached only when the action did not throw, giving for example
                                // "Quarantine, action taken on item 7 of list Docs of web site
                                // Team, file a.docx."
                                taskMessage = tempActionStatus + ", action taken on item " + itemNo + " of list " + list.Title + " of web site " + web.Title + ", file " + itemDetails.name + ".";
                                OperationBase.TaskWriter.WriteTaskDetail(taskId, dbmanFromMARS, taskMessage, true);



                            }
                            catch (Exception ex)
                            {
                                // The failure message also becomes the email body, so the caller
                                // mails this text instead of the template. It is written both as a
                                // task detail and to the trace together with the stack trace.
                                taskMessage = tempActionStatus + " Problem encountered when applying rule " + rules.RuleName + " on item " + itemNo + " of list " + list.Title + " of web site " + web.Title + ", file " + itemDetails.name + " for SubmissionId " + cpDocSubmissionId;
                                _emailBody = taskMessage;
                                OperationBase.TaskWriter.WriteTaskDetail(taskId, dbmanFromMARS, taskMessage, true);
                                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Problem encountered When applying rule for item " + itemNo + " of list " + list.Title + " of web site " + web.Title + ", file " + itemDetails.name + " , action type: " + actionType + " rule  " + rules.RuleName + " SubmissionId " + cpDocSubmissionId + ", stacktrace " + ex.ToString(), SDASwitch);
                            }

                        });
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures before the elevated block, such as the item lookup, a null
                    // severity, or GetItemDetails returning null for an unknown attachment type.
                    string errMsg = "Problem encountered when applying rule " + rules.RuleName + " on item " + itmName + " of list " + list.Title + " of web site " + web.Title + " for SubmissionId " + cpDocSubmissionId;
                    _emailBody = errMsg;
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": " + errMsg + ", stacktrace " + ex.ToString(), SDASwitch);
                }
            }
            // The outputs are assigned after both catch blocks, so they are set on every path that
            // returns.
            approvalTemplates = _approvalTemplates;
            actionStatus = tempActionStatus;
            emailBody = _emailBody;
            return actionType;
        }


        
        /// <summary>
        /// Sends the notifications an action XML asks for, using the body produced by ApplyPiiRule.
        /// Nothing happens when actionXml is null or empty. Quarantine mails the quarantine group
        /// when AlertGroup is true, and Approval mails the workflow starter. NoAction,
        /// RemoveContent and Quarantine also mail the listed users when AlertUser is true. Group
        /// and user mails use emailSubject; the approval mail uses its own subject resource. The
        /// outcome is recorded as a task detail, or "Error : message" when the XML cannot be
        /// processed.
        /// </summary>
        public static void SendEmailBySeverityLevel(string actionXml, string emailBody, string emailSubject, string taskId, WebDataManager dbmanFromMARS, String connName)
        {
            if (!string.IsNullOrEmpty(actionXml))
            {
                string actionType = string.Empty;
                string userEmails = string.Empty;
                string workflowAssociationData = string.Empty;
                String tempActionStatus = string.Empty;
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        // Approval XML is split the same way as in ApplyPiiRule, so the action
                        // part loads on its own.
                        if (actionXml.Contains("<Action><Type>Approval</Type>"))
                        {
                            int index = actionXml.IndexOf("<dfs:myFields");
                            workflowAssociationData = actionXml.Substring(index, actionXml.Length - 25 - index);
                            actionXml = actionXml.Substring(0, actionXml.IndexOf("<dfs:myFields"));
                            actionXml = actionXml + "</ApprovalUsers></Action>";
                        }
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(actionXml);
                        XmlNode node = doc.SelectSingleNode("/Action");
                        actionType = node.SelectSingleNode("Type").InnerText;
                        tempActionStatus = actionType;
                        // alertUser is set inside the inner try but acted on after it. In the
                        // Quarantine case AlertUser is read after the group mail, so an exception
                        // there leaves it false and the listed users are not mailed.
                        bool alertUser = false;
                        try
                        {

                            switch (actionType)
                            {
                                case "NoAction":
                                case "RemoveContent":
                                    // Boolean.Parse accepts only true or false, in any letter
                                    // case. A missing AlertUser node or any other text throws, and
                                    // the inner catch records this as a problem sending email.
                                    if (Boolean.Parse(node.SelectSingleNode("AlertUser").InnerText))
                                        alertUser = true;
                                    break;

                                case "Quarantine":
                                    if (Boolean.Parse(node.SelectSingleNode("AlertGroup").InnerText))
                                    {
                                        string quarantineHeaderMessage = string.Empty;
                                        string quarantineGroupUsers = string.Empty;
                                        // The group's addresses come back with an optional header
                                        // message. That header is put in front of emailBody with a
                                        // space between them. Because emailBody is the captured
                                        // parameter, the later user mail carries the header as
                                        // well.
                                        List<string> quarantineGroupusers = GetQuarantineGroupUsers("Email", out quarantineHeaderMessage);
                                        if (quarantineGroupusers != null && quarantineGroupusers.Count > 0)
                                        {
                                            // The addresses are joined with commas into one
                                            // recipient string, the same form built for the listed
                                            // users below.
                                            quarantineGroupUsers = string.Join(",", quarantineGroupusers.ToArray());
                                            if (!string.IsNullOrEmpty(quarantineHeaderMessage))
                                                emailBody = quarantineHeaderMessage + " " + emailBody;
                                            SendPiiEmailNotifications(quarantineGroupUsers, emailSubject, emailBody);

                                        }
                                        else
                                        {
                                            LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now + ": No users found in quarantine group. Xml : " + actionXml, SDASwitch);
                                        }
                                    }
                                    if (Boolean.Parse(node.SelectSingleNode("AlertUser").InnerText))
                                        alertUser = true;
                                    break;

                                case "Approval":
                                    // The approval mail goes only to the WorkflowStarter text. A
                                    // missing node throws into the inner catch.
                                    string workFlowStarter = doc.SelectSingleNode("Action/ApprovalUsers/WorkflowStarter").InnerText;
                                    if (!string.IsNullOrEmpty(workFlowStarter))
                                    {
                                        SendPiiEmailNotifications(workFlowStarter, xcAdminResources.ApprovalWorkflowEmailSubject, emailBody);
                                    }
                                    else
                                        LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now + " : Workflow starter email not found for the approval workflow. Xml " + actionXml, SDASwitch);
                                    break;

                            }
                            // This status is set after the switch even when nothing was sent, for
                            // example "Emails sent for action type NoAction" when AlertUser is
                            // false.
                            tempActionStatus = "Emails sent for action type " + actionType;
                        }
                        catch (Exception problemActionTypeOrEmailsend)
                        {
                            // The failure is recorded in the status, but processing continues to
                            // the user alert and the task write.
                            tempActionStatus = actionType + ", with problem sending email";
                            LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now + "Error when identifying action type / sending mail . Xml : " + actionXml + " stack trace : " + problemActionTypeOrEmailsend.ToString(), SDASwitch);
                        }

                       

                        if (alertUser)
                        {
                            // Each User node's Email text is appended with a trailing comma, so
                            // addresses a and b give "a,b," and then "a,b" once the last comma is
                            // cut. A User without an Email node throws into the outer catch.
                            XmlNodeList nodelist = doc.SelectNodes("Action/Users/User");
                            if (nodelist != null && nodelist.Count > 0)
                            {
                                for (int count = 0; count < nodelist.Count; count++)
                                    userEmails = userEmails + nodelist[count].SelectSingleNode("Email").InnerText + ",";
                            }

                            if (!string.IsNullOrEmpty(userEmails))
                            {
                                // Remove the last comma present in userEmails string
                                userEmails = userEmails.Substring(0, userEmails.Length - 1);
                                SendPiiEmailNotifications(userEmails, emailSubject, emailBody);
                            }
                            else
                                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now + " User emails were not found. Xml : " + actionXml, SDASwitch);
                        }
                        // Failures while mailing users skip this line. The outer catch then writes
                        // "Error : " plus the exception message instead.
                        OperationBase.TaskWriter.WriteTaskDetail(taskId, dbmanFromMARS, tempActionStatus, true);
                    }
                    catch (Exception ex)
                    {
                        OperationBase.TaskWriter.WriteTaskDetail(taskId, dbmanFromMARS, "Error : " + ex.Message, true);
                        LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now + ": Problem encountered when sending PII email, Xml : " + actionXml + " stacktrace " + ex.ToString(), SDASwitch);
                    }
                });
            }
        }

        /// <summary>
        /// Returns true when quarantining failed, with the reason in errorMessage. False means the
        /// item was recorded and its permissions replaced. Under elevated privileges it opens its
        /// own PII connection and stores the item's title, version count, folder URL, item or file
        /// URL, authors and prior permissions. It then clears the item's role assignments and
        /// grants the Administrator role to each quarantine group login. The connection is closed
        /// in finally on every path.
        /// </summary>
        public static bool QuarantineDocument(Guid cpDocPiiSubmissionId, string cpPiiSubmissionId, string cpDocPiiID, IxcCPSite site, IxcCPWeb web, IxcCPList list, int itemNo, int attachmentType, string fileName, out string errorMessage)
        {
            string dbConn = "PII";
            WebDataManager dbMan = new WebDataManager();
            bool error = false;
            errorMessage = string.Empty;
            string _errorMessage = string.Empty;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    IxcCPListItem item = list.GetItemById(itemNo);
                    // The quarantine group's users are read before anything is recorded or
                    // removed, so a missing group fails here and leaves the item's access as it was.
                    List<string> quarantineLogins = GetQuarantineGroup().Users.Select(user => user.Login).ToList();
                    // Permissions are captured before they are removed, so the stored record holds
                    // the access the item had before quarantine.
                    string itemPermissions = GetItemPermissions(item);
                    int versions = item.VersionCount;
                    string title = string.Empty;
                    CPCACommon.PIIItemDetails itemDetails = GetItemDetails(item, fileName, attachmentType);


                    // Only list items (attachmentType 2) get a title: the item Title, or fileName
                    // when that is empty. For files and attachments the title stays empty, and
                    // fileName is stored in its place.
                    if (attachmentType == 2)
                    {
                        if (!string.IsNullOrEmpty(item.Title))
                            title = item.Title;
                        else
                            title = fileName;
                    }

                    string createdBy = itemDetails.createdBy;
                    string modifiedBy = itemDetails.modifiedBy;

                    string url = itemDetails.url;
                    string fileUrl = string.Empty;
                    // The folder URL is url with the item name removed, so ".../Docs/a.docx"
                    // becomes ".../Docs/". The client object model stores itemDetails.itemUrl as
                    // the document URL, while the server model stores url. new Guid throws on
                    // malformed id strings, which ends in the catch with error set.
                    if (SPAccessC.isClientOM)
                    {                        
                        CommonC.InsertQuarantineDocument(cpDocPiiSubmissionId, new Guid(cpPiiSubmissionId), new Guid(cpDocPiiID), string.IsNullOrEmpty(title) ? fileName : title, versions, url.Replace(itemDetails.name, string.Empty), itemDetails.itemUrl, createdBy, modifiedBy, itemPermissions, dbMan, dbConn);
                    }
                    else
                    {
                        string fileFolderUrl = itemDetails.url.Replace(itemDetails.name, string.Empty);
                        CommonC.InsertQuarantineDocument(cpDocPiiSubmissionId, new Guid(cpPiiSubmissionId), new Guid(cpDocPiiID), string.IsNullOrEmpty(title) ? fileName : title, versions, url.Replace(itemDetails.name, string.Empty), url, createdBy, modifiedBy, itemPermissions, dbMan, dbConn);
                    }

                    //Remove items Role Assignments and assign quarantine group users the Administrator role.
                    if (!item.HasUniqueRoleAssignments)
                    {
                        // An inheriting item gets unique permissions. An item that already has
                        // unique permissions has each existing assignment removed instead.
                        item.BreakRoleInheritance(false);
                    }
                    else
                    {
                        IxcRoleAssignmentCollection collection = item.RoleAssignments;
                        // Removing from the last index down means no remaining assignment shifts
                        // into a slot the loop has already passed.
                        for (int count = collection.Count - 1; count >= 0; count--)
                            collection.Remove(count);
                    }
                    // The cleared permission state is saved before the quarantine logins are
                    // granted access.
                    item.Update();

                    foreach (string login in quarantineLogins)
                    {
                        // Each login is resolved to a principal through EnsureUser and given the
                        // Administrator role on the item.
                        IxcPrincipal principal = web.EnsureUser(login, SPLevel.AdminCenter);
                        PermissionsCommon.AddPermissionsForPrincipalByRoleType(item, principal, SPRoleType.Administrator, string.Empty, false);
                    }
                    item.Update();
                }
                catch (Exception ex)
                {
                    // Steps finished before a failure stay in place. For example, the record may
                    // already be inserted while the item's permissions are unchanged.
                    error = true;
                    _errorMessage = "Problem encountered quarantining document " + fileName + " - " + ex.Message;
                    var exMsg = ex.Message;
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Problem encountered quarantining document " + fileName + " - " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            // An anonymous method cannot assign an out parameter, so the message is collected in a
            // local variable and copied out here.
            errorMessage = _errorMessage;
            return error;
        }

        /// <summary>
        /// Fills name, authors, URLs and last-modified time for attachmentType 0 (the item's file),
        /// 2 (the list item itself, given a generated text file name) or 1 (the attachment whose
        /// name equals fileName). Any other type returns null. Under the client object model,
        /// author names go through CoreSPCompatible.DeClaimName and URLs are built with
        /// MakeFullUrl; otherwise raw author names and web-relative URLs are used. When no
        /// attachment matches, only itemUrl is set.
        /// </summary>
        public static CPCACommon.PIIItemDetails GetItemDetails(IxcCPListItem item, String fileName, int attachmentType)
        {
            CPCACommon.PIIItemDetails itemDetails = new CPCACommon.PIIItemDetails();
            itemDetails.itemUrl = item.ParentList.ParentWeb.ParentSite.MakeFullUrl(item.Url);

            if (attachmentType == 0) //File
            {
                if (SPAccessC.isClientOM)
                {
                    itemDetails.createdBy = CoreSPCompatible.DeClaimName(item.ParentList.ParentWeb, item.File.AuthorName);
                    itemDetails.modifiedBy = CoreSPCompatible.DeClaimName(item.ParentList.ParentWeb, item.File.ModifiedByName);
                    itemDetails.url = itemDetails.fileUrl = itemDetails.url = item.ParentList.ParentWeb.ParentSite.MakeFullUrl(item.Url);

                }
                else
                {
                    itemDetails.createdBy = item.File.AuthorName;
                    itemDetails.modifiedBy = item.File.ModifiedByName;
                    itemDetails.url = itemDetails.fileUrl = item.ParentList.ParentWeb.Url + "/" + item.Url;

                }
                itemDetails.name = item.File.Name;
                string test = item.ParentList.DefaultViewUrl;
                itemDetails.timeLastModified = item.TimeLastModifiedOrMinimum;

            }
            else if (attachmentType == 2) //Item
            {
                itemDetails.createdBy = item.Author;
                itemDetails.modifiedBy = item.Editor;
                // A list item with ID 5 in a list with id L is named "TEXT_L_5.txt", since the
                // item has no file of its own.
                itemDetails.name = "TEXT_" + item.ParentList.ID.ToString() + "_" + item.Id.ToString() + ".txt";
                itemDetails.itemUrl = item.ParentList.ParentWeb.ParentSite.MakeFullUrl(item.Url);
                // For list items, url and fileUrl both point to the list's default view page.
                itemDetails.fileUrl = itemDetails.url = item.ParentList.ParentWeb.ParentSite.MakeFullUrl(item.ParentList.DefaultViewUrl);
                itemDetails.timeLastModified = item.TimeLastModifiedOrMinimum;

            }
            else if (attachmentType == 1) //Attachment
            {
                IxcCPAttachmentCollection attachments = item.Attachments;
                foreach (string attachment in attachments)
                {
                    if (attachment == fileName)
                    {
                        // Under the client object model the file is fetched with UrlPrefix alone;
                        // otherwise the attachment name is appended to it.
                        string url = SPAccessC.isClientOM ? attachments.UrlPrefix : attachments.UrlPrefix + attachment;
                        IxcCPFile file = item.ParentList.ParentWeb.GetFile(url);
                        if (SPAccessC.isClientOM)
                        {
                            // The web's server-relative URL is stripped from the folder path.
                            // fileUrl is then built as web URL + folder + "/" + fileName.
                            var dir = itemDetails.url = galsaRio.Logic.Common.RemoveLastURLPart(attachments.UrlPrefix)+"/";
                            var webDirectory = item.ParentList.ParentWeb.ServerRelativeUrl;
                            dir = dir.Replace(webDirectory, string.Empty);
                            itemDetails.fileUrl = item.ParentList.ParentWeb.Url + dir + "/" + fileName;
                            itemDetails.createdBy = CoreSPCompatible.DeClaimName(item.ParentList.ParentWeb, file.AuthorName);
                            itemDetails.modifiedBy = CoreSPCompatible.DeClaimName(item.ParentList.ParentWeb, file.ModifiedByName);
                        }
                        else
                        {
                            itemDetails.url = attachments.UrlPrefix;
                            itemDetails.fileUrl = url;
                            itemDetails.createdBy = file.AuthorName;
                            itemDetails.modifiedBy = file.ModifiedByName;
                        }
                        itemDetails.name = attachment;
                        break;
                    }
                }
            }
            else //Just as a safe check on attachment type
            {
                itemDetails = null;
            }
            return itemDetails;
        }

        /// <summary>
        /// Without a selection, returns every quarantine record for submissionId. With a selection,
        /// it runs one query per tree node, each filtered by a clause built from the node's list,
        /// web, site, web application and farm GUIDs, and concatenates the results. Documents
        /// matched by several nodes therefore appear more than once. submissionId is not used on
        /// that path. Errors are logged and the documents gathered so far are returned.
        /// </summary>
        public static List<PIIQuarantineDocument> GetAllQuarantineDocuments(string submissionId, List<PTTreeNode> selection = null)
        {
            List<PIIQuarantineDocument> quarantineDocsAll = new List<PIIQuarantineDocument>();
            List<PIIQuarantineDocument> quarantineScope = new List<PIIQuarantineDocument>();
            WebDataManager dbMan = new WebDataManager();
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                string dbConn = "PII";
                dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                try
                {
                    if (selection == null)
                    {
                        hshParm.Add("@SubmissionId", new Guid(submissionId));
                        quarantineDocsAll = CommonC.GetAllQuarantineDocument(dbMan, dbConn, hshParm, false);
                    }
                    else
                    {
                        foreach (PTTreeNode node in selection)
                        {
                            string whereClause = string.Empty;
                            // Each part is either a "COLUMN = 'guid' AND" condition or a single
                            // space. The list filter applies only to list nodes. The other levels
                            // apply only when their GUID is valid and not empty. A list node
                            // inside web G gives " LISTGUID = 'L' AND WEBGUID = 'G' AND" followed
                            // by padding.
                            whereClause += node.isList() ? string.Format(" LISTGUID = '{0}' AND", node.guid.ToString()) : " ";
                            whereClause += galsaRio.Logic.Common.IsGuid(node.WEBGUID.ToString()) && node.WEBGUID.ToString() != "00000000-0000-0000-0000-000000000000" ? string.Format(" WEBGUID = '{0}' AND", node.WEBGUID.ToString()) : " " ;
                            whereClause += galsaRio.Logic.Common.IsGuid(node.SITEGUID.ToString()) && node.SITEGUID.ToString() != "00000000-0000-0000-0000-000000000000" ? string.Format(" SITEGUID = '{0}' AND", node.SITEGUID.ToString()) : " ";
                            whereClause += galsaRio.Logic.Common.IsGuid(node.WAPGUID.ToString()) && node.WAPGUID.ToString () != "00000000-0000-0000-0000-000000000000" ? string.Format(" WAPGUID = '{0}' AND", node.WAPGUID.ToString()) : " ";
                            whereClause += galsaRio.Logic.Common.IsGuid(node.FARMGUID.ToString()) && node.FARMGUID.ToString() != "00000000-0000-0000-0000-000000000000" ? string.Format(" FARMGUID = '{0}' AND", node.FARMGUID.ToString()) : " ";
                            // Trailing padding is trimmed and the final " AND" dropped, as in "
                            // LISTGUID = 'x' AND" becoming " LISTGUID = 'x'". When every level is
                            // skipped, this instead cuts into the padding spaces.
                            string trimmedClause = whereClause.TrimEnd();
                            whereClause = trimmedClause.EndsWith(" AND") ? trimmedClause.Substring(0, trimmedClause.Length - 4) : whereClause.Substring(0, whereClause.Length - 4);
                            // The same parameter dictionary is reused, and the indexer overwrites
                            // the scope for each node.
                            hshParm["@QuarantineScope"] = whereClause;
                            quarantineScope = CommonC.GetAllQuarantineDocument(dbMan, dbConn, hshParm, true);
                            quarantineDocsAll.AddRange(quarantineScope);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting all rules. " + e.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return quarantineDocsAll;
        }

        /// <summary>
        /// Returns the scope stored for the submission, or an empty string when the query fails;
        /// the failure is logged.
        /// </summary>
        public static string GetScopeBySubmissionId(string submissionId)
        {
            string scope = string.Empty;
            WebDataManager dbMan = new WebDataManager();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                string dbConn = "PII";
                try
                {
                    dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
                    scope = CommonC.GetScopeBySubmissionId(submissionId, dbMan, dbConn);
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while getting all rules. " + e.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            return scope;
        }
    }
}
