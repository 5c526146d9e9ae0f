namespace xcAdmin
{
    public partial class SensitiveDocumentActivity
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanelBase;
        protected global::Belvovan.Lib.xcLabel SelectionLabel;
        protected global::System.Web.UI.HtmlControls.HtmlImage selectionIcon;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor SelectionReference;
        protected global::Telerik.Web.UI.RadTileList RadTileList1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TileOneValue;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TileTwoValue;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TileThreeValue;
        protected global::System.Web.UI.WebControls.Literal lit;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TileFourValue;
        protected global::Belvovan.Lib.xcLabel Label1;
        protected global::Belvovan.Lib.xcDropDownList SeverityLevel;
        protected global::Belvovan.Lib.xcLabel LabelFromDate;
        protected global::Belvovan.Lib.xcDatePicker StartDatePicker;
        protected global::Belvovan.Lib.xcLabel LabelToDate;
        protected global::Belvovan.Lib.xcDatePicker EndDatePicker;
        protected global::Belvovan.Lib.xcButton RadButtonRefresh;
        protected global::Belvovan.Lib.xcDropDownList drpExportType;
        protected global::Belvovan.Lib.xcButton RadButtonExport;
        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected global::System.Web.UI.WebControls.MultiView MultiView1;
        protected global::System.Web.UI.WebControls.View ViewChart;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanel0;
        protected global::System.Web.UI.WebControls.HiddenField ChartDateFormatHiddenField;
        protected global::Telerik.Web.UI.RadHtmlChart LineChart;
        protected global::System.Web.UI.WebControls.View ViewFiles;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanel1;
        protected global::Belvovan.Lib.xcGrid RadGridFiles;
        protected global::System.Web.UI.WebControls.View ViewUsers;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanel2;
        protected global::Belvovan.Lib.xcGrid RadGridUsers;
        protected global::System.Web.UI.WebControls.View ViewActivity;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanel3;
        protected global::Belvovan.Lib.xcGrid RadGridActivity;

        public new global::xcAdmin.xcAdminAction Master
        {
            get
            {
                return ((global::xcAdmin.xcAdminAction)(base.Master));
            }
        }
    }
}
