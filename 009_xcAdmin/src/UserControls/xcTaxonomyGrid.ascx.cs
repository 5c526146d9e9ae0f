/*
 * Exposes the inner grid and, as each data row binds, copies this control's IsMulti onto that
 * row's "TaxonomyPicker" control, skipping rows that have none.
 */
using System;
using System.Web.UI;
using Belvovan.Lib;

namespace xcAdmin.UserControls
{
    public partial class xcTaxonomyGrid : System.Web.UI.UserControl
    {
        /// <summary>
        /// A plain auto-property, not kept in view state, so it has to be set before the grid binds
        /// on each request.
        /// </summary>
        public bool IsMulti
        {
            get; set;
        }

        public Belvovan.Lib.xcGrid Grid
        {
            get
            {
                return this.xcGrid1;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void xcGrid1_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            if (e.Item is Telerik.Web.UI.GridDataItem)
            {
                var myCtrl = (xcTaxonomyPicker)((Telerik.Web.UI.GridDataItem)e.Item).FindControl("TaxonomyPicker");
                if (myCtrl != null)
                {
                    myCtrl.IsMulti = IsMulti;
                }

            }
        }
    }
}
