namespace xcAdmin
{
    public partial class xcObjProperties
    {
        protected global::System.Web.UI.WebControls.Literal Title1;

        protected global::System.Web.UI.WebControls.Label lblObjType;

        protected global::System.Web.UI.WebControls.Label lblObjName;

        protected global::System.Web.UI.WebControls.Label lblObjURL;

        protected global::Telerik.Web.UI.RadGrid grdObjProperties;

        protected global::System.Web.UI.WebControls.Button xcBtnTotals;

        protected global::System.Web.UI.WebControls.Label lblTotals;

        protected global::System.Web.UI.WebControls.Label lblActivity;
    }
}
