/*
 * Lists provisioning requests in a Telerik grid filtered by a folder dropdown, and lets an
 * administrator edit, approve, delete and run those requests or open a request's workflow.
 * Page_Load fills the folder list. The chosen folder title and its position are kept in the page's
 * Properties as CurrentView and CurrentIndex, and NeedDataSource reads requests for CurrentView
 * through CPProvisioning on every rebind. When a row enters edit mode, ItemDataBound limits the
 * status choices and stores the row's URL and status. UpdateCommand later compares against those
 * stored values, so binding must happen before an update. The checkbox handlers keep row
 * selection, the header checkbox and the toolbar buttons in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using galsaRio.Logic;
using xcAdmin.Logic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Profile;
using System.Security.Principal;
using Telerik.Web.UI;
using Belvovan.AdminBridge;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Operations;

namespace xcAdmin
{
    /// <summary>
    /// Keeps the folder filter and the edit-time snapshot in the Properties store inherited from
    /// xcPage rather than in instance fields, because ASP.NET creates a new page object for every
    /// request.
    /// </summary>
    public class xcProvisionRequests : xcPage
    {

        #region Private Members

        private const string xcAdminConn = "xcAdmin";
        public static string OrigRequestStatus;
        public static string OrigRequestURL; 
        #endregion Private Members

        protected System.Web.UI.UpdatePanel updHidden;
        protected System.Web.UI.WebControls.HiddenField HiddenField1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected Belvovan.Lib.xcPanel pnlTemplates;
        protected Belvovan.Lib.xcLabel lblFolderFilter;
        protected Belvovan.Lib.xcDropDownList drpFolderFilter;
        protected System.Web.UI.UpdateProgress UpdateProgress1;
        protected System.Web.UI.UpdatePanel updgrd;
        protected Belvovan.Lib.xcGrid grdRequest;

        /// <summary>
        /// Folder title used to filter the grid. The first read stores and returns "Incomplete", so
        /// the grid loads that view until a folder is chosen.
        /// </summary>
        private string CurrentView
        {
            get
            {
                if (Properties["CurrentView"] == null)
                {
                    Properties["CurrentView"] = "Incomplete";
                }
                return Properties["CurrentView"].ToString();
            }
            set
            {
                Properties["CurrentView"] = value;
            }
        }

        /// <summary>
        /// Position of the chosen folder in drpFolderFilter. It defaults to 0, which matches
        /// Page_Load selecting the first entry. The (int) unboxing throws InvalidCastException if a
        /// non-int value was stored.
        /// </summary>
        private int CurrentIndex
        {
            get
            {
                if (Properties["CurrentIndex"] == null)
                {
                    Properties["CurrentIndex"] = 0;
                }
                return (int)Properties["CurrentIndex"];
            }
            set
            {
                Properties["CurrentIndex"] = value;
            }
        }

        /// <summary>
        /// Returns null when nothing has been stored, because casting a null object to DataTable
        /// succeeds.
        /// </summary>
        private DataTable RequestFoldersTable
        {
            get
            {
                return ((DataTable)Properties["RequestFoldersTable"]);
            }
            set
            {
                Properties["RequestFoldersTable"] = value;
            }
        }

        /// <summary>
        /// Casts the page's master page to xcAdminAction. Reading this from a page with a different
        /// master throws InvalidCastException.
        /// </summary>
        public xcAdminAction Master
        {
            get
            {
                return (xcAdminAction)this.Page.Master;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
          
            // Runs only on the first request. On postbacks the folder list is rebuilt only by
            // RefreshFolderSelection.
            if (!this.IsPostBack)
            {
                MenuCommon.PageLoad(this, true);

                Title = xcAdminResources.ManageprovisionRequests;
                Master.SetTitle(Title);
                Master.SetHelp(Resources.Help.xcProvisionRequests);

                drpFolderFilter.DataSource = ProvisionActions.GetRequestsFoldersDataTable();
                drpFolderFilter.DataTextField = "Title";
                // Title is both the text and the value, so the value later copied into CurrentView
                // is the folder title itself.
                drpFolderFilter.DataValueField = "Title";
                drpFolderFilter.DataBind();
                drpFolderFilter.SelectedIndex = 0;
                
          }

            // Runs on every request, postbacks included, because a template is not kept in view
            // state between requests.
            UpdateProgress1.ProgressTemplate = new xcTemplate (" <div id=\"lblProgress\"  " +
                                          " style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + 
                                          xcAdminResources.Processing + " </div>");

         }

        protected DataTable LoadRequestsData(string folderFilter)
        {
            // Passes the folder filter through unchanged. NeedDataSource supplies CurrentView
            // here.
            return CPProvisioning.ReadProvisionRequests(folderFilter);
        }

        /// <summary>
        /// Gets the path to Web Server Extensions\14\TEMPLATE\1033\XML
        /// </summary>
        /// <returns></returns>
        protected string GetFilePath()
        {
            string path = galsaRio.Logic.Common.GetAppDataPath();
            // Uses the last occurrence of the marker. When the marker is absent, the app data path
            // is returned unchanged.
            int start = path.LastIndexOf("Web Server Extensions");
            if (start >= 0)
            {
                // Keeps only the text before the marker and appends the fixed hive folder.
                // Whatever followed the marker in the original path is dropped.
                path = path.Substring(0, start);
                path += "\\Web Server Extensions\\14\\TEMPLATE\\1033\\XML";
            }

            return path;
        }

        /// <summary>
        /// Make sure the request data is valid.
        /// </summary>
        /// <returns></returns>
        protected bool ValidateRequestData(string sitename, string description, string siteurl, string OrigRequestURL,
                                           string primaryUser, string primaryEmail, string secondaryuser,
                                           string requesttype, string templatedId, string requeststatus,
                                           string requestor, string requestoremail
                                           )
        {
            string err = "";
            bool success = true;
            // Runs the full ValidateRequest check only when the URL differs from the one captured
            // at bind time, ignoring case. For example, "/sites/Team" and "/SITES/team" count as
            // unchanged, so the check is skipped. The comparison uses the parameter, not the
            // static field of the same name.
            if (siteurl.ToLower() != OrigRequestURL.ToLower() )
            {
                err = ProvisionActions.ValidateRequest(sitename, description, siteurl, requesttype,
                                          templatedId, primaryUser, primaryEmail, secondaryuser,requestor,requestoremail);
                if (!String.IsNullOrEmpty(err))
                {
                    success = false;
                }


            }
            // Only the first failing check in this chain sets err, and it overwrites any message
            // from ValidateRequest. For example, if ValidateRequest complained and the status is
            // "bogus", only the status message is shown. Here only the "sc" prefix triggers the
            // primary-user check.
            if (requesttype.ToLower().StartsWith("sc")
                && (String.IsNullOrEmpty(primaryUser)))
            {
                err = xcAdminResources.ProvisionInvalidPrimaryUser;
                success = false;
            }
            else if (String.IsNullOrEmpty(siteurl))
            {
                err = xcAdminResources.ProvisionInvalidSiteURL;
                success = false;
            }
            else if (String.IsNullOrEmpty(requeststatus))
            {
                err = xcAdminResources.ProvisionInvalidRequestStatus;
                success = false;
            }
            else 
            {
                
                bool foundStatus = false;
                // The status must equal a ProvisionStatus name, ignoring case. "approved" passes;
                // "Approve" fails.
                IEnumerable<ProvisionStatus> ProvisionStatusList = Enum.GetValues(typeof(ProvisionStatus)).Cast<ProvisionStatus>();
                foreach (ProvisionStatus p in ProvisionStatusList)
                {
                    if (p.ToString().ToLower() == requeststatus.ToLower())
                    {
                        foundStatus = true;
                        break;
                    }
                }
                if (!foundStatus)
                {
                    err = xcAdminResources.ProvisionInvalidRequestStatus;
                    success = false;
                }
            }

            // Any message shows in pnlTemplates and makes the method return false. When no message
            // was set, success is still true.
            if (!String.IsNullOrEmpty(err))
            {
                MenuCommon.ShowMessage(this.pnlTemplates, "", err, this.UpdatePanel2, MsgImageType.Error);
                return false;
            }

            return success;
        }

        protected void grdRequest_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                // DataItem is only present while the grid is binding. On other passes the row is
                // null and no link is created.
                DataRowView row = (DataRowView)(e.Item as GridDataItem).DataItem;
                if (row != null)
                {
                    GridDataItem dataitem = (e.Item as GridDataItem);

                  
                        HyperLink lnk = new HyperLink();
                        // The ID is built from the row position, so row 3 gets "3_1".
                        lnk.ID = e.Item.ItemIndex.ToString() + "_" + "1";
                        lnk.EnableViewState = true;
                        lnk.Target = "_blank";
                        dataitem["TaskAudit"].Controls.Add(lnk);

                        string RequestStatus = CoreCommon.xc2string(row["RequestStatus"]);
                        // Only finished rows (Error, Completed or Rejected) get a "View" link. The
                        // status text must match the enum name exactly, including case.
                        if (RequestStatus == ProvisionStatus.Error.ToString() || 
                            RequestStatus == ProvisionStatus.Completed.ToString() || 
                            RequestStatus == ProvisionStatus.Rejected.ToString())
                        {
                            string CPUniqueKey = CoreCommon.xc2string(row["CPUniqueKey"]);

                                lnk.Text = "View";
                                string url = "xcTelerikReportVwr.aspx";

                                // TaskID carries the row's CPUniqueKey. The @@ tokens are left in
                                // the string for the CoreCommon.ReplaceURLConfig call below.
                                string report = string.Format("{0}?REPORT=xcrTaskAuditReport" +
                                                 "&SessionId={1}" +
                                                 "&ExpandDetails=true" +
                                                 "&TaskID={2}" +
                                                 "&HeaderColor=@@HeaderColor@@" +
                                                 "&HeaderFontColor=@@HeaderFontColor@@"+
                                                 "&GroupColor=@@GroupColor@@",
                                                   url,
                                                   base.SessionId,
                                                   CPUniqueKey);
                                // Carries the DASHBOARD flag over to the report when this page's
                                // query string has DASHBOARD set to "true" in any case.
                                if (CoreCommon.xc2string(Page.Request.QueryString["DASHBOARD"]).ToLower() == "true")
                                {
                                    report += "&DASHBOARD=true";
                                }
                                report = CoreCommon.ReplaceURLConfig(report);
                                // The report URL is prefixed with the home farm URL and the
                                // layouts path, so the link is absolute.
                                lnk.NavigateUrl = CoreCommon.GetHomeFarmUrl() +
                                                    CoreCommon.FSLayoutsBelvovan() +
                                                    report;
                                lnk.ForeColor = Color.DarkRed;
                                lnk.ToolTip = xcAdminResources.JobHistory;
                        }
                        else
                        {
                            // Rows in other statuses still get the link control, but with no text
                            // it shows nothing.
                            lnk.Text = string.Empty;
                        }
                    
                }
            }

            else if (e.Item is GridCommandItem)
            {
                Control control = e.Item as GridCommandItem;
                Telerik.Web.UI.RadButton btnTestProvision = (Telerik.Web.UI.RadButton)control.FindControl("btnTestProvision");
                // The test provision button shows only when the TESTPROVTEMP setting is true. The
                // workflow button is hidden whenever SPAccessC.isClientOM is set.
                btnTestProvision.Visible = SNames.IsTrue("TESTPROVTEMP");
                
                Telerik.Web.UI.RadButton btnWorkflow = (Telerik.Web.UI.RadButton) control.FindControl("btnWorkflow");
                btnWorkflow.Visible = (Belvovan.SPAccessCore.SPAccessC.isClientOM ? false : true);
            }
        }

        /// <summary>
        /// Builds the status choices allowed from a row's current status, with each label read from
        /// this page's local resources and each value an enum name. For example, Requested offers
        /// None, Requested, Approved and Rejected, while Approved no longer offers None.
        /// </summary>
        protected  List<DataSourceListItem> GetRequestStatusList(string status)
        {
            List<DataSourceListItem> items = new List<DataSourceListItem>();
            // Each status is compared exactly against an enum name. A status that matches none of
            // the branches returns an empty list.
            if (status == ProvisionStatus.None.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceNone.Text").ToString(), ProvisionStatus.None.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRequested.Text").ToString(), ProvisionStatus.Requested.ToString()));
            }
            if (status == ProvisionStatus.Requested.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceNone.Text").ToString(), ProvisionStatus.None.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRequested.Text").ToString(), ProvisionStatus.Requested.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceApproved.Text").ToString(), ProvisionStatus.Approved.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRejected.Text").ToString(), ProvisionStatus.Rejected.ToString()));
            }
            if (status == ProvisionStatus.Approved.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRequested.Text").ToString(), ProvisionStatus.Requested.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceApproved.Text").ToString(), ProvisionStatus.Approved.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRejected.Text").ToString(), ProvisionStatus.Rejected.ToString()));
                
            }
            // Processing offers only itself, and ItemDataBound also disables the dropdown for that
            // status.
            if (status == ProvisionStatus.Processing.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceProcessing.Text").ToString(), ProvisionStatus.Processing.ToString()));
            }
            if (status == ProvisionStatus.Completed.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceCompleted.Text").ToString(), ProvisionStatus.Completed.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRejected.Text").ToString(), ProvisionStatus.Rejected.ToString()));
            }
            // Error offers every status named in this method, so a failed request can be moved to
            // any state.
            if (status == ProvisionStatus.Error.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceNone.Text").ToString(), ProvisionStatus.None.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRequested.Text").ToString(), ProvisionStatus.Requested.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceApproved.Text").ToString(), ProvisionStatus.Approved.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceProcessing.Text").ToString(), ProvisionStatus.Processing.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceCompleted.Text").ToString(), ProvisionStatus.Completed.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRejected.Text").ToString(), ProvisionStatus.Rejected.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceError.Text").ToString(), ProvisionStatus.Error.ToString()));
            }
            if (status == ProvisionStatus.Rejected.ToString())
            {
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRequested.Text").ToString(), ProvisionStatus.Requested.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceApproved.Text").ToString(), ProvisionStatus.Approved.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceCompleted.Text").ToString(), ProvisionStatus.Completed.ToString()));
                items.Add(new DataSourceListItem(GetLocalResourceObject("RadComboBoxItemResourceRejected.Text").ToString(), ProvisionStatus.Rejected.ToString()));
            }
            return items;
        }
        
        protected void grdRequest_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = e.Item as GridEditableItem;
                // Reads the status from the bound row, not from the dropdown, so the filter
                // reflects the stored value.
                string status = DataBinder.Eval(e.Item.DataItem, "RequestStatus").ToString();
                //filter status list
               
                List<DataSourceListItem> items = GetRequestStatusList(status);


                // When OVERRIDESTATUSLIST is true, the filtered list is not applied and the
                // dropdown keeps the items it already has.
                bool OverrideList = SNames.IsTrue("OVERRIDESTATUSLIST");

                xcDropDownList ddlRequestStatus = item.FindControl("drpRequestStatus") as xcDropDownList;

                if (!OverrideList)
                {
                    // The dropdown is cleared even when the filtered list is empty, so an
                    // unrecognised status leaves it with no items.
                    ddlRequestStatus.Items.Clear();
                    if (items.Count > 0)
                    {
                        items.ForEach(menuitem =>
                        {
                            ddlRequestStatus.Items.Add(new Telerik.Web.UI.RadComboBoxItem(menuitem.ItemText, menuitem.ItemValue));
                        });
                    }
                }

                // Selects the row's stored status among whatever items the dropdown now holds.
                ddlRequestStatus.SelectedValue = DataBinder.Eval(e.Item.DataItem, "RequestStatus").ToString();

                // A request that is being processed cannot have its status changed from the edit
                // form.
                if (status == ProvisionStatus.Processing.ToString())
                {
                    ddlRequestStatus.Enabled = false;
                }
                else
                {
                    ddlRequestStatus.Enabled = true;
                }

                // These two values are captured at bind time so the update handler can tell
                // whether the URL or status changed. They are kept in Properties so they belong
                // to this page and survive postbacks.
                Properties["OrigRequestStatus"] = ddlRequestStatus.SelectedValue.ToString().ToLower();
                // The URL is stored as shown in the text box, and ValidateRequestData lower-cases
                // both sides before comparing. The status above is already stored lower-case.
                Properties["OrigRequestURL"] = ((xcTextBox)item.FindControl("txtSiteURL")).Text;
                // populate Site Collection Info if request type starts with SC or contains "collection"
                string reqType = item["RequestType"].Text;
                // Matching ignores case. For example, "Site Collection" contains "collection", so
                // the primary user, primary email and secondary user fields are shown. Other
                // request types hide all three fields with their labels.
                bool show = false;
                if ((reqType.ToLower().StartsWith("sc") || reqType.ToLower().Contains("collection")))
                {
                    show = true;
                }
                    ((xcTextBox)item.FindControl("txtPrimaryUser")).Visible = show;
                    ((xcLabel)item.FindControl("lblPrimaryUser")).Visible = show;
                    
                    ((xcTextBox)item.FindControl("txtPrimaryUserEmail")).Visible = show;
                    ((xcLabel)item.FindControl("lblPrimaryUserEmail")).Visible = show;
                    

                    ((xcTextBox)item.FindControl("txtSecondaryUser")).Visible = show;
                    ((xcLabel)item.FindControl("lblSecondaryUser")).Visible = show;
                  
              
            }
        }

        /// <summary>
        /// Shows the WorkflowStatus column only when a workflow name is configured.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdRequest_PreRender(object sender, EventArgs e)
        {
            RadGrid grid = sender as RadGrid;
            // Runs only when the grid has rows. With an empty grid, the WorkflowStatus column's
            // Display setting is left as it was.
            if (grid.MasterTableView.Items.Count > 0)
            {
                int selected = grid.SelectedIndexes.Count;
                
                // String.IsNullOrEmpty treats both a null and an empty WorkflowName setting as
                // "not configured".
                if (String.IsNullOrEmpty(CoreCommon.getAppSettings("WorkflowName")))
                {
                    grdRequest.MasterTableView.GetColumn("WorkflowStatus").Display = false;
                }
                else
                {
                    grdRequest.MasterTableView.GetColumn("WorkflowStatus").Display = true;
                }

            }
        }

        /// <summary>
        /// Deletes the selected rows that were passed in.
        /// </summary>    
        protected void grdRequest_DeleteCommand(object source, GridCommandEventArgs e)
        {
            //Delete the selected row
            CPProvisioning.DeleteRequest(Convert.ToInt32(((GridDataItem)e.Item).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["ID"].ToString()));
                        
            // Rebind reloads the rows through NeedDataSource. Unlike DeleteSelectedRequest, this
            // path does not rebuild the folder dropdown.
            grdRequest.Rebind();
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Load the grid.      
        /// </summary>    
        protected void grdRequest_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // CurrentView is "Incomplete" until the folder dropdown has been changed.
            grdRequest.DataSource =  LoadRequestsData(CurrentView);

        }
        protected void grdRequest_SortCommand(object source, GridSortCommandEventArgs e)
        {
            // Only marks UpdatePanel2 for refresh so the partial postback redraws the grid.
            UpdatePanel2.Update();
        }



        protected void grdRequest_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
          
            UpdatePanel2.Update();
            //You cannot set the page size to less than 1.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }

        protected void grdRequest_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            UpdatePanel2.Update();
        }
        protected void grdRequest_SelectedIndexChanged(object sender, EventArgs e)
        {
             UpdatePanel2.Update();
        }
        protected void grdRequest_ItemCommand(object source, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                // Runs every queued provisioning request, then cancels the command so the grid
                // does no default handling of it. The grid is not rebound here.
                case "ProvisionRequests":
                    CPProvisioning.ProcessProvisioningRequests();
                    e.Item.Edit = false;
                    e.Canceled = true;
                    break;
                // InitInsert falls through to Edit and is handled the same way.
                case "InitInsert":
                case "Edit":				    
                    e.Item.Edit = true;
                    UpdatePanel2.Update();
                    break;
                case "DeleteSelectedRequest":
                    if (grdRequest.SelectedItems.Count > 0)
                    {
                        // Collects all IDs from the ID cell text before deleting anything. A
                        // non-numeric cell would make Convert.ToInt32 throw FormatException.
                        var listIDs = (from GridDataItem row in grdRequest.SelectedItems select row["ID"].Text).ToList();
                        foreach (string id in listIDs)
                        {
                            CPProvisioning.DeleteRequest(Convert.ToInt32(id));
                        }
                        // Deleting can change the folder list, so the list is rebuilt before the
                        // grid, and the selection is restored by position from CurrentIndex.
                        RefreshFolderSelection();
                        grdRequest.Rebind();
                        UpdatePanel2.Update();
                    }
                    break;
                case "Approve":
                    if (grdRequest.SelectedItems.Count > 0)
                    {
                        var listIDs = (from GridDataItem row in grdRequest.SelectedItems select row["ID"].Text).ToList();
                        foreach (string id in listIDs)
                        {
                            // Approval writes the status directly, without ValidateRequestData and
                            // without sending an email.
                            CPProvisioning.UpdateRequestStatus(Convert.ToInt32(id), ProvisionStatus.Approved);
                        }
                        RefreshFolderSelection();
                        grdRequest.Rebind();
                        UpdatePanel2.Update();
                    }
                    break;
                case "Workflow":
                    List<string> lstIDs;

                    // Only the first selected ID is used, since the toolbar enables this button
                    // only when exactly one row is selected. With no selection, the command does
                    // nothing.
                    lstIDs = (from GridDataItem row in grdRequest.SelectedItems select row["ID"].Text).ToList();
                    if (lstIDs.Count > 0)
                    {
                        string workflowlink = CPProvisioning.GetItemWorkflowLink(Convert.ToInt32(lstIDs[0]));
                        if (!String.IsNullOrEmpty(workflowlink))
                        {
                            // The link is placed inside a single-quoted JavaScript string literal
                            // after encoding its special characters.
                            string script = "OpenPageEx('" + HttpUtility.JavaScriptStringEncode(workflowlink) + "', 'Workflow', null, null, null, null, 'C', true);";
                            // Sends the script back through the hidden update panel so it runs
                            // after this partial postback.
                            RunScript("urlchange", script);
                        }
                    }
                    break;

                case "Cancel":
                    UpdatePanel2.Update();
                    break;

                default:
                    break;
            }
        }

        private void RunScript(string ScriptName, string ScriptBody)
        {
            // Registering against HiddenField1 makes the script travel with the updHidden panel's
            // partial refresh, and Update forces that panel into the response. A second
            // registration with the same name in one request is ignored.
            ScriptManager.RegisterClientScriptBlock(HiddenField1, typeof(System.Web.UI.WebControls.HiddenField), ScriptName, ScriptBody, true);
            updHidden.Update();
        }     
               
        protected void RefreshFolderSelection()
        {
           
                drpFolderFilter.DataSource = ProvisionActions.GetRequestsFoldersDataTable();
                drpFolderFilter.DataTextField = "Title";
                drpFolderFilter.DataValueField = "Title";
                drpFolderFilter.DataBind();
                // The selection is restored by position (CurrentIndex), not by folder title.
                drpFolderFilter.SelectedIndex = CurrentIndex;
        }
        
        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            (((CheckBox)sender).NamingContainer as GridItem).Selected = ((CheckBox)sender).Checked;
            // The header stays checked only if every row checkbox is checked. An empty grid leaves
            // it true.
            bool headerChecked = true;
            int i = 0;
            // loop tru all rows to test if all are selected/unselected            
            foreach (GridDataItem dataItem in grdRequest.MasterTableView.Items)
            {
                if ( ((CheckBox)(dataItem.FindControl("chkRowSelect"))).Checked)
                {
                    i++;
                   
                }
                else
                    headerChecked = false;
            }

            // Expects the grid's header item to be present at index 0.
            CheckBox headerCheckBox = (CheckBox)((GridHeaderItem)grdRequest.MasterTableView.GetItems(GridItemType.Header)[0]).FindControl("chkHeaderSelect");
            headerCheckBox.Checked = headerChecked;
            // After selection changes, the toolbar must be recalculated.
            EnableDisableToolBar();
           }
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox headerCheckBox = (sender as CheckBox);
            int checkedCount = 0;
            // Copies the header checkbox state to every row's checkbox and to the row's selected
            // flag.
            foreach (GridDataItem dataItem in grdRequest.MasterTableView.Items)
            {
                if (headerCheckBox.Checked)
                { 
                    checkedCount++;
                }
                    ((CheckBox)dataItem.FindControl("chkRowSelect")).Checked = headerCheckBox.Checked;
                    dataItem.Selected = headerCheckBox.Checked;
            }
            // After selection changes, the toolbar must be recalculated.
            EnableDisableToolBar();
        }

        /// <summary>
        /// Enables/Disables toolbar button
        /// </summary>
        protected void EnableDisableToolBar()
        {
            // Edit and Workflow need exactly one selected row; Delete and Approve need at least
            // one. For example, with two rows selected, Edit and Workflow are disabled while
            // Delete and Approve are enabled.
            Control control;

            // The standard way where we call FindControl at the level of the Telerik control
            // does not work anymore and we have to get the ToolBar Command Item first...
            control = grdRequest.MasterTableView.GetItems(GridItemType.CommandItem)[0] as GridCommandItem;

            ((RadButton)control.FindControl("btnEdit")).Enabled = grdRequest.SelectedItems.Count == 1;
            ((RadButton)control.FindControl("btnWorkflow")).Enabled = grdRequest.SelectedItems.Count == 1;
            ((RadButton)control.FindControl("btnDelete")).Enabled = grdRequest.SelectedItems.Count > 0;
            ((RadButton)control.FindControl("btnApprove")).Enabled = grdRequest.SelectedItems.Count > 0;
        }

        protected void grdRequest_UpdateCommand(object source, GridCommandEventArgs e)
        {
            GridEditableItem editedItem = e.Item as GridEditableItem;

            // ID and TemplateId come from DataKeyValues, so both must be among the grid's data key
            // names. RequestType and CPUniqueKey are read from cell text.
            int id =
                Convert.ToInt32(
                   ((GridDataItem)editedItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["ID"].ToString());
            string TemplateId =
                ((GridDataItem)editedItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["TemplateId"].ToString();
            string RequestType = editedItem["RequestType"].Text;
            string CPUniqueKey = editedItem["CPUniqueKey"].Text;


            // Hidden edit fields are still found here, because controls with Visible set to false
            // remain in the control tree.
            xcTextBox txtSiteName = editedItem.FindControl("txtSiteName") as xcTextBox;
            xcTextBox txtDescription = editedItem.FindControl("txtDescription") as xcTextBox;
            xcTextBox txtSiteURL = editedItem.FindControl("txtSiteURL") as xcTextBox;
            xcTextBox txtPrimaryUser = editedItem.FindControl("txtPrimaryUser") as xcTextBox;
            xcTextBox txtPrimaryUserEmail = editedItem.FindControl("txtPrimaryUserEmail") as xcTextBox;
            xcTextBox txtSecondaryUser = editedItem.FindControl("txtSecondaryUser") as xcTextBox;
            xcDropDownList drpRequestStatus = editedItem.FindControl("drpRequestStatus") as xcDropDownList;
            xcTextBox txtRequestorEmail = editedItem.FindControl("txtRequestorEmail") as xcTextBox;
            xcLabel lblRequestor = editedItem.FindControl("RequestorLabel") as xcLabel;


            string sitename = txtSiteName.Text;
            string description = txtDescription.Text;
            string siteurl = txtSiteURL.Text;
            string primaryUser = txtPrimaryUser.Text;
            string primaryUserEmail = txtPrimaryUserEmail.Text;
            string secondaryUser = txtSecondaryUser.Text;
            // Uses the dropdown's displayed Text. ValidateRequestData checks that text against
            // enum names, ignoring case.
            string requestStatus = drpRequestStatus.Text;
            string requestoremail = txtRequestorEmail.Text;
            string requestor = lblRequestor.Text;
            // Convert.ToString gives an empty string for a missing entry. If nothing was captured
            // at bind time, any non-empty URL counts as changed and full validation runs.
            string origRequestURL = Convert.ToString(Properties["OrigRequestURL"]);
            string origRequestStatus = Convert.ToString(Properties["OrigRequestStatus"]);
            try
            {
                // Validation must pass before anything is saved. A failed check has already shown
                // its message.
                if (ValidateRequestData(sitename, description, siteurl, origRequestURL,
                                                   primaryUser, primaryUserEmail, secondaryUser,
                                                   RequestType, TemplateId, requestStatus, 
                                                   requestor, requestoremail))
                {
                    if (CPProvisioning.UpdateProvisionRequest(id, sitename, description, siteurl,
                                                                 primaryUser, primaryUserEmail,
                                                                 secondaryUser, RequestType,
                                                                 requestStatus, requestoremail))
                    {
                        // An email is sent only on a change into Rejected. For example, bound
                        // "requested" and saved "Rejected" sends one; bound "rejected" and saved
                        // "Rejected" sends none.
                        if (requestStatus.ToLower() == ProvisionStatus.Rejected.ToString().ToLower() &&
                            origRequestStatus.ToLower() != requestStatus.ToLower())
                        {
                            CPProvisioning.SendProvisioningEmail(sitename, CPUniqueKey,  siteurl,  requestoremail);
                        }
                            // The folder list is rebuilt before the grid, because a status change
                            // can move the request between folders.
                            RefreshFolderSelection();

                            grdRequest.Rebind();
                            UpdatePanel2.Update();
                    }
                    else
                    {
                        // Cancelling the command keeps the row in edit mode so the entries can be
                        // corrected.
                        e.Canceled = true;
                    }

                }
                else
                {
                    e.Canceled = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, saving or emailing are shown in pnlTemplates, and
                // the row stays in edit mode.
                MenuCommon.ShowMessage(this.pnlTemplates, "", "Unable to update Menu. Reason: " + ex.Message, this.UpdatePanel2, MsgImageType.Error);
                e.Canceled = true;
            }
        }

        protected void drpFolderFilter_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Stores both the folder value and its position so NeedDataSource and
            // RefreshFolderSelection use them on later postbacks.
            CurrentView=drpFolderFilter.SelectedItem.Value;
            CurrentIndex = drpFolderFilter.SelectedIndex;

            grdRequest.Rebind();
            UpdatePanel2.Update();
            // Refreshes both panels so the grid and its surrounding controls redraw together.
            updgrd.Update();

        }

        protected void grdRequest_InsertCommand(object source, GridCommandEventArgs e)
        {


        }

        protected string GetEditLink(string ProvisionTemplateId)
        {
            return null;
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
		{
			if (e.Argument != null)
			{
				// The argument is split on commas, and only the first token, trimmed, is read. For
				// example, "OK,12" gives "OK" and rebinds the grid. CANCEL or any other command
				// has no effect.
				List<string> values = new List<string>(e.Argument.Split(','));
				string cmd = values[0].Trim();
                switch (cmd)
                {
                    case "OK":
                        grdRequest.Rebind();
                        UpdatePanel2.Update();
                        break;
                    case "CANCEL":
                        break;
                    default:
                        break;
                }//end switch

            }
        }

        private List<string> ItemValues(string value)
        {
            // Splits on '|'. For example, "a||b" gives three items, the middle one empty.
            return new List<string>(value.Split('|'));
            
        }
    }
}
