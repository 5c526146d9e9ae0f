namespace xcAdmin
{
    public partial class SetAudit
    {
        protected global::System.Web.UI.UpdatePanel updAuditOptions;
        protected global::System.Web.UI.UpdatePanel updAudit;
        protected global::Belvovan.Lib.xcRadioButton rbNoAuditSet;
        protected global::Belvovan.Lib.xcRadioButton rbDisableAudit;
        protected global::Belvovan.Lib.xcRadioButton rbEnableAudit;
        protected global::Belvovan.Lib.xcPanel pnlEnableOption;
        protected global::Belvovan.Lib.xcRadioButton rbReset;
        protected global::Belvovan.Lib.xcRadioButton rbAdd;
        protected global::xcAdmin.ChckSelectDeselect checkAudit1;
        protected global::Belvovan.Lib.xcLabel lblSites;
        protected global::Belvovan.Lib.xcLabel lblItems;
        protected global::Belvovan.Lib.xcLabel lblWorkflow;
        protected global::System.Web.UI.WebControls.Label lblSiteCollectionsOnly;
        protected global::Belvovan.Lib.xcCheckBox chckEditU;
        protected global::Belvovan.Lib.xcCheckBox chckEditI;
        protected global::Belvovan.Lib.xcCheckBox chckSearch;
        protected global::Belvovan.Lib.xcCheckBox chckCheckInOut;
        protected global::Belvovan.Lib.xcCheckBox chckEditS;
        protected global::Belvovan.Lib.xcCheckBox chckCopyMove;
        protected global::Belvovan.Lib.xcCheckBox chckDeleteChild;
        protected global::Belvovan.Lib.xcCheckBox chckDeleteRestore;
        protected global::System.Web.UI.WebControls.Label lblAllSharepointObjects;
        protected global::Belvovan.Lib.xcCheckBox chckView;
        protected global::Belvovan.Lib.xcCheckBox chckWF;
    }
}
