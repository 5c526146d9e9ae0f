namespace xcAdmin.UserControls
{
    public partial class ScanDetails
    {
        public Belvovan.Lib.xcLabel txtScanName;
        public Belvovan.Lib.xcLabel txtScanDescription;
        public Belvovan.Lib.xcLabel txtPassed;
        public Belvovan.Lib.xcLabel txtClassify;
        public Belvovan.Lib.xcLabel txtSevere;
        public Belvovan.Lib.xcLabel txtModerate;
        public Belvovan.Lib.xcLabel txtMild;
        public Belvovan.Lib.xcLabel txtDuration;
        public Belvovan.Lib.xcLabel txtAvgTime;
        public Belvovan.Lib.xcLabel txtScanDate;
        public Belvovan.Lib.xcLabel txtSubmitted;
        public Belvovan.Lib.xcLabel txtIntercepted;
        public Telerik.Web.UI.RadHtmlChart PieChart1;
        public Belvovan.Lib.xcLabel XcLabel4;
        public Belvovan.Lib.xcLabel XcLabel5;
        public Belvovan.Lib.xcLabel XcLabel6;
        public Belvovan.Lib.xcLabel XcLabel7;
        public Belvovan.Lib.xcLabel XcLabel8;
        public Belvovan.Lib.xcLabel XcLabel10;
        public Belvovan.Lib.xcLabel XcLabel14;
        public Belvovan.Lib.xcLabel XcLabel13;
        public Belvovan.Lib.xcLabel XcLabel3;
        public Belvovan.Lib.xcLabel XcLabel2;
        public Belvovan.Lib.xcLabel XcLabel1;
        public Belvovan.Lib.xcLabel XcLabel9;
        public Belvovan.Lib.xcLabel XcLabel12;
        public Belvovan.Lib.xcLabel XcLabel11;
        public Belvovan.Lib.xcButton btnManageQuarantine;
        public Belvovan.Lib.xcButton btnDetailReport;
        public Belvovan.Lib.xcButton btnComplianceActions;
        public Belvovan.Lib.xcDropDownList RulesNamesDropDown;
        protected System.Web.UI.UpdatePanel upd1;
        protected Belvovan.Lib.xcPanel XcPanel2;
        protected Belvovan.Lib.xcPanel XcPanel1;
        protected Belvovan.Lib.xcLabel XcLabel17;
        protected Belvovan.Lib.xcLabel XcLabel18;
        protected Belvovan.Lib.xcLabel XcLabel16;
        protected Belvovan.Lib.xcLabel XcLabel15;
        protected Belvovan.Lib.xcButton btnComplianceActions2;
        protected Belvovan.Lib.xcPanel XcPanel4;
        protected Belvovan.Lib.xcPanel XcPanel3;
        protected Belvovan.Lib.xcLabel lblJobName;
        protected Belvovan.Lib.xcLabel lblJobDescription;
        protected Belvovan.Lib.xcLabel lblFileName;
    }
}
