namespace xcAdmin {
    
    
    public partial class xcGroupManager
    {
        /// <summary>
        /// UpdatePanel1 control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        
        /// <summary>
        /// updUp control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel updUp;
        
        /// <summary>
        /// upTreeBuilderUp control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel upTreeBuilderUp;
        
        /// <summary>
        /// updDown control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel updDown;
        
        /// <summary>
        /// upTreeBuilderDown control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel upTreeBuilderDown;
        
        /// <summary>
        /// RadWindowManager1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        
        /// <summary>
        /// RadAjaxManager1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        
        /// <summary>
        /// pnlBase control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlBase;
        
        /// <summary>
        /// pnlTopBlock control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlTopBlock;
        
        /// <summary>
        /// pnlSelectionUp control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlSelectionUp;
        
        /// <summary>
        /// xcGridDown control.
        /// </summary>
        protected global::Belvovan.Lib.xcGrid xcGridDown;
        
        /// <summary>
        /// xcGridUp control.
        /// </summary>
        protected global::Belvovan.Lib.xcGrid xcGridUp;
        
        /// <summary>
        /// btnNewAssoc control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnNewAssoc;
        
        /// <summary>
        /// btnSync control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnSync;
        
        /// <summary>
        /// btnDissolveAssoc control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnDissolveAssoc;
        
        /// <summary>
        /// btnDeleteAssoc control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnDeleteAssoc;
        
        /// <summary>
        /// pnlPickerUp control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlPickerUp;
        
        /// <summary>
        /// TreeBuilderMasterUp control.
        /// </summary>
        protected global::xcAdmin.TreeBuilder TreeBuilderMasterUp;
        
        /// <summary>
        /// btnCreateNewGroup control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnCreateNewGroup;
        
        /// <summary>
        /// btnApplyUp control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnApplyUp;
        
        /// <summary>
        /// btnCancelUp control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnCancelUp;
        
        /// <summary>
        /// pnlBottomBlock control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlBottomBlock;
        
        /// <summary>
        /// pnlSelectionDown control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlSelectionDown;
        
        /// <summary>
        /// btnAdoptNew control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnAdoptNew;
        
        /// <summary>
        /// btnDisconnect control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnDisconnect;
        
        /// <summary>
        /// btnDeleteGroup control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnDeleteGroup;
        
        /// <summary>
        /// pnlPickerDown control.
        /// </summary>
        protected global::Belvovan.Lib.xcPanel pnlPickerDown;
        
        /// <summary>
        /// TreeBuilderMasterDown control.
        /// </summary>
        protected global::xcAdmin.TreeBuilder TreeBuilderMasterDown;
        
        /// <summary>
        /// btnApplyDown control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnApplyDown;
        
        /// <summary>
        /// btnCancelDown control.
        /// </summary>
        protected global::Belvovan.Lib.xcButton btnCancelDown;
    }
}
