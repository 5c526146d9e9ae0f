namespace xcAdmin.UserControls {
    
    
    public partial class LogAsAnother15 {
        
        /// <summary>
        /// CssLink1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.CssLink CssLink1;
        
        /// <summary>
        /// ScriptLink3 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink3;
        
        /// <summary>
        /// ScriptLink2 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink2;
        
        /// <summary>
        /// ScriptLink1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink1;
        
        /// <summary>
        /// ScriptLink6 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink6;
        
        /// <summary>
        /// CssRegistration1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.CssRegistration CssRegistration1;
        
        /// <summary>
        /// ImageLink1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ImageLink ImageLink1;
        
        /// <summary>
        /// ImageRegistration1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ImageRegistration ImageRegistration1;
        
        /// <summary>
        /// SPNoScript1 control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.SPNoScript SPNoScript1;
        
        /// <summary>
        /// ExplicitLogout control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.PersonalActions ExplicitLogout;
        
        /// <summary>
        /// ExplicitLogin control.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.ApplicationPageLink ExplicitLogin;
    }
}
