/*
 * Hosts the selection control in a frame and builds an action menu for the objects selected in it.
 * Objects arrive three ways: the "Add" query value on the first request, AJAX requests carrying
 * "AddNode(...)" arguments, and a "clear" request. Each time objects are added, the menu is
 * rebuilt from the type of the first selected node. Clicking a menu item emits client script that
 * calls functions on the parent window to open the chosen page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;


using Belvovan.Lib;
using Belvovan.CommonCore;

using Belvovan.AdminBridge;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Data;

using xcAdmin.Logic;

namespace xcAdmin
{
    public partial class xcSelection : xcPage
    {

        /// <summary>
        /// Stored in view state with a default of true, so it stays false across postbacks once
        /// LoadSelection has run.
        /// </summary>
        public bool FirstLoad
        {
            get { if (ViewState["FirstLoad"] == null)
                { ViewState["FirstLoad"] = true; }
                return (bool)ViewState["FirstLoad"]; }
            set { ViewState["FirstLoad"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Event wiring is not persisted, so the AfterLoad handler is attached again on every
            // request for the selection control to raise it.
            MenuCommon.PageLoad(this, false);

            Selection1.Mode = "VAACTION"; 
            Selection1.AfterLoad += new Selection1.AfterLoadDelegate(Selection1_AfterLoad);  
        }

        /// <summary>
        /// Runs after Page_Load and the child controls' load events, so Selection1 is fully loaded
        /// before objects are added to it.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            LoadSelection();
        }

        private void LoadSelection()
        {
            String sCacheID = "";
            String sReadFrom = "";
            if (FirstLoad)
            {
                // The value has the same shape as an AJAX argument. "AddNode(" is 8 characters, so
                // Substring(8, 3) of "AddNode(WEB..." gives "WEB", and of "AddNode(Sel..." gives
                // "Sel". The length check of 11 keeps the substring in range.
                sCacheID = Request.QueryString["Add"];

                // Check if type of nodes added is web or site or list and process accordingly
                if (sCacheID != null && sCacheID.Length >= 11)
                    sReadFrom = sCacheID.Substring(8, 3);
                // Cleared before the add is processed, so a later postback never adds the same
                // objects again.
                this.FirstLoad = false;

                if (Request.QueryString["Add"] != null)
                {
                    if (sReadFrom == "WEB" || sReadFrom == "SIT" || sReadFrom == "LIS")
                    {
                        this.Selection1.Add2SelectionFromReport(Request.QueryString["Add"]);
                    }
                    if (sReadFrom == "Sel")
                    {
                        this.Selection1.Add2SelectionFromCachedDataTable(this.SessionId, sCacheID);
                    }

                }
                CreateMenu();
                this.Selection1.TreeBuilder.Resize();
            }
        }

        /// <summary>
        /// Sets the grid height only on the first request; postbacks keep whatever height the grid
        /// already has.
        /// </summary>
        void Selection1_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
                Selection1.ChangeGridHeightOnLoad(250);
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // WEB, SITE and LIST arguments are read as report rows. The menu is rebuilt only when
            // the add call reports success.
            if (e.Argument.StartsWith("AddNode(WEB") || e.Argument.StartsWith("AddNode(SITE") || e.Argument.StartsWith("AddNode(LIST"))
            {
                if (this.Selection1.Add2SelectionFromReport(e.Argument))
                    CreateMenu();
            }
            else if (e.Argument.StartsWith("AddNode(Sel"))
            {
                // Unlike LoadSelection, the session id here comes from the "SessionId" query value
                // rather than the page's SessionId property.
                if(this.Selection1.Add2SelectionFromCachedDataTable(Request.QueryString["SessionId"], e.Argument))
                    CreateMenu();
            }
            else if (e.Argument == "clear")
            {
                // Empties the selection without rebuilding the menu, so the old menu items stay
                // until the next add.
                this.Selection1.ClearSelection();
            }
        }

        protected void SelectionMenu_ItemClick(object sender, RadMenuEventArgs e)
        {
            // With nothing selected, no script is registered and the menu stays as it is.
            if (this.Selection1.SelectionList.Count == 0)
                return;

            var item = e.Item;
            string path = item.Value;
            String clientScript = null;

            // An item marked JUSTONE may act on one selected object only. A larger selection gets
            // an alert instead of navigation, and clientScript being set then skips the open step below.
            if (path.IndexOf("JUSTONE=true") > -1)
            {
                // process justone=true
                if (this.Selection1.SelectionList.Count > 1)
                {
                    clientScript = "parent.radalert('" + xcAdminResources.SBMONO + "',0,0,'ControlPoint');";
                }
                else
                {
                    // path is passed by reference, so the single selected node and the tree's
                    // CPZone can rewrite the URL before the marker is removed.
                    MenuCommon.ProcessURL(ref path, this.Selection1.SelectionList[0],this, Selection1.TreeBuilder.trvTB.CPZone);
                }
                path = path.Replace("&JUSTONE=true", "");
            }

            if (clientScript == null)
            {
                // Whether the page opens in a new window is decided from the path alone.
                // AlwaysOpenPopUp, checked next, takes priority over it.
                bool isNewWindow = MenuCommon.OpenInANewWindow(false, null, path);

                // The path and item text go into a single-quoted JavaScript string, so both are
                // JavaScript-string encoded before they are placed in the emitted script.
                if (MenuCommon.AlwaysOpenPopUp(base.Request))
                    clientScript = "parent.OpenGivenURL('" + HttpUtility.JavaScriptStringEncode(path) + "',true);";
                else if (isNewWindow)
                    clientScript = "parent.OpenPageEx('" + HttpUtility.JavaScriptStringEncode(path.Replace(" ", "_")) + "','" + HttpUtility.JavaScriptStringEncode(item.Text.Replace(" ", "_")) + "', 750, 550, null, null, 'C');";
                else
                    clientScript = "parent.loadURL('" + HttpUtility.JavaScriptStringEncode(path) + "','" + HttpUtility.JavaScriptStringEncode(item.Text) + "'); ";

                // Every navigation also minimizes the selection panel in the parent. The alert
                // case does not.
                clientScript = clientScript + "parent.MinimizeSelection();";
            }

            // Registered under the key "run" on the menu control so that the script runs after the
            // partial postback, and updMenu is refreshed with it.
            ScriptManager.RegisterClientScriptBlock(SelectionMenu, SelectionMenu.GetType(), "run", clientScript, true); 
            updMenu.Update(); 
        }

        public void CreateMenu()
        {
            if (this.Selection1.SelectionList.Count == 0)
                return;

            this.SelectionMenu.Items.Clear();

            // The menu follows the first node's type only. A mixed selection gets the actions of
            // whichever type is first.
            string type = Selection1.SelectionList[0].type;

            TreeNavigation navLogic = new TreeNavigation(this);
            Dictionary<String, SortedDictionary<String, Dictionary<String, PTAction>>> typeActions = navLogic.getTypeActions();
            navLogic.CreateActionMenu(this.SelectionMenu, type, typeActions);

            // set quick search mode
            String sMode ="USERMGMNT";

            // Example: first node type "SITE" gives mode SITE, and "GROUP" gives USERMGMNTGROUP.
            // Any other node that isList() reports gives LIST, and everything else stays
            // USERMGMNT.
            if (type == "SITE")
                sMode = "SITE"; 
            else if (type == "GROUP")
                sMode = "USERMGMNTGROUP";
            else if (Selection1.SelectionList[0].isList())
                sMode = "LIST";

            // Both the quick search and the tree get the same mode, so searching and browsing stay
            // on one kind of object.
            this.Selection1.TreeBuilder.QuickSearch.SetMode(sMode);
            this.Selection1.TreeBuilder.trvTB.Mode = sMode;
            updMenu.Update();
        }
    }
}
