namespace xcAdmin
{
    public partial class xcGovernanceAdmin
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel updHeader;
        protected global::System.Web.UI.WebControls.ImageButton ImageButton1;
        protected global::Belvovan.Lib.xcLabel lblAdminTitle;
        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected global::Telerik.Web.UI.RadPageView RadPageView1;
        protected global::Belvovan.Lib.xcGrid grdQuestions;
        protected global::System.Web.UI.UpdatePanel updShowControl;
        protected global::Belvovan.Lib.xcPanel pnlControl;
        protected global::System.Web.UI.WebControls.Literal ucName;
        protected global::System.Web.UI.WebControls.PlaceHolder ucPreview;
        protected global::Belvovan.Lib.xcButton btnClose;
        protected global::Telerik.Web.UI.RadPageView RadPageView2;
        protected global::Belvovan.Lib.xcGrid grdGovTypes;
        protected global::Telerik.Web.UI.RadPageView RadPageView3;
        protected global::Belvovan.Lib.xcListBox drpGovTypeFiler;
        protected global::Belvovan.Lib.xcGrid grdTypeQuestion;
        protected global::Telerik.Web.UI.RadPageView RadPageView4;
        protected global::Belvovan.Lib.xcGrid grdDataContract;
        protected global::Telerik.Web.UI.RadPageView RadPageView5;
        protected global::Belvovan.Lib.xcLabel lblXmlFile;
        protected global::Belvovan.Lib.xcDropDownList ddXmlFile;
        protected global::Belvovan.Lib.xcLabel lblField;
        protected global::Belvovan.Lib.xcTextBox txtField;
        protected global::Belvovan.Lib.xcLabel lblFillField;
        protected global::Belvovan.Lib.xcTextBox txtFillField;
        protected global::Belvovan.Lib.xcButton btnAddToList;
        protected global::Belvovan.Lib.xcLabel lblStatus;
        protected global::Telerik.Web.UI.RadFormDecorator RadFormDecorator1;
    }
}
