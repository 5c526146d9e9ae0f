using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Diagnostics;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;
using fba = Belvovan.SPAccessAdmin.xcSecurity;
using xc = Belvovan.SPAccessCore;
using xco = Belvovan.SPObjects;
using xca = Belvovan.Core;
using xcLogic = galsaRio.Logic;
using galsaRio.Logic;
using wt = System.Web.UI.WebControls;
using wh= System.Web.HttpContext;
using System.Security.AccessControl;
using Belvovan.Core.Logic.Operations;
using System.ServiceModel;
using System.Security.Principal;
using Belvovan.Core.OuterModel.Scheduling;
using Microsoft.SharePoint.Workflow;

namespace Belvovan.AdminBridge.Logic.Operations
{
    /// <summary>
    /// Static entry points for the site provisioning request life cycle. Most members pass straight
    /// through to ProvisionActions. MakeProvisioningRequest and RegisterProvisionRequest validate a
    /// request and record it in the "Site Creation Requests" list. ProcessProvisioningRequests and
    /// ProcessRequestItemWorkflow move each listed request through peer review, approval, site
    /// creation, job tracking and archiving. RequestProvisioning creates the site and its follow-up
    /// jobs.
    /// </summary>
    public static class CPProvisioning
    {
        public static List<xcLogic.DataSourceListItem> GetCPSPTemplates()
        {
            return xcLogic.ProvisionActions.GetSiteProvTemplates();
        }

        public static List<xcLogic.DataSourceListItem> GetMasterPages()
        {
            return xcLogic.ProvisionActions.GetMasterPages();
        }

        public static List<xcLogic.DataSourceListItem> GetCPPTemplates()
        {
            return xcLogic.ProvisionActions.GetCPPovTemplates();
        }

        /// <summary>
        /// IncludeSelect is forwarded unchanged; the returned table's shape is decided by
        /// ProvisionActions.
        /// </summary>
        public static DataTable GetTemplateTypes(bool IncludeSelect)
        {
            return xcLogic.ProvisionActions.GetTemplateTypes(IncludeSelect);
        }

        /// <summary>
        /// The prefixes come back as an enumerable and are copied into a new List here, so callers
        /// can index into it.
        /// </summary>
        public static List<string> GetWapMappedPaths(string Url)
        {
            return xcLogic.SiteActions.GetWebApplicationPrefixes(Url).ToList<string>();
        }

        public static DataTable GetProvisionTemplates()
        {
            return xcLogic.ProvisionActions.GetProvisionTemplates();
        }

        public static DataTable GetProvisionTemplate(string xcProvisionTemplateId)
        {
            return xcLogic.ProvisionActions.GetProvisionTemplate(xcProvisionTemplateId);
        }

        /// <summary>
        /// Takes the numeric template id, unlike GetProvisionTemplate, which takes the id as a
        /// string.
        /// </summary>
        public static DataTable GetProvisionTemplatePolicies(int ProvisionTemplateId)
        {
            return xcLogic.ProvisionActions.GetProvisionTemplatePolicies(ProvisionTemplateId);
        }

        public static DataTable GetGovernancePolicies()
        {
            return xcLogic.ProvisionActions.GetGovernancePolicies();
        }

        public static  Dictionary<string, string> GetTemplateDataContracts(string xcProvisionTemplateId)
        {
            // The string id is converted before the call: a non-numeric id throws FormatException,
            // and a null id becomes 0 through Convert.ToInt32.
            return xcLogic.ProvisionActions.GetTemplateDataContracts(Convert.ToInt32(xcProvisionTemplateId));
        }

