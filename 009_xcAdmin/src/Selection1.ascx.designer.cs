namespace xcAdmin
{
    public partial class Selection1
    {
        protected global::System.Web.UI.UpdatePanel updSelection;
        protected global::System.Web.UI.UpdatePanel updButtons1;
        protected global::System.Web.UI.UpdatePanel upTreeBuilder;
        protected global::Belvovan.Lib.xcPanel pnlSelection;
        protected global::Belvovan.Lib.xcGrid xcGrid1;
        protected global::Belvovan.Lib.xcPanel pnlButtons;
        protected global::System.Web.UI.WebControls.ImageButton btnPicker;
        protected global::Belvovan.Lib.xcButton btnShowPicker;
        protected global::Belvovan.Lib.xcButton btnSaveSelection;
        protected global::Belvovan.Lib.xcButton btnSelectSelection;
        protected global::Belvovan.Lib.xcButton btnDownload;
        protected global::Belvovan.Lib.xcButton btnUpload;
        protected global::Belvovan.Lib.xcPanel pnlPicker;
        protected global::xcAdmin.TreeBuilder TreeBuilderMaster;
        protected global::Belvovan.Lib.xcPanel pnlUpload;
        protected global::Belvovan.Lib.xcLabel lblHeader;
        protected global::xcAdmin.Uploader upload;
        protected global::Belvovan.Lib.xcCheckBox chckReplace;
        protected global::Belvovan.Lib.xcPanel pnlSaveSelection;
        protected global::Belvovan.Lib.xcLabel lblSelectName;
        protected global::Belvovan.Lib.xcTextBox txtSaveCurrentSelection;
        protected global::Belvovan.Lib.xcLabel lblSelectDescription;
        protected global::Belvovan.Lib.xcTextBox txtCurrentSelectionDescription;
        protected global::Belvovan.Lib.xcLabel lblSelectionScope;
        protected global::Belvovan.Lib.xcRadioButton rbPublic;
        protected global::Belvovan.Lib.xcRadioButton rbPrivate;
        protected global::Belvovan.Lib.xcPanel pnlSelectSelection;
        protected global::Belvovan.Lib.xcCheckBox chkReplaceSS;
        protected global::Belvovan.Lib.xcGrid grdReusableSelections;
        protected global::Belvovan.Lib.xcButton btnApply;
        protected global::Belvovan.Lib.xcButton btnCancel;
    }
}
