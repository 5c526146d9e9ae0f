/*
 * Shows the properties of one object that the query string identifies by type, guid, site guid,
 * farm id and group id. On first load, Page_Load reads those values through GetTypeGuidEtc and
 * resolves the object with SPAccessA.getObjectByTypeGuid. It then turns the object into a DataView
 * of name/value rows for the grid and fills the title, the column headers and the type, name and
 * URL labels. The object is disposed in a finally block once rendering data has been taken from
 * it. The totals button reads the same query values again to compute user counts on demand.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.ServiceModel;
using Belvovan;
using Belvovan.Lib;
using galsaRio.Logic;
using System.Diagnostics;
using Belvovan.Core.Logic.Operations;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;

namespace xcAdmin
{
    public partial class xcObjProperties : xcPage
    {

        #region Main Code


        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this);
            object selectedObj = null;
            try
            {
                ObjProperties op = new ObjProperties();

                if (!IsPostBack)
                {
                    string ot = null, g = null, sig = null, farm = null;
					// Int32.TryParse below always overwrites this, writing 0 when groupid is
					// missing or not numeric, so the lookup then receives 0.
					int groupid = int.MinValue;
					try
					{
						// The four refs receive the type, guid, siteguid and farmid query values,
						// and the returned raw groupid string is parsed here.
						Int32.TryParse(GetTypeGuidEtc(ref ot, ref g, ref sig, ref farm), out groupid);

						selectedObj = Belvovan.SPAccessAdmin.SPAccessA.getObjectByTypeGuid(ot, g, sig, groupid, null, farm);
					}
					catch (Exception ex)
					{
						// Any lookup failure is handed to CoreCommon.ThrowNotFoundException, and
						// selectedObj stays null.
						CoreCommon.ThrowNotFoundException(ex);
					}

                    // When no object was resolved, the page renders with an empty grid and blank
                    // labels.
                    if (selectedObj != null)
                    {
                        // If the type has no mapped name, the grid is skipped, but the labels are
                        // still set, with a null sptype passed on.
                        string strObjType = op.GetSPObjectTypeStr(ot);
                        if (strObjType != null)
                        {
                            DataView ObjDataView = op.GetTypeData(strObjType, selectedObj);
                            ShowProperties(ObjDataView);
                        }

                        SetWindowTitle();
                        ShowObjParams(selectedObj, strObjType, ot);
                        SetGridColumnHeaders();
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is traced at Info level under the properties switch before it is
                // rethrown.
                LoggingUtil.WriteTrace(TraceLevel.Info, "xcObjProperties.Page_Load failure: " + ex.Message, ObjProperties.SPObjectPropertiesSwitch);
                throw ex;
            }
            finally
            {
                // On postbacks selectedObj stays null, so only a first-load lookup is ever
                // disposed here.
                IDisposable disp = selectedObj as IDisposable;
                if (selectedObj != null && disp != null)
                    disp.Dispose();
            }
        }



        /// <summary>
        /// Each value is null when its query key is absent; groupid is returned unparsed so each
        /// caller picks its own fallback.
        /// </summary>
        private string GetTypeGuidEtc(ref string type, ref string guid, ref string siteguid, ref string farm)
        {
            type = Request.QueryString["type"];
            guid = Request.QueryString["guid"];
            siteguid = Request.QueryString["siteguid"];
            farm = Request.QueryString["farmid"];
            var groupid = Request.QueryString["groupid"];

            return groupid;
        }


        private void ShowProperties(DataView ObjDataView)
        {
            this.grdObjProperties.DataSource = ObjDataView;
            this.grdObjProperties.DataBind();

        }


        protected void grdObjProperties_ItemDataBound(object sender, GridItemEventArgs e)
        {
        }
        /// <summary>
        /// Only the name and value columns share the width (55% and 45%); every other rendered
        /// column is collapsed to zero width.
        /// </summary>
        protected void grdObjProperties_PreRender(object sender, EventArgs e)
        {

            foreach (GridColumn column in this.grdObjProperties.MasterTableView.RenderColumns)
            {
                if (column.UniqueName == "PropertyNameCol")
                {
                    column.HeaderStyle.Width = Unit.Percentage(55);
                    column.ItemStyle.Width = Unit.Percentage(55);
                }
                else if (column.UniqueName == "PropertyValueCol")
                {
                    column.HeaderStyle.Width = Unit.Percentage(45);
                    column.ItemStyle.Width = Unit.Percentage(45);
                }
                else
                {
                    column.HeaderStyle.Width = Unit.Percentage(0);
                    column.ItemStyle.Width = Unit.Percentage(0);
                }

            }

        }
        private void ShowObjParams(object SelectedObj, string sptype, string xctype)
        {

            // With no zone parameter this stays the enum's zero value; a non-numeric zone makes
            // Convert.ToInt32 throw.
            CPURLZone zone = default(CPURLZone);
            if (Request.QueryString["zone"] != null)
                zone = (CPURLZone)Convert.ToInt32(Request.QueryString["zone"]);
            // The type label shows the raw query type (xctype), while the URL below uses the
            // mapped sptype.
            lblObjType.Text = ObjProperties.GetResourceStr("ObjType") + ":&nbsp;&nbsp;&nbsp;" + ObjProperties.GetStrValue(xctype);
            lblObjName.Text = ObjProperties.GetResourceStr("ObjName") + ":&nbsp;&nbsp;&nbsp;" + ObjProperties.GetObjName(SelectedObj);
            lblObjURL.Text = ObjProperties.GetResourceStr("ObjURL") + ":&nbsp;&nbsp;&nbsp;" + ObjProperties.GetStringURL(SelectedObj, sptype, zone);
        }
        private void SetGridColumnHeaders()
        {
            // The foreach casts every column to GridBoundColumn, so a column of any other type
            // would throw InvalidCastException.
            foreach (GridBoundColumn column in this.grdObjProperties.Columns)
            {
                if (column.DataField == "PropertyName")
                {
                    column.HeaderText = ObjProperties.GetResourceStr("ColPropertyName");
                }
                if (column.DataField == "PropertyValue")
                {
                    column.HeaderText = ObjProperties.GetResourceStr("ColPropertyValue");
                }
            }
        }
        private void SetWindowTitle()
        {
            this.Title1.Text = ObjProperties.GetResourceStr("WinTitle");
        }
        protected void xcBtnTotals_Click(object sender, EventArgs e)
        {
            var type = "";
            var guid = "";
            var cguid = "";
            var farm = "";
            int groupId = -1;
            var lblU = Belvovan.CommonCore.xcAdminResources.TotalUserPermissions;
            var lblA = Belvovan.CommonCore.xcAdminResources.TotalUserActivity;

            try
            {
                // If groupid does not parse, TryParse replaces the -1 with 0.
                Int32.TryParse(GetTypeGuidEtc(ref type, ref guid, ref cguid, ref farm), out groupId);
                int Totalusers, ActiveUsers;

                galsaRio.Reports.ReportsCommon.CalculateUsersTotal(type, guid, cguid, groupId,out Totalusers, out ActiveUsers, null);

                // When discovery is disabled, the RequiresDiscovery note is appended in
                // parentheses, e.g. label, a space, then 12(note).
                lblTotals.Text = lblU + " " + Totalusers + (CoreCommon.isDiscoveryEnabled ? "" : "(" + Belvovan.CommonCore.xcAdminResources.RequiresDiscovery + ")");
                lblActivity.Text = lblA + " " + ActiveUsers;
            }
            catch (Exception ex)
            {
                // On failure the error text replaces the totals, and the activity line is blanked
                // so no stale count remains.
                lblTotals.Text = Belvovan.CommonCore.xcAdminResources.TotalsUserError;
                lblActivity.Text = "";

                var msg = "xcBtnTotals_Click Exception: type=" + type.ToString() + "; guid=" + guid + "; siteguid=" + cguid.ToString() + "; Error=" + ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Info, msg, Traverse.TraverseTimingSwitch);
            }


        }
        #endregion

    }
}
