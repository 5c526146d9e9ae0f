namespace xcAdmin.UserControls {
    
    
    public partial class PeoplePickerUserControl {
        
        /// <summary>
        /// RadCodeBlock1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        
        /// <summary>
        /// UpdateView1 control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdateView1;
        
        /// <summary>
        /// AddButton control.
        /// </summary>
        protected global::Telerik.Web.UI.RadButton AddButton;
        
        /// <summary>
        /// DeleteButton control.
        /// </summary>
        protected global::Telerik.Web.UI.RadButton DeleteButton;
        
        /// <summary>
        /// UsersListBox control.
        /// </summary>
        protected global::Belvovan.Lib.xcListBox UsersListBox;
    }
}
