namespace xcAdmin {
    
    
    public partial class cpSubmitPIIAnalysis {
        
        /// <summary>
        /// txtScanName control.
        /// </summary>
        protected global::Belvovan.Lib.xcTextBox txtScanName;
        
        /// <summary>
        /// txtScanDescription control.
        /// </summary>
        protected global::Belvovan.Lib.xcTextBox txtScanDescription;
        
        /// <summary>
        /// chckResubmit control.
        /// </summary>
        protected global::Belvovan.Lib.xcCheckBox chckResubmit;
        
        /// <summary>
        /// lstFileFormat control.
        /// </summary>
        protected global::Belvovan.Lib.xcListBox lstFileFormat;
        
        /// <summary>
        /// grdAnalysis control.
        /// </summary>
        protected global::Belvovan.Lib.xcGrid grdAnalysis;
        
        /// <summary>
        /// btnCPPolicy control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnCPPolicy;
        
        /// <summary>
        /// chckAttachments control.
        /// </summary>
        protected global::Belvovan.Lib.xcCheckBox chckAttachments;
        
        /// <summary>
        /// controller field.
        /// </summary>
        protected global::cpPresenter.Presenter.cpSubmitPIIAnalysisController controller;
        
        /// <summary>
        /// lblScanContent control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblScanContent;
        
        /// <summary>
        /// lblsubmissionName control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblsubmissionName;
        
        /// <summary>
        /// UpdatePanelA control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdatePanelA;
        
        /// <summary>
        /// lblScanDescription control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblScanDescription;
        
        /// <summary>
        /// lblSelectProfile control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblSelectProfile;
        
        /// <summary>
        /// drpProfileValue control.
        /// </summary>
        protected global::Belvovan.Lib.xcDropDownList drpProfileValue;
        
        /// <summary>
        /// pnlTempLicense control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlTempLicense;
        
        /// <summary>
        /// lblTempLicense control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblTempLicense;
        
        /// <summary>
        /// lblCPPolicy control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblCPPolicy;
        
        /// <summary>
        /// UpdatePanelPolicy control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdatePanelPolicy;
        
        /// <summary>
        /// lblFileFormat control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblFileFormat;
        
        /// <summary>
        /// updGridPanel control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel updGridPanel;
        
        /// <summary>
        /// lblNextScan control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblNextScan;
        
        /// <summary>
        /// lblNextScanDate control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel lblNextScanDate;
    }
}
