namespace xcAdmin
{
    public partial class xcStorageMaintenance
    {
        protected global::Belvovan.Lib.xcLabel lblTitle;

        protected global::System.Web.UI.WebControls.Label WarningLabel;

        protected global::System.Web.UI.WebControls.Label lblFarm;

        protected global::Belvovan.Lib.xcDropDownList ddFarms;

        protected global::System.Web.UI.WebControls.Label lblMonths;

        protected global::System.Web.UI.WebControls.TextBox txtMonths;
    }
}
