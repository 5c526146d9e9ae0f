namespace xcAdmin
{
    public partial class cpSearchTermsMaint
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel updTemplateMgr;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::Belvovan.Lib.xcMultiView mvComplianceTerms;
        protected global::Belvovan.Lib.xcView vwTermGrid;
        protected global::Belvovan.Lib.xcPanel pnlTerms;
        protected global::System.Web.UI.UpdatePanel updgrd;
        protected global::Belvovan.Lib.xcGrid grdSearchTerms;
        protected global::Belvovan.Lib.xcView vwTermEdit;
        protected global::System.Web.UI.UpdatePanel updEdit;
        protected global::Belvovan.Lib.xcLabel lblAction;
        protected global::Belvovan.Lib.xcButton btnOK;
        protected global::Belvovan.Lib.xcButton btnCancel;
        protected global::Belvovan.Lib.xcLabel lblTermTitle;
        protected global::Belvovan.Lib.xcTextBox txtTermName;
        protected global::Belvovan.Lib.xcLabel lblDescription;
        protected global::Belvovan.Lib.xcTextBox txtDescription;
        protected global::Belvovan.Lib.xcLabel lblRegExName;
        protected global::Belvovan.Lib.xcTextBox txtRegexName;
        protected global::Belvovan.Lib.xcLabel lblRegex;
        protected global::Belvovan.Lib.xcTextBox txtRegex;
        protected global::Belvovan.Lib.xcCheckBox chkPublic;
        protected global::Belvovan.Lib.xcLabel lblSampleText;
        protected global::Belvovan.Lib.xcTextBox txtSampleText;
        protected global::Belvovan.Lib.xcButton btnTest;
    }
}
