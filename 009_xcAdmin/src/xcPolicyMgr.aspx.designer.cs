namespace xcAdmin
{
    public partial class xcPolicyMgr
    {
        protected global::System.Web.UI.UpdatePanel updMain1;
        protected global::System.Web.UI.UpdatePanel updMain;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Belvovan.Lib.xcLabel xclblPolicyNameContains;
        protected global::Belvovan.Lib.xcTextBox txtPolicyName;
        protected global::Belvovan.Lib.xcLabel xcLblRules;
        protected global::Belvovan.Lib.xcDropDownList ddlRules;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected global::Belvovan.Lib.xcLabel lblPOwner;
        protected global::xcAdmin.PeopleEditorControl OwnerPicker;
        protected global::Belvovan.Lib.xcButton btnSelectAll;
        protected global::Belvovan.Lib.xcButton btnRefresh;
        protected global::Belvovan.Lib.xcButton btnDeleteSelected;
        protected global::Belvovan.Lib.xcCheckBox cbActiveOnly;
        protected global::Belvovan.Lib.xcButton btnRgSelected;
        protected global::Belvovan.Lib.xcButton btnRgAll;
        protected global::System.Web.UI.WebControls.ImageButton btnInfoRegister;
        protected global::Belvovan.Lib.xcGrid grdPolicyList;
    }
}
