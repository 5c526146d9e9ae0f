/*
 * Approves pending site creation requests in a SharePoint list when the workflow starts. The
 * activation handler elevates privileges, reads the web-app and site URLs from the local farm's
 * property bag, opens the web at that site URL, queries up to 50 items whose RequestStatus is
 * Requested and sets each to Approved. The designer part wires this handler to
 * OnWorkflowActivated1 and then runs ApplyActivation1 and a sequence that writes one history
 * comment. Any exception inside the elevated delegate is caught and dropped, so the workflow goes
 * on with no error reported.
 */
namespace CPAutoApproveRequests
{
    using System;
    using System.Linq;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint.WorkflowActions;
    using Microsoft.SharePoint.Utilities;

    public partial class CPAutoApproveRequestsFT : Microsoft.SharePoint.WorkflowActions.RootWorkflowActivityWithData
    {
        /// <summary>
        /// Farm property-bag key for the web application URL; it is read only after the site URL
        /// key is found.
        /// </summary>
        public const string ControlPointWebAppURL = "ControlPointWebAppURL";
        public const string ControlPointSiteURL = "ControlPointSiteURL";
        /// <summary>
        /// Title of the requests list, looked up by title in the opened web.
        /// </summary>
        public const string PROVISION_LIST_NAME = "Site Creation Requests";
        /// <summary>
        /// Name of the status field, used both in the CAML filter and to index each returned item.
        /// </summary>
        public const string REQUEST_STATUS = "RequestStatus";