        /// <summary>
        /// Validates first and registers only a request that passes. The returned results object is
        /// never null: on success it carries RegisterProvisionRequest's outcome, otherwise error
        /// holds the validation text or the exception message.
        /// </summary>
        public static xcLogic.ProvisioningResults MakeProvisioningRequest(string poName, string poDescription, string poUrl, 
            string poTemplateType, string poTemplateId,
            string poPrimaryAdmin, string poPrimaryAdminEmail, string poSecondaryAdmin, 
            string poRequestor, string poRequestorEmail)
        {
            xcLogic.ProvisioningResults results = new xcLogic.ProvisioningResults();
            try
            {
                // ValidateRequest signals a valid request with a null or empty string; any other
                // text is treated as the reason for rejection and copied into results.error.
                string strValidationResult = galsaRio.Logic.ProvisionActions.ValidateRequest(poName, poDescription, poUrl, poTemplateType, poTemplateId,
                    poPrimaryAdmin, poPrimaryAdminEmail, poSecondaryAdmin, 
                    poRequestor, poRequestorEmail);

                if (String.IsNullOrEmpty(strValidationResult))
                {
                    // An empty CPUniqueId is passed, so RegisterProvisionRequest generates a fresh
                    // GUID key for this request.
                    results = RegisterProvisionRequest(poName, poDescription, poUrl, poTemplateType, poTemplateId, 
                        "", poPrimaryAdmin, poPrimaryAdminEmail, poSecondaryAdmin, poRequestor, poRequestorEmail);
                }
                else
                {
                    results.error = strValidationResult;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by validation or by the registration call itself and
                // turns them into a user-facing message instead of propagating them.
                results.error = "Error occurred Processing request, Please try again " + ex.Message.ToString();
            }

            return results;
        }

        /// <returns>if the request was successfully processed</returns>
        public static bool RequestProvisioning(string name, string description, string url, string templateType, string templateId, string uniqueRequestKey,
            string PrimaryAdmin, string PrimaryAdminEmail, string SecondaryAdmin)
        {
            // bret starts false, so a templateType of "L" or any unrecognised value returns false
            // without creating anything or scheduling jobs.
            bool bret = false;
            // Both GUIDs are filled through ref by the creation methods and then used to build the
            // scope XML for the follow-up jobs.
            string siteGuid = "";
            string webGuid = "";

            switch (templateType)
            {
                // "SC" creates a site collection, which needs the administrators and the admin
                // email; "S" creates a site under an existing one and takes no administrators.
                case "SC":
                    bret = CreateSiteCollectionFromSPTemplate(name, description, url, PrimaryAdmin, SecondaryAdmin, PrimaryAdminEmail, uniqueRequestKey, templateId, 
                        ref siteGuid, ref webGuid);
                    break;
                case "S":
                    bret = CreateSiteFromSPTemplate(name, description, url, uniqueRequestKey, templateId, ref siteGuid, ref webGuid);
                    break;
                case "L":
                    break;
            }

            // Property and policy jobs are scheduled only after the site or collection was created
            // successfully.
            if (bret)
            {
                try
                {
                    // In client object model mode no scope XML or jobs are created, so the
                    // creation result is returned as it stands.
                    if (!SPAccessCore.SPAccessC.isClientOM)
                    {
                        // The same scope XML, built from the new site and web GUIDs, is handed to
                        // both job kinds so that both target the object just created.
                        string xmlSelectScope = CreateSelectScopeXML(siteGuid, webGuid, templateType);

                        // A non-numeric templateId throws here; the catch below turns that into a
                        // false result.
                        int templateIdInt = Convert.ToInt32(templateId);
                        bret = CreateProvisionTemplatePropertyJobs(templateIdInt, xmlSelectScope, uniqueRequestKey);

                        if (bret)
                        {
                            // Policy jobs are attempted only when the property jobs succeeded. A
                            // false result here still leaves the created site in place, and
                            // ProcessProvisioningRequests then marks the request Failed.
                            bret = CreateProvisionTemplatePolicyJobs(templateIdInt, xmlSelectScope, uniqueRequestKey);
                        }
                    }
                }
                catch (Exception pe)
                {
                    // Any failure while building the scope or scheduling jobs is logged with the
                    // request name and reported as false, not rethrown.
                    bret = false;
                    galsaRio.Logic.ProvisionActions.ProcessProvisionException("Error Occured creating Scope XML for Provisioning Request: " + name + ": " + pe.ToString());
                }
            }

            return bret;
        }

        public static string CreateSelectScopeXML(string siteGuid, string webGuid, string templatetype)
        {
            return galsaRio.Logic.ProvisionActions.CreateSelectScopeXML(siteGuid, webGuid, templatetype);
        }

        /// <summary>
        /// Takes the same inputs as CreateSelectScopeXML but returns the scope as a list of tree
        /// nodes instead of an XML string.
        /// </summary>
        public static List<xcLogic.PTTreeNode> CreateSelectionScopeObject(string siteGuid, string webGuid, string templatetype)
        {

            return xcLogic.ProvisionActions.CreateSelectionScopeObject(siteGuid, webGuid, templatetype);
        }

        /// <summary>
        /// A false result stops RequestProvisioning before the policy jobs are created.
        /// </summary>
        public static bool CreateProvisionTemplatePropertyJobs(int ProvisionTemplateId, string scopeXML, string uniqueRequestKey)
        {
            return xcLogic.ProvisionActions.CreateProvisionTemplatePropertyJobs(ProvisionTemplateId, scopeXML, uniqueRequestKey);
        }

        public static bool CreateProvisionTemplatePolicyJobs(int ProvisionTemplateId, string scopeXML, string uniqueRequestKey)
        {
            return xcLogic.ProvisionActions.CreateProvisionTemplatePolicyJobs(ProvisionTemplateId, scopeXML, uniqueRequestKey);
        }

        /// <summary>
        /// The policy ids and data contracts are forwarded unchanged, so their content rules are
        /// decided by ProvisionActions.
        /// </summary>
        public static bool UpdateProvisionTemplate(int Id, string TempName, string TempDescr, string EndUserDescr, 
            string BaseTemp, string TempType, List<string> policyIds,
            Dictionary<string, string> templateDataContracts)
        {
            return galsaRio.Logic.ProvisionActions.UpdateProvisionTemplate(Id, TempName, TempDescr, EndUserDescr, BaseTemp, TempType, policyIds, templateDataContracts);
        }

        public static bool UpdateProvisionRequest(int ID, string SiteName, string Description, string URL,
            string PrimaryUser, string PrimaryUserEmail, string SecondaryUser, string RequestType,
            string RequestStatus, string RequestorEmail)
        {
            return galsaRio.Logic.ProvisionActions.UpdateProvisionRequest(ID, SiteName, Description, URL, PrimaryUser,
            PrimaryUserEmail, SecondaryUser, RequestType, RequestStatus, RequestorEmail);
        }

        public static bool DeleteProvisionTemplate(int id)
        {
            return galsaRio.Logic.ProvisionActions.DeleteProvisionTemplate(id);
        }

        public static bool CreateSiteCollectionFromCustomTemplate(string name, string description, string url,
            string PrimaryAdmin, string SecondaryAdmin, string PrimaryAdminEmail, 
            string templateName, string templateId, string requestKey,
            ref string siteGuid, ref string webGuid)
        {
            return false;
        }

        public static bool CreateSiteFromCustomTemplate(string name, string description, string url,
            string templateName, string templateId, string requestKey,
            ref string siteGuid, ref string webGuid)
        {
            return false;
        }

        /// <summary>
        /// This wrapper takes requestKey before templateId, while ProvisionActions takes templateId
        /// first. The arguments are reordered in the call, so keep the order intact when editing
        /// either signature.
        /// </summary>
        public static bool CreateSiteCollectionFromSPTemplate(string name, string description, string url,
            string PrimaryAdmin, string SecondaryAdmin, string PrimaryAdminEmail, 
            string requestKey, string templateId, ref string siteGuid, ref string webGuid)
        {
            return xcLogic.ProvisionActions.CreateSiteCollectionFromSPTemplate(name, description, url,
               PrimaryAdmin, SecondaryAdmin, PrimaryAdminEmail, templateId, requestKey, ref siteGuid, ref webGuid);
        }

        /// <summary>
        /// As with the site collection wrapper, templateId and requestKey are swapped when
        /// forwarded to ProvisionActions.
        /// </summary>
        public static bool CreateSiteFromSPTemplate(string name, string description, string url,
            string requestKey, string templateId, ref string siteGuid, ref string webGuid)
        {
            // Create Site from SharePoint Template
            return xcLogic.ProvisionActions.CreateSiteFromSPTemplate(name, description, url, templateId, requestKey, ref siteGuid, ref webGuid);
        }

        public static xcLogic.ActionDataHolder RunSync(bool isGroupPermOperation, string TaskName, string TaskID, 
            string guid, string roottype, string sUsers)
        {
            Belvovan.Core.Logic.Operations.Actions.ActionManager am = new Belvovan.Core.Logic.Operations.Actions.ActionManager();
            return am.TraverseObj.ActionData;
        }

        /// <summary>
        /// Builds a one-request table from the fields and writes it as an item of the "Site
        /// Creation Requests" list under elevated privileges. After a successful write it emails
        /// the requestor. The result holds either a success message quoting the request key or an
        /// error text.
        /// </summary>
        public static xcLogic.ProvisioningResults RegisterProvisionRequest(string name, string description, string url, string templateType, string templateId, string CPUniqueId, string PrimaryAdmin, string PrimaryAdminEmail, string SecondaryAdmin, string Requestor, string RequestorEmail)
        {
            xcLogic.ProvisioningResults result = new xcLogic.ProvisioningResults();

            string uniqueKey = string.Empty;
            // A null or empty CPUniqueId gets a new GUID string. The key is stored with the list
            // item and quoted to the requestor, and ProcessProvisioningRequests later reads it
            // back as CPUniqueKey.
            if (string.IsNullOrEmpty(CPUniqueId))
                uniqueKey = System.Guid.NewGuid().ToString();
            else
                uniqueKey = CPUniqueId;

            // The table layout comes from GetProvisionListDefinition, filled with this request's
            // values and key.
            DataTable dt = xcLogic.ProvisionActions.GetProvisionListDefinition(name, description, url, templateType, templateId, uniqueKey, 
                PrimaryAdmin, PrimaryAdminEmail, SecondaryAdmin, Requestor, RequestorEmail);

            // bProvisioned is captured by the delegate below, set while it runs elevated, and read
            // afterwards to choose between the success and error paths.
            bool bProvisioned = false;

            // The delegate catches its own exceptions. A failed write therefore shows up as
            // bProvisioned staying false with result.error set, rather than as an exception from
            // RunWithElevatedPrivileges.
            Action executeAction = () => {
                try
                {
                    // In client object model mode the request goes through
                    // CreateSiteProvisionRequest, and the workflow account setting is not read.
                    if (xc.SPAccessC.isClientOM)
                    { 
                        bProvisioned = SPAccessCore.CoreSPCompatible.CreateSiteProvisionRequest(dt);
                    }
                    else
                    {
                        // A non-empty WorkflowAccount setting, lowercased, makes the list item be
                        // created while impersonating that account; an empty setting selects plain
                        // creation.
                        string wfAccount = xcLogic.CoreCommon.getAppSettings("WorkflowAccount").ToLower();
                        bool workflowImpersonation = false;

                        if (!String.IsNullOrEmpty(wfAccount))
                        {
                            workflowImpersonation = true;
                        }
                        else
                        {
                            wfAccount = null;
                        }

                        if (workflowImpersonation)
                        {
                            // Both branches write to the same list with the same table and key;
                            // they differ only in the account passed for impersonation.
                            bProvisioned = CommonProcessing.ListItemsCommonA.CreateCustomCPListImpersonate("Site Creation Requests", dt, false, uniqueKey, "", false, wfAccount);
                        }
                        else
                        {
                            bProvisioned = CommonProcessing.ListItemsCommonA.CreateCustomCPList("Site Creation Requests", dt, false, uniqueKey, "", false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    xcLogic.ProvisionActions.ProcessProvisionException("Error Registering Provisioning Request: " + name + ": " + ex.ToString());
                    result.error = "Error occurred when registering provisioning request: " + name + ": " + ex.ToString() + ". Please contact your SharePoint administrator for further details. ";
                }
            };

            // The whole list write runs through xcSecurity with elevated privileges, so it does
            // not depend on the calling user's own rights on the list.
            xcSecurity.RunWithElevatedPrivileges(executeAction);
            
            // From here on the request is registered. Any mail failure below is only logged and
            // never turns the result into an error.
            if (bProvisioned)
            {
                result.success = "Your provisioning request was successfully placed. Please use the key " + uniqueKey + " for further correspondence.";
                try
                {
                    xcJobDataContract objJob = new xcJobDataContract();
                    // SetMailSettings fills the sender and SMTP server on objJob and returns an
                    // error text when it cannot; a non-empty text skips sending and is only
                    // traced.
                    string sErrorMessage = Belvovan.Core.OuterModel.Scheduling.CPScheduling.SetMailSettings(objJob);
                    if (string.IsNullOrEmpty(sErrorMessage))
                    {
                        objJob.sEmailSubjectLine = xcLogic.CoreCommon.getAppSettings("RequestCreatedEmailSubject");
                        objJob.sEmailMessageText = xcLogic.CoreCommon.getAppSettings("RequestCreatedEmailMessage");
                        // Placeholders are replaced in order. For example, "Request
                        // @@REQUESTNAME@@ has key @@REQUESTKEY@@" with name "Team" and key "K1"
                        // becomes "Request Team has key K1".
                        objJob.sEmailMessageText = objJob.sEmailMessageText.Replace("@@REQUESTNAME@@", name).Replace("@@REQUESTKEY@@", uniqueKey).Replace("@@REQUESTURL@@", url);
                        // An empty response is treated as a successful send; any other text is
                        // logged as the reason for failure.
                        string response = xcLogic.CoreCommon.sendMail(objJob.sEmailFrom, RequestorEmail, objJob.sEmailSubjectLine, objJob.sEmailMessageText, objJob.smtpName, null, null);
                        // The log line shows CPUniqueId as it was passed in, so it is empty when
                        // the key was generated in this method.
                        string sLogString = string.Format("Email sent to {0} successfully for request '{1}' ({2})", RequestorEmail, name, CPUniqueId);
                        if (!string.IsNullOrEmpty(response))
                        {
                            sLogString = string.Format("Email sent to {0} was not successful for request '{1}' ({2}) Message: {3}", RequestorEmail, name, CPUniqueId, response);
                            // Only a failed send is traced; a successful one is reported by
                            // extending the success message instead.
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, sLogString, PolicyActions.PolicyTraceSwitch);
                        }
                        else
                            result.success += " An email was sent to " + RequestorEmail + " with the request details.";
                    }
                    else
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, sErrorMessage, PolicyActions.PolicyTraceSwitch);
                }
                catch (Exception ee)
                {
                    xcLogic.ProvisionActions.ProcessProvisionException(string.Format("Error Sending Provisioning email in RegisterProvisionRequest for : {0} ({1}) : {2}", url, CPUniqueId, ee.ToString()));
                }
            }
            else
            {
                // Keeps the more detailed message set by the delegate's catch and adds the generic
                // one only when the write failed without an exception.
                if (string.IsNullOrEmpty(result.error))
                {
                    result.error = "Error occurred when registering provisioning request. Please contact your SharePoint administrator for further details. ";
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one batch pass over the requests returned by GetApprovedListItems4Processing.
        /// IsProcessRunning guards against starting a second pass while one is active; it is set
        /// inside the elevated delegate and cleared in its finally block.
        /// </summary>
        public static void ProcessProvisioningRequests()
        {
            if (galsaRio.Logic.ProvisionActions.IsProcessRunning)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Provisioning process is already running", PolicyActions.PolicyTraceSwitch);
                return;
            }
            // In client object model mode the farm selection is set up before any list access.
            if (xc.SPAccessC.isClientOM)
            {
                SPACompatible.SplitFarmSelection(null);
            }

            // Declared outside the delegate so the outer catch can still reach the list's parent
            // web after a failure.
            xco.IxcCPListItemCollection itemCol = null;

            Action executeAction = () =>
            {
                try
                {
                    // The flag is set inside the try so that the finally block clears it even when
                    // processing throws.
                    galsaRio.Logic.ProvisionActions.IsProcessRunning = true;

                    // Completed items are only recorded while the collection is being enumerated;
                    // they are archived after the loop, re-fetched by id.
                    List<xcLogic.ListItemArchiveData> archiveItemIdList = new List<xcLogic.ListItemArchiveData>();
                    itemCol = galsaRio.Logic.ProvisionActions.GetApprovedListItems4Processing();
                    if (itemCol != null)
                    {
                        foreach (xco.IxcCPListItem item in itemCol)
                        {
                            // Declared outside the inner try so that the per-item catch can report
                            // which item failed; it stays "" if reading the Id threw.
                            string itemId = "";
                            try
                            {
                                itemId = item.Id.ToString();
                                //Get the request status
                                string status = item.GetFieldValue("RequestStatus") as string;

                                // The defaults mean that an item whose status is none of
                                // PeerReviewed, Rejected, Approved or Instantiation is written
                                // back as Pending.
                                bool bUpdate = true;
                                xcLogic.ProvisionStatus newStatus = xcLogic.ProvisionStatus.Pending;

                                string requestKey = item.GetValueAsString("CPUniqueKey");
                                string siteName = item.GetValueAsString("SiteName");
                                string siteurl = item.GetValueAsString("SiteURL");
                                string requestoremail = item.GetValueAsString("RequestorEmail");

                                // The workflow check can change status through ref to Approved, in
                                // which case the same pass goes on to provision the item, or to
                                // Rejected, in which case it is skipped.
                                if (status == xcLogic.ProvisionStatus.PeerReviewed.ToString())
                                {
                                    ProcessRequestItemWorkflow(item, itemId, ref status);
                                }

                                // if status is still peer reviewed or rejected, then skip this request 
                                if ((status == xcLogic.ProvisionStatus.PeerReviewed.ToString())
                                    || (status == xcLogic.ProvisionStatus.Rejected.ToString()))
                                {
                                    // Items still awaiting review, or just rejected, are left
                                    // untouched in this pass; a PeerReviewed item is checked again
                                    // in the next run.
                                    continue;
                                }

                                // if status is approved then read all information from "Site Creation Requests" 
                                if (status == xcLogic.ProvisionStatus.Approved.ToString())
                                {
                                    string description = item.GetValueAsString("Description");
                                    string requestType = item.GetValueAsString("RequestType");
                                    // Maps the list's display values onto the codes
                                    // RequestProvisioning expects. Any other value becomes "L",
                                    // which RequestProvisioning does not create, so such a request
                                    // ends as Failed.
                                    switch (requestType)
                                    {
                                        case "Site Collection":
                                            requestType = "SC";
                                            break;
                                        case "Site":
                                            requestType = "S";
                                            break;
                                        default:
                                            requestType = "L";
                                            break;
                                    }

                                    string templateId = item.GetValueAsString("TemplateId");

                                    // Each user field is read twice: a non-empty value is trimmed,
                                    // and a null or empty one becomes "".
                                    string primaryAdmin = !string.IsNullOrEmpty(item.GetValueAsString("PrimaryUser")) ? item.GetValueAsString("PrimaryUser").Trim() : "";
                                    string secondaryAdmin = !string.IsNullOrEmpty(item.GetValueAsString("SecondaryUser")) ? item.GetValueAsString("SecondaryUser").Trim() : "";
                                    string primaryAdminEmail = !string.IsNullOrEmpty(item.GetValueAsString("PrimaryUserEmail")) ? item.GetValueAsString("PrimaryUserEmail").Trim() : "";

                                    // A successful creation moves the request to Instantiation.
                                    // Completion of its jobs is checked in later passes through
                                    // the Instantiation branch below.
                                    if (RequestProvisioning(siteName, description, siteurl, requestType, templateId, requestKey, primaryAdmin, primaryAdminEmail, secondaryAdmin))
                                    {
                                        // set the status as Instantiation (will wait for the Instantiation to complete before being set to 
                                        // Completed status)
                                        newStatus = xcLogic.ProvisionStatus.Instantiation;
                                    }
                                    else
                                    {
                                        newStatus = xcLogic.ProvisionStatus.Failed;
                                    }
                                }
                                else if (status == xcLogic.ProvisionStatus.Instantiation.ToString())
                                {
                                    // when in instantiation, check the status of the provisioning jobs that were created
                                    // if the jobs are all complete, then set the new status as Completed
                                    int tryCount = (int)xcLogic.ProvisionStatus.Instantiation;

                                    newStatus = CheckStatusOfProvisionedJobs(requestKey);

                                    bUpdate = (tryCount != (int)newStatus);
                                }

                                if (bUpdate)
                                {
                                    // The new status is written before the completion handling, so
                                    // the status is saved even if archiving or mail fails later.
                                    galsaRio.Logic.ProvisionActions.UpdateItemStatus(item, newStatus, itemId);

                                    // Only Completed requests are archived and mailed; Failed and
                                    // Instantiation are just saved.
                                    if (newStatus == xcLogic.ProvisionStatus.Completed)
                                    {
                                        // need to move this item to the archive list after it has been complete
                                        archiveItemIdList.Add(new xcLogic.ListItemArchiveData(item.Id, newStatus.ToString()));
                                        
                                        // Uses the same mail-settings pattern as
                                        // RegisterProvisionRequest, but with the completion
                                        // subject and message settings and the requestor email
                                        // read from the item.
                                        xcJobDataContract objJob = new xcJobDataContract();
                                        string sErrorMessage = Belvovan.Core.OuterModel.Scheduling.CPScheduling.SetMailSettings(objJob);
                                        string sLogString = "";
                                        if (string.IsNullOrEmpty(sErrorMessage))
                                        {
                                            objJob.sEmailSubjectLine = xcLogic.CoreCommon.getAppSettings("RequestCompletedEmailSubject");
                                            objJob.sEmailMessageText = xcLogic.CoreCommon.getAppSettings("RequestCompletedEmailMessage");
                                            objJob.sEmailMessageText = objJob.sEmailMessageText.Replace("@@REQUESTNAME@@", siteName).Replace("@@REQUESTKEY@@", requestKey).Replace("@@REQUESTURL@@", siteurl);
                                            string response = xcLogic.CoreCommon.sendMail(objJob.sEmailFrom, requestoremail, objJob.sEmailSubjectLine, objJob.sEmailMessageText, objJob.smtpName, null, null);
                                            sLogString = string.Format("Email sent to {0} successfully", requestoremail);
                                            if (!string.IsNullOrEmpty(response))
                                            {
                                                sLogString = string.Format("Email sent to {0} was not successful. Message: {1}", requestoremail, response);
                                            }
                                        }
                                        else
                                            sLogString = sErrorMessage;

                                        // Records the mail outcome, or the mail-settings error,
                                        // against the request key as task detail info on the item.
                                        if (!string.IsNullOrEmpty(sLogString))
                                            galsaRio.Logic.ProvisionActions.SetProvisionTaskDetailInfo(requestKey, sLogString, item, false);
                                    } // if (newStatus == ProvisionStatus.Completed)
                                } // if (bUpdate)
                            }
                            catch (Exception ex)
                            {
                                // A failure on one item is logged with its id and marks that item
                                // Failed; the loop then continues with the next item.
                                galsaRio.Logic.ProvisionActions.ProcessProvisionException("Error processing Provisioning Request, Item Id = " + itemId + ": " + ex.ToString());
                                galsaRio.Logic.ProvisionActions.UpdateItemStatus(item, xcLogic.ProvisionStatus.Failed, itemId);
                            }
                        }
                        
                        // handling completed SC provisionings
                        if (archiveItemIdList.Count > 0)
                        {
                            // The list is looked up again by name on the configuration site, and
                            // each archived item is fetched by the id stored during the loop.
                            var myList = xc.SPAccessC.GetCPConfigurationSite().GetListByName("Site Creation Requests");

                            foreach (var itemData in archiveItemIdList)
                            {
                                var item = myList.GetItemById(itemData.ListItemId);

                                // The stored status text is passed along with each item to
                                // ArchiveRequestListItem.
                                galsaRio.Logic.ProvisionActions.ArchiveRequestListItem(item, itemData.Status);
                            }
                        }        
                    }

                }
                catch (Exception ex)
                {
                    // If the item collection was already fetched, AllowUnsafeUpdates on its parent
                    // web is set back to false before the error is logged.
                    if (itemCol != null)
                    {
                        itemCol.List.ParentWeb.AllowUnsafeUpdates = false;
                    }

                    // Logs the name of the Windows identity in effect when the error is caught,
                    // which here is inside the elevated delegate.
                    string curuser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    galsaRio.Logic.ProvisionActions.ProcessProvisionException("Error processing Provisioning Request: " + curuser + " " + ex.ToString());
                }
                finally
                {
                    // Always runs, so a failed pass does not block later runs.
                    galsaRio.Logic.ProvisionActions.IsProcessRunning = false;
                }
            };

            // The whole pass runs through xcSecurity with elevated privileges.
            xcSecurity.RunWithElevatedPrivileges(executeAction);
        }


        /// <summary>
        /// Acts only when the WorkflowName setting is non-empty, the item has a field of that name,
        /// and status is PeerReviewed. It finds the first workflow on the item whose association
        /// name matches that name, ignoring case. It then reads the field's text and sets status to
        /// Rejected or Approved, or leaves it unchanged.
        /// </summary>
        public static void ProcessRequestItemWorkflow(xco.IxcCPListItem item, string itemid, ref string status)
        {
            string workflowName = xcLogic.CoreCommon.getAppSettings("WorkflowName");

            // The item must be a CPListItem so that the underlying SharePoint item, with its
            // fields and workflows, can be reached; any other implementation makes this cast
            // throw.
            var siteProvItem = ((Belvovan.SPAccessCore.CPListItem)item).GetItem();
            xcLogic.CoreCommon.getAppSettings("WorkflowAccount");

            if (!String.IsNullOrEmpty(workflowName) && item.Fields.ContainsField(workflowName))
            {
                string configAcceptedValue = xcLogic.CoreCommon.getAppSettings("WorkflowApprovedValue");
                string configRejectedValue = xcLogic.CoreCommon.getAppSettings("WorkflowRejectedValue");
                // The settings are uppercased and split on commas without trimming, so
                // "Approved,Done" gives ["APPROVED","DONE"]. An empty setting leaves the list
                // null, and the enum name is compared instead.
                var COLLWFAcceptedValues = String.IsNullOrEmpty(configAcceptedValue) ? null : configAcceptedValue.ToUpper().Split(',').ToList<string>();
                var COLLWFRejectedValues = String.IsNullOrEmpty(configRejectedValue) ? null : configRejectedValue.ToUpper().Split(',').ToList<string>();

                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessRequestItemWorkflow: process '" + workflowName + "' for item " + itemid + 
                    ", AcceptedValues: '" + configAcceptedValue + "'; RejectedValues: '" + configRejectedValue + "'", PolicyActions.PolicyTraceSwitch);

                SPField field = siteProvItem.Fields.GetField(workflowName);
                // The field's display text is uppercased for comparison; if the field cannot be
                // resolved, the value is "" and neither branch below matches a non-empty list.
                string fieldValue = (field != null) ? field.GetFieldValueAsText(siteProvItem[workflowName]).ToUpper() : String.Empty;

                SPWorkflowCollection wfs = siteProvItem.Workflows;
                
                if (status == xcLogic.ProvisionStatus.PeerReviewed.ToString())
                {
                    foreach (SPWorkflow wf in wfs)
                    {
                        //name of associated workflow is the name, and the guid is parentassociation.id
                        if (wf.ParentAssociation.Name.ToUpper() == workflowName.ToUpper())
                        {
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProvisioningRequests: Process workflow '" + workflowName 
                                    + "' for item " + itemid, PolicyActions.PolicyTraceSwitch);

                            // Rejection is tested first, so a value present in both lists rejects
                            // the request. For example, with no rejected list configured, the text
                            // "REJECTED" matches the uppercased enum name.
                            if ((COLLWFRejectedValues != null && COLLWFRejectedValues.Contains(fieldValue))
                                        || (COLLWFRejectedValues == null && fieldValue == xcLogic.ProvisionStatus.Rejected.ToString().ToUpper()))
                            {
                                // status is set through ref so that the caller skips this item for
                                // the rest of the pass.
                                status = xcLogic.ProvisionStatus.Rejected.ToString();
                                galsaRio.Logic.ProvisionActions.UpdateItemStatus(item, xcLogic.ProvisionStatus.Rejected, itemid);

                                // The item is moved from the PeerReviewed folder to the Rejected
                                // folder after its status is saved.
                                galsaRio.Logic.ProvisionActions.MoveRequestListItemToProperFolder(item, xcLogic.ProvisionStatus.PeerReviewed.ToString(), xcLogic.ProvisionStatus.Rejected.ToString());

                                string sitename = item.GetFieldValue("SiteName") as string;
                                string siteurl = item.GetFieldValue("SiteURL") as string;
                                string requestKey = item.GetFieldValue("CPUniqueKey") as string;
                                string requestoremail = item.GetFieldValue("RequestorEmail") as string;
                                // Reads the request fields again from the item and sends the
                                // rejection email.
                                SendProvisioningEmail(sitename, requestKey, siteurl, requestoremail);

                                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessRequestItemWorkflow - Reject Request because workflow '" + workflowName
                                    + "'  is in status '" + fieldValue + "' for item " + itemid, PolicyActions.PolicyTraceSwitch);
                            }
                            else if ((COLLWFAcceptedValues != null && COLLWFAcceptedValues.Contains(fieldValue))
                                || (COLLWFAcceptedValues == null && fieldValue == xcLogic.ProvisionStatus.Approved.ToString().ToUpper()))
                            {
                                // Approved is saved on the item and passed back through ref, so
                                // the caller provisions the request in the same pass.
                                status = xcLogic.ProvisionStatus.Approved.ToString();
                                galsaRio.Logic.ProvisionActions.UpdateItemStatus(item, xcLogic.ProvisionStatus.Approved, itemid);

                                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessRequestItemWorkflow - Approved Request because workflow '" + workflowName 
                                    + "'  is in status '" + fieldValue + "', for item " + itemid, PolicyActions.PolicyTraceSwitch);
                            }

                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "ProcessRequestItemWorkflow processed for '" + workflowName + "' for item " + itemid, PolicyActions.PolicyTraceSwitch);
                            // Only the first matching workflow is evaluated. A field value that
                            // matches neither rule leaves status as PeerReviewed, so the request
                            // waits for the next pass.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the rejection mail from the RequestRejected subject and message settings, using
        /// the same placeholder substitution as the other mails. It sends the mail only when mail
        /// settings load without error and returns nothing to the caller.
        /// </summary>
        public static void SendProvisioningEmail(string sitename, string cpUniqueKey, string siteurl, string requestoremail)
        {
            string emailSubject = xcLogic.CoreCommon.getAppSettings("RequestRejectedEmailSubject");
            string emailMessage = xcLogic.CoreCommon.getAppSettings("RequestRejectedEmailMessage");

            emailMessage = emailMessage.Replace("@@REQUESTNAME@@", sitename).Replace("@@REQUESTKEY@@", cpUniqueKey).Replace("@@REQUESTURL@@", siteurl);

            string response = "";
            xcJobDataContract objJob = new xcJobDataContract();
            string sErrorMessage = Belvovan.Core.OuterModel.Scheduling.CPScheduling.SetMailSettings(objJob);
            if (string.IsNullOrEmpty(sErrorMessage))
            {
                response = xcLogic.CoreCommon.sendMail(objJob.sEmailFrom, requestoremail, emailSubject, emailMessage, objJob.smtpName, null, null);
            }
        }

        public static bool StartWorkflow(int cid)
        {
            return galsaRio.Logic.ProvisionActions.StartWorkflow(cid);
        }

        public static string GetItemWorkflowLink(int cid)
        {
            return galsaRio.Logic.ProvisionActions.GetItemWorkflowLink(cid);
        }

        /// <summary>
        /// Uses the overload that takes the item id rather than a list item object.
        /// </summary>
        public static bool UpdateRequestStatus(int itemId, xcLogic.ProvisionStatus status)
        {
            return galsaRio.Logic.ProvisionActions.UpdateItemStatus(itemId, status);
        }

        public static bool DeleteRequest(int itemId)
        {
            return galsaRio.Logic.ProvisionActions.DeleteRequest(itemId);
        }

        /// <summary>
        /// Starts with an empty table, so the empty table is returned if GetRequestsDataTable
        /// throws. A null result is replaced with the empty table layout from
        /// GetProvisionListDefinition.
        /// </summary>
        public static DataTable ReadProvisionRequests(string folderFilter)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = galsaRio.Logic.ProvisionActions.GetRequestsDataTable(folderFilter);

                if (dt == null)
                    dt = galsaRio.Logic.ProvisionActions.GetProvisionListDefinition();
            }
            catch (Exception ex)
            {
                galsaRio.Logic.ProvisionActions.ProcessProvisionException("Error reading Provisioning Requests: " + ex.ToString());
            }

            return dt;
        }

        /// <summary>
        /// ProcessProvisioningRequests compares this result with Instantiation to decide whether
        /// the item's status needs rewriting.
        /// </summary>
        public static xcLogic.ProvisionStatus CheckStatusOfProvisionedJobs(string uniqueId)
        {
            return xcLogic.ProvisionActions.CheckStatusOfProvisionedJobs(uniqueId);
        }

    }
}
