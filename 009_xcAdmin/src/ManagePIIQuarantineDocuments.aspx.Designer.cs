namespace xcAdmin {
    
    
    public partial class ManagePIIQuarantineDocuments {
        
        /// <summary>
        /// RadWindowManager1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        
        /// <summary>
        /// RadAjaxManager1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        
        /// <summary>
        /// updMain control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel updMain;
        
        /// <summary>
        /// RemoveButton control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton RemoveButton;
        
        /// <summary>
        /// DeleteButton control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton DeleteButton;
        
        /// <summary>
        /// ErrorLabel control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel ErrorLabel;
        
        /// <summary>
        /// MessageLabel control.
        /// </summary>
        protected global::Belvovan.Lib.xcLabel MessageLabel;
        
        /// <summary>
        /// QuarantineGrid control.
        /// </summary>
        protected global::Belvovan.Lib.xcGrid QuarantineGrid;
    }
}