        /// <summary>
        /// Runs the same approval pass as OnWorkflowActivated1_Invoked, except that the web is
        /// opened with OpenWeb(cpWebsiteURL) instead of OpenWeb().
        /// </summary>
        private void codeActivity1_ExecuteCode(object sender, EventArgs e)
        {
            // The SPSite is created inside the elevated delegate, so it carries the application
            // pool account's rights rather than the caller's.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string cpWebAppURL = string.Empty;
                string cpWebsiteURL = string.Empty;
                try
                {
                    SPFarm farm = SPFarm.Local;
                    if (farm.Properties != null
                        && !string.IsNullOrEmpty(CPAutoApproveRequestsFT.ControlPointSiteURL))
                    {
                        if (farm.Properties.Count > 0
                            && farm.Properties.Contains(CPAutoApproveRequestsFT.ControlPointSiteURL))
                        {
                            // Only the site URL key was checked. If the web-app key is absent, the
                            // indexer returns null, ToString throws, and the catch ends the pass
                            // with nothing changed.
                            cpWebAppURL = farm.Properties[CPAutoApproveRequestsFT.ControlPointWebAppURL].ToString();
                            cpWebsiteURL = farm.Properties[CPAutoApproveRequestsFT.ControlPointSiteURL].ToString();
                            // An empty site URL falls back to the web-app URL, so the web at the
                            // web-app URL is opened instead.
                            if (string.IsNullOrEmpty(cpWebsiteURL)) cpWebsiteURL = cpWebAppURL;
                        }
                    }

                    // Both URLs must be non-empty. Otherwise the pass does nothing, including when
                    // the farm has no ControlPoint keys.
                    if (!string.IsNullOrEmpty(cpWebAppURL) && !string.IsNullOrEmpty(cpWebsiteURL))
                    {
                        using (SPSite site = new SPSite(cpWebsiteURL))
                        {
                            using (SPWeb web = site.OpenWeb(cpWebsiteURL))
                            {
                                // Lets the item updates go through without a form digest check.
                                // The flag is set back to false after the loop, but an exception
                                // skips that reset before the web is disposed.
                                web.AllowUnsafeUpdates = true;

                                SPList list = web.Lists[CPAutoApproveRequestsFT.PROVISION_LIST_NAME];

                                if (list != null)
                                {
                                    SPQuery query = new SPQuery();
                                    // CAML filter on RequestStatus equal to the text "Requested",
                                    // which is the enum name of ProvisionStatus.Requested.
                                    query.Query = string.Format(
                                         @"<Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>
                                                                </Where>",
                                         REQUEST_STATUS, ProvisionStatus.Requested.ToString());
                                    // Caps each pass at 50 items. With 120 pending requests, 70
                                    // stay Requested after one run.
                                    query.RowLimit = 50;

                                    SPListItemCollection items = list.GetItems(query);

                                    foreach (SPItem item in items)
                                    {
                                        if (item.Fields.ContainsField(CPAutoApproveRequestsFT.REQUEST_STATUS)
                                           && item[REQUEST_STATUS] != null)
                                        {
                                            // The lower-cased comparison checks the value again.
                                            // Every item that passes the null check is saved by
                                            // Update, whether or not it changed.
                                            if (item[REQUEST_STATUS].ToString().ToLower() == "requested")
                                                item[REQUEST_STATUS] = ProvisionStatus.Approved;
                                            item.Update();
                                        }
                                    }

                                    list.Update();
                                }

                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }
            });
        }

        /// <summary>
        /// Invoked handler of OnWorkflowActivated1, wired in InitializeComponent. The approval pass
        /// therefore runs at workflow start, before ApplyActivation1 and the history log step.
        /// </summary>
        private void OnWorkflowActivated1_Invoked(object sender, ExternalDataEventArgs e)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {               
                string cpWebAppURL = string.Empty;
                string cpWebsiteURL = string.Empty;
                try
                { 
                    SPFarm farm = SPFarm.Local;
                    if (farm.Properties != null 
                        && !string.IsNullOrEmpty(CPAutoApproveRequestsFT.ControlPointSiteURL))
                    {
                        if (farm.Properties.Count > 0
                            && farm.Properties.Contains(CPAutoApproveRequestsFT.ControlPointSiteURL))
                        {
                            cpWebAppURL = farm.Properties[CPAutoApproveRequestsFT.ControlPointWebAppURL].ToString();
                            cpWebsiteURL = farm.Properties[CPAutoApproveRequestsFT.ControlPointSiteURL].ToString();
                            if (string.IsNullOrEmpty(cpWebsiteURL)) cpWebsiteURL = cpWebAppURL;
                        }
                    }

                    if (!string.IsNullOrEmpty(cpWebAppURL) && !string.IsNullOrEmpty(cpWebsiteURL))
                    {
                        // The site is opened from the configured site URL and the list is read
                        // from the web at that URL.
                        using (SPSite site = new SPSite(cpWebsiteURL))
                        {
                            // OpenWeb() with no argument returns the web matching the URL given to
                            // the SPSite constructor.
                            using (SPWeb web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;

                                SPList list = web.Lists[CPAutoApproveRequestsFT.PROVISION_LIST_NAME];

                                if (list != null)
                                {
                                    SPQuery query = new SPQuery();
                                    query.Query = string.Format(
                                         @"<Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>
                                                                </Where>",
                                         REQUEST_STATUS, ProvisionStatus.Requested.ToString());
                                    query.RowLimit = 50;

                                    SPListItemCollection items = list.GetItems(query);

                                    foreach (SPItem item in items)
                                    {
                                        if (item.Fields.ContainsField(CPAutoApproveRequestsFT.REQUEST_STATUS)
                                           && item[REQUEST_STATUS] != null)
                                        {
                                            if (item[REQUEST_STATUS].ToString().ToLower() == "requested")
                                                item[REQUEST_STATUS] = ProvisionStatus.Approved;
                                            item.Update();
                                        }
                                    }

                                    list.Update();
                                }

                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }
            });
        }
        
        /// <summary>
        /// InitializeComponent, in the designer part, builds the activity tree, binds the
        /// activation properties and registers the workflow data fields.
        /// </summary>
        public CPAutoApproveRequestsFT()
        {
            InitializeComponent();
        }
    }
}
