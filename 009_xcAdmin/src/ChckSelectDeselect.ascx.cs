/*
 * A user control with Select All and Deselect All buttons that check or uncheck every checkbox the
 * hosting page has registered with it. Page_Load sets the button captions and tooltips from local
 * resources on every request. The host page supplies the checkboxes and an optional update panel
 * to refresh after a click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;

namespace xcAdmin
{
    public class ChckSelectDeselect : System.Web.UI.UserControl
    {
        /// <summary>
        /// Starts empty on each new control instance, so the host must add boxes on every request
        /// before the click handlers run; otherwise the buttons change nothing.
        /// </summary>
        [Browsable(false)]
        public List<xcCheckBox> AssociatedCheckboxes = new List<xcCheckBox>();
        [Browsable(false)]
        public UpdatePanel updPanel;

        protected xcPanel pnlAll;
        protected xcButton btnSelectAll;
        protected xcButton btnDeselectAll;

        [Browsable(false)]
        public xcPage xcPage
        {
            get { return (xcPage)Page; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            btnSelectAll.Text = base.GetLocalResourceObject("btnSelectAllResource1.Text").ToString();
            btnSelectAll.ToolTip = base.GetLocalResourceObject("btnSelectAllResource1.ToolTip").ToString();

            btnDeselectAll.Text = base.GetLocalResourceObject("btnDeselectAllResource1.Text").ToString();
            btnDeselectAll.ToolTip = base.GetLocalResourceObject("btnDeselectAllResource1.ToolTip").ToString();
        }

        protected void btnSelectAll_Click(object sender, EventArgs e)
        {
            LibCommon.CheckCheckboxes(true, AssociatedCheckboxes);
            // With no panel assigned there is no partial refresh, and changed boxes show only if a
            // refresh happens some other way.
            if (updPanel != null)
            {
                updPanel.Update();
            }
        }

        protected void btnDeselectAll_Click(object sender, EventArgs e)
        {
            LibCommon.CheckCheckboxes(false, AssociatedCheckboxes);
            if (updPanel != null)
            {
                updPanel.Update();
            }
        }

        public void AddAssociatedCheckBoxes(IEnumerable<xcCheckBox> boxes)
        {
            // Duplicates are not filtered; a box added twice is simply set twice with the same
            // value.
            this.AssociatedCheckboxes.AddRange(boxes);
        }
    }
}
