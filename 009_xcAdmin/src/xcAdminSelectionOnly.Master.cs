/*
 * Master page for pages that need only a node selection panel. It exposes the Selection1 control
 * found inside the "itemSelectionBody" item of the rpbAll panel bar, together with that control's
 * tree builder and picker panel. It also offers helpers to find or retitle panel items and to
 * refresh the update panel. Content pages share state with it through the xcPage Properties
 * dictionary, from which getSelection reads the current node list. Each load wires Selection1's
 * picker buttons, so that panel item must exist by then.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.Lib;
using Belvovan.CommonCore;
using xcAdmin.Logic;
using Telerik.Web.UI;
using System.Collections.Generic;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using cpPresenter;

namespace xcAdmin
{
    public class xcAdminSelectionOnly : System.Web.UI.MasterPage
    {
        /// <summary>
        /// The lookup runs on every access and returns null when the panel bar has no
        /// "itemSelectionBody" item. TreeBuilderMaster, pnlPicker and Page_Load use the result
        /// directly, so they need that item to be present.
        /// </summary>
        public Selection1 Selection
        {
            get
            {
                RadPanelItem item = rpbAll.FindItemByValue("itemSelectionBody");
                if (item != null)
                    return (Selection1)item.FindControl("Selection1");
                else
                    return null;
            }
        }
        public TreeBuilder TreeBuilderMaster { get { return Selection.TreeBuilder; } }
        public xcPanel pnlPicker { get { return Selection.pnlPicker1; } }

        /// <summary>
        /// The cast ties this master to pages deriving from xcPage; any other page raises
        /// InvalidCastException here and in Properties.
        /// </summary>
        public xcPage xcPageMaster { get { return (xcPage)Page; } }
        protected UpdatePanel UpdatePanel1;
        protected ScriptManager ScriptManager;
        protected RadPanelBar rpbAll;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;

        public PropertyDict Properties { //use the page's properties dictionary for shared access
            get { return ((xcPage)Page).Properties; }
        }

        public RadPanelBar panelBar
        {
            get { return rpbAll; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.GetServerTimeOut(Page);

            if (!IsPostBack)
                ((xcPage)Page).IE8Compatible(SPVersion.Version); //set IE8 compatibility mode if supported by version!
            
            // Added on every request, so the picker button events still reach this master on
            // postbacks.
            Selection.btnApplyPicker.Click += new EventHandler(btnApplyCancelPicker_Click);
            Selection.btnCancelPicker.Click += new EventHandler(btnApplyCancelPicker_Click);
            Selection.lnkPicker.Click += new ImageClickEventHandler(lnkPicker_Click);
        }

        private void lnkPicker_Click(object sender, ImageClickEventArgs e)
        {

        }

        private void btnApplyCancelPicker_Click(object sender, EventArgs e)
        {

        }
        
        public void updP1() { UpdatePanel1.Update(); }

        public RadPanelItem getPanel(String panelName)
        {
            return rpbAll.FindItemByValue(panelName);
        }

        /// <summary>
        /// An unknown panel name leaves all text unchanged, but the update panel is refreshed
        /// either way.
        /// </summary>
        public void setPanelText(String panelName, String text)
        {
            RadPanelItem panel = rpbAll.FindItemByValue(panelName);
            if (panel != null)
                panel.Text = text;
            UpdatePanel1.Update();
        }

        public void SetTitle(String title)
        {
        }

        public void UpdatePickerVisuals()
        {
            // Refreshes the "upTreeBuilder" update panel inside the selection body item, so picker
            // changes reach the client on partial postbacks.
            MenuCommon.UpdateUPanel(rpbAll, "itemSelectionBody", "upTreeBuilder");
        }

        /// <summary>
        /// Returns the current node selection of the page, or an empty list if there is none
        /// </summary>
        public List<PTTreeNode> getSelection() { 
            // The cast assumes the value stored under the selection key is a List<PTTreeNode>; any
            // other stored type throws InvalidCastException.
            List<PTTreeNode> nodeSelection = (List<PTTreeNode>)((xcPage)Page).Properties[cpPresenter.Presenter.SelectionCtrlr.NodeSelection];
            if (nodeSelection == null)
                nodeSelection = new List<PTTreeNode>();
            return nodeSelection;
        }
    }


}
