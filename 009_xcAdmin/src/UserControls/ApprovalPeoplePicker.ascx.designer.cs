namespace xcAdmin.UserControls {
    
    
    public partial class ApprovalPeoplePicker {
        
        /// <summary>
        /// RadCodeBlock2 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock2;
        
        /// <summary>
        /// UpdateApprovalView1 control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdateApprovalView1;
        
        /// <summary>
        /// AddButton control.
        /// </summary>
        protected global::Telerik.Web.UI.RadButton AddButton;
        
        /// <summary>
        /// EditButton control.
        /// </summary>
        protected global::Telerik.Web.UI.RadButton EditButton;
        
        /// <summary>
        /// DeleteButton control.
        /// </summary>
        protected global::Telerik.Web.UI.RadButton DeleteButton;
        
        /// <summary>
        /// NotifierLabel control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel NotifierLabel;
        
        /// <summary>
        /// ApprovalGrid control.
        /// </summary>
        protected global::Belvovan.Lib.xcGrid ApprovalGrid;
    }
}
