/*
 * Runs a page for managing custom site templates, shown in a grid that reloads its rows from the
 * template list on every data request. On first load it makes a per-page cache key and keeps it in
 * ViewState for postbacks and in an HttpOnly cookie for the static web method, which has no page
 * instance. The "AddSite" command passes that key as CID to a browse page. On a later postback,
 * InitializeChildParameters reads the XML cached under the same key, checks it, records the new
 * template, removes the entry and rebinds the grid. Other grid commands delete templates, toggle
 * content inclusion or attach an uploaded solution file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.XPath;

namespace xcAdmin
{
    using Microsoft.SharePoint.WebControls;
    using galsaRio.Logic;
    using System.Web;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPAccessCore;
    using Telerik.Web.UI;
    using Belvovan.Lib;
    using Belvovan.Core.OuterModel.CommonProcessing;
    using Belvovan.OuterModel.Operations;
    using xcAdmin.Logic;

    public class xcProvisionTemplate : xcPage
    {
        private const string xcAdminConn = "xcAdmin";
        /// <summary>
        /// This page's own key, set on its first load; postbacks read it back from ViewState.
        /// </summary>
        public string cacheID;

        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updTemplateMgr;
        protected UpdateProgress UpdateProgress1;
        protected xcPanel pnlTemplates;
        protected UpdatePanel updgrd;
        protected xcGrid grdCustTemp;

        #region Properties
        /// <summary>
        /// Casts the page's master to xcAdminAction; a page hosted in a different master would
        /// throw InvalidCastException here.
        /// </summary>
        public xcAdminAction Master { get { return (xcAdminAction)this.Page.Master; } }

        public string useMVC
        {
            get
            {
                // Gives "true" or "false" in lower case rather than .NET's "True"/"False".
                return CoreCommon.isMVC.ToString().ToLower();
            }
        }
        #endregion

        #region Local Event Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            // Setup, key creation and cookie writing run only on the first request; postbacks
            // reuse the key kept in ViewState.
            if (!Page.IsPostBack)
            {
                // initialize the page - this is only done once
                xcAdmin.Logic.MenuCommon.PageLoad(this, false);
                Title = Belvovan.CommonCore.xcAdminResources.ProvisionTemplateManagerResource;
                Master.SetTitle(Title);
                // A Guid with its hyphens removed gives 32 hex characters, so each page instance
                // gets its own cache slot.
                cacheID = Guid.NewGuid().ToString().Replace("-", "");
                ViewState["xcProvTplCacheID"] = cacheID;
                Response.Cookies.Add(new HttpCookie("xcProvTplCacheID", cacheID) { HttpOnly = true });
                Master.SetHelp(Resources.Help.xcProvisionTemplate);
            }
            // Sits outside the IsPostBack check, so the progress template is assigned on every
            // request, postbacks included.
            this.UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + Belvovan.CommonCore.xcAdminResources.Processing + " </div>");
        }

        [WebMethodAttribute()]
        public static string ChildPageParameters()
        {
            // Called from the client as a page method, so the key comes from the cookie set in
            // Page_Load rather than from ViewState.
            string userCacheID = MenuCommon.RequestCookieValue("xcProvTplCacheID");
            // Returns the cached value as a string, or an empty string when nothing is cached
            // under the key.
            if (HttpContext.Current.Cache[userCacheID] != null)
                return HttpContext.Current.Cache[userCacheID].ToString();
            else
                return "";
        }

        protected void InitializeChildParameters(object sender, EventArgs e)
        {
            // Uses the key stored in ViewState, which is the same value the cookie carries; with
            // no cache entry under it the handler does nothing.
            string pageCacheID = Convert.ToString(ViewState["xcProvTplCacheID"]);
            if (Page.Cache[pageCacheID] != null)
            {
                xcTemplateSiteParams retparams = null;
                string returnvalue = CoreCommon.xc2string(Page.Cache[pageCacheID]);
                // XML that fails to deserialize is treated like missing parameters: no template is
                // created, but the cache entry is still removed and the grid still rebound.
                try
                {
                    retparams = CoreCommon.DeserializeXMLToObject<xcTemplateSiteParams>(returnvalue);
                }
                catch
                {
                    retparams = null;
                }
                if (retparams != null)
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        // Checks run in order: web publishing first, then whether the site name
                        // already exists. The first non-empty error ends the chain and is shown as
                        // an alert, and the list item is created only when both checks return
                        // empty.
                        string sErr = ProvisionActions.isWebPublishingEnabled(retparams.sSiteGuid, retparams.sWebGuid);
                        if (String.IsNullOrEmpty(sErr))
                            sErr = ProvisionActions.CheckCustomSiteExists(retparams.sWebName);

                        if (String.IsNullOrEmpty(sErr))
                            ProvisionActions.CreateConfigCustomTemplateListItem(retparams.sWebName, retparams.sSiteGuid, retparams.sWebGuid, retparams.sSiteUrl, retparams.sExpVersion);
                        else
                            this.AlertMsgs.Add(sErr);

                    });
                }
                // Removing the entry keeps a later postback from processing the same parameters a
                // second time.
                this.Cache.Remove(pageCacheID);
                this.grdCustTemp.Rebind();
                updgrd.Update();
            }
        }

        protected DataTable LoadCustomTemplates()
        {
            return galsaRio.Logic.ProvisionActions.GetCustomWebTemplatesFromList(true);
        }

        protected void grdCustTemp_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridCommandItem)
            {
            }
        }
        #region grd_LicenseManager

        protected void grdCustTemp_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // The grid raises this whenever it needs rows, so sorting and paging always read the
            // current list contents.
            grdCustTemp.DataSource = LoadCustomTemplates();
        }

        protected void grdCustTemp_SortCommand(object source, GridSortCommandEventArgs e)
        {
            this.updTemplateMgr.Update();
        }

        protected void grdCustTemp_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            // The grid panel is refreshed first, then sizes below 1, such as 0, are cancelled and
            // the grid keeps its old page size.
            updgrd.Update();
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
                return;
            }
        }

        protected void grdCustTemp_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            updgrd.Update();
        }
        #endregion

        protected void grdCustTemp_ItemCommand(object source, GridCommandEventArgs e)
        {
            // An expired session cancels every command, including the built-in grid ones, and
            // shows the timeout message instead.
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(pnlTemplates, Belvovan.CommonCore.xcAdminResources.SessionTimedOut, updgrd);
                e.Canceled = true;
                return;
            }
            switch (e.CommandName)
            {
                // Filter, built-in delete and export commands get no custom handling here.
                case RadGrid.FilterCommandName:
                    break;
                case RadGrid.DeleteSelectedCommandName:
                case RadGrid.ExportToCsvCommandName:
                case RadGrid.ExportToExcelCommandName:
                    break;
                case "DeleteSelectedTemplate":
                case "IncludeContent":
                    if (grdCustTemp.SelectedItems.Count > 0)
                    {
                        // Template names are read from the "DataValueField" cell of each selected
                        // row into a list before any action, and the same command is then applied
                        // to each name.
                        foreach (string TemplateName in grdCustTemp.SelectedItems.Cast<GridDataItem>().Select(row => ((GridEditableItem)row)["DataValueField"].Text).ToList())
                        {
                            if (e.CommandName == "DeleteSelectedTemplate")
                                ProvisionActions.DeleteCustomTemplate(TemplateName);
                            else
                                ProvisionActions.ToggleIncludeContent(TemplateName);
                        }

                        // The grid is rebound and the panel refreshed only when at least one row
                        // was selected.
                        this.grdCustTemp.Rebind();
                        updTemplateMgr.Update();
                    }

                    break;
                case RadGrid.EditCommandName:
                    {
                        e.Item.Edit = true;
                        updTemplateMgr.Update();
                    }
                    break;
                case
                    RadGrid.InitInsertCommandName: break;
                case "AddSite":
                    {
                        xcSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            string action = "picktemplate";
                            // Each @-placeholder is replaced below; GP is left empty and CID
                            // carries this page's cache key, the key InitializeChildParameters and
                            // ChildPageParameters later read.
                            const string str = "Confirm('@url?Action=@action&SSURL=@ssurl&CID=@cacheID&FarmID=@farmid&farmURL=@farmurl&GP=');";
                            string farmUrl = CoreCommon.GetHomeFarmUrl();
                            string ssUrl = CoreCommon.GetHomeFarmUrl();
                            // The site URL is trimmed, lower-cased and stripped of trailing
                            // slashes before the layouts path and "xcBrowse.aspx" are added, which
                            // keeps a single slash at the join.
                            string baseurl = SPAccessA.GetCurrentSite().Url.ToLower().Trim().TrimEnd(new char[1] { '/' }) + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
                            string strScript = str.Replace("@url", baseurl).Replace("@action", action).Replace("@ssurl", ssUrl).Replace("@cacheID", Convert.ToString(ViewState["xcProvTplCacheID"])).Replace("@farmid", SPAccessC.GetFarmId().ToString()).Replace("@farmurl", farmUrl);
                            // The script is registered on pnlTemplates, and the update panel is
                            // refreshed so the script runs in the browser after the partial
                            // postback.
                            ScriptManager.RegisterStartupScript(pnlTemplates, typeof(xcPanel), "launchScript1", strScript, true);
                            updTemplateMgr.Update();
                        });

                        break;
                    }


            }
        }

        protected void grdCustTemp_UpdateCommand(object source, GridCommandEventArgs e)
        {
            var currentItem = e.Item as GridEditableItem;
            // The template name comes from the edited row's data key, not from its cell text.
            var hashItem = currentItem.OwnerTableView.DataKeyValues[e.Item.ItemIndex];
            string WebTempName = hashItem["DataValueField"].ToString();
            var awesomeControl = e.Item.FindControl("_awesomeControl") as Uploader;

            // The solution is attached only when the uploader has both a file name and file bytes;
            // otherwise the update saves nothing.
            if (!string.IsNullOrEmpty(awesomeControl.FileName))
            {
                string fileName = awesomeControl.FileName;
                if (awesomeControl.FileBytes != null)
                {
                    byte[] fileBytes = (byte[])awesomeControl.FileBytes;
                    ProvisionActions.AttachSolutionToTemplate(WebTempName, fileName, fileBytes);
                }
            }
        }
        #endregion
    }
}
