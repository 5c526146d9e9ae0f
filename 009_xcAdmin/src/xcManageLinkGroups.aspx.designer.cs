namespace xcAdmin
{
    public partial class xcManageLinkGroups
    {
        protected global::System.Web.UI.ScriptManager ScriptManager2;
        protected global::System.Web.UI.UpdatePanel updatepanel1;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock2;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::System.Web.UI.UpdatePanel updTabStrip;
        protected global::Telerik.Web.UI.RadTabStrip LinkedGroupTabStrip;
        protected global::Telerik.Web.UI.RadSplitter rsContainer;
        protected global::Telerik.Web.UI.RadPane rpContent;
        protected global::Belvovan.Lib.xcMultiView contentMultiView;
        protected global::Belvovan.Lib.xcView rpvMasterGroup;
        protected global::Belvovan.Lib.xcLabel lblMasterGroupSelectTitle;
        protected global::System.Web.UI.UpdatePanel upTreeBuilderUp;
        protected global::Belvovan.Lib.xcPanel pnlPickerDown;
        protected TreeBuilder tbMasterGroup;
        protected global::Belvovan.Lib.xcView rpvMemeberGroups;
        protected global::Belvovan.Lib.xcLabel lblLinkedNameTitle;
        protected global::Belvovan.Lib.xcLabel lblMasterNameTitle;
        protected global::Belvovan.Lib.xcLabel lblMasterUrlTitle;
        protected global::Belvovan.Lib.xcLabel lblMemeberGroupSelectTitle;
        protected global::System.Web.UI.UpdatePanel upTreeBuilder;
        protected global::Belvovan.Lib.xcPanel pnlmemberGroupPicker;
        protected TreeBuilder tbMemeberGroups;
        protected global::Belvovan.Lib.xcView rpvSummary;
        protected global::Belvovan.Lib.xcLabel lblReview;
        protected global::System.Web.UI.WebControls.PlaceHolder phPreview;
        protected global::System.Web.UI.UpdatePanel updUp;
        protected global::Belvovan.Lib.xcButton btnCreateGroup;
        protected global::Belvovan.Lib.xcButton btnSelect;
        protected global::Belvovan.Lib.xcButton btnCancel;
    }
}
