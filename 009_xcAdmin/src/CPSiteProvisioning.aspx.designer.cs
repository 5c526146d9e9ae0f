namespace xcAdmin
{
    public partial class CPSiteProvisioning
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel updTemplateMgr;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::Belvovan.Lib.xcMultiView mvProvisionRequest;
        protected global::Belvovan.Lib.xcView vwProvisionTemplates;
        protected global::Belvovan.Lib.xcLabel lblChooseOne;
        protected global::Belvovan.Lib.xcLabel SitesProfilesLabel;
        protected global::Telerik.Web.UI.RadTileList rtlSubSites;
        protected global::Belvovan.Lib.xcLabel CollectionsProfilesLabel;
        protected global::Telerik.Web.UI.RadTileList rtlSiteCollections;
        protected global::Belvovan.Lib.xcView vwProvisionEntry;
        protected global::System.Web.UI.UpdatePanel updEdit;
        protected global::Belvovan.Lib.xcLabel ProvLevelLabel;
        protected global::Belvovan.Lib.xcLabel RequestLabel;
        protected global::Belvovan.Lib.xcLabel lblConfirmation;
        protected global::Belvovan.Lib.xcLabel lblWarning;
        protected global::Belvovan.Lib.xcLabel TitleLabel;
        protected global::Belvovan.Lib.xcLabel TitleSubLabel;
        protected global::Belvovan.Lib.xcTextBox txtScopeName;
        protected global::Belvovan.Lib.xcLabel DescriptionLabel;
        protected global::Belvovan.Lib.xcLabel DescriptionSubLabel;
        protected global::Belvovan.Lib.xcTextBox txtDescription;
        protected global::Belvovan.Lib.xcLabel UrlLabel;
        protected global::Belvovan.Lib.xcLabel UrlSiteCollectionSubLevel;
        protected global::Belvovan.Lib.xcLabel lblTetantUrl;
        protected global::Belvovan.Lib.xcTextBox txtWAPUrl;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow PrimAdminNameRow;
        protected global::Belvovan.Lib.xcLabel PrimAdminName;
        protected global::Belvovan.Lib.xcLabel PrimAdminNameSub;
        protected global::Belvovan.Lib.xcTextBox txtPrimAdminName;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow PrimAdminEmailRow;
        protected global::Belvovan.Lib.xcLabel PrimAdminEmailLabel;
        protected global::Belvovan.Lib.xcTextBox txtPrimAdminEmail;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow SecAdminNameRow;
        protected global::Belvovan.Lib.xcLabel SecAdminNameLabel;
        protected global::Belvovan.Lib.xcLabel SecAdminNameSubLabel;
        protected global::Belvovan.Lib.xcTextBox txtSecAdminName;
        protected global::Belvovan.Lib.xcLabel RequesterNameLabel;
        protected global::Belvovan.Lib.xcLabel RequesterNameValue;
        protected global::Belvovan.Lib.xcLabel RequesterEmailLabel;
        protected global::Belvovan.Lib.xcLabel RequesterEmailSubLabel;
        protected global::Belvovan.Lib.xcTextBox txtRequesterEmail;
        protected global::Belvovan.Lib.xcButton btnBack;
        protected global::Belvovan.Lib.xcButton btnClearScreen;
        protected global::Belvovan.Lib.xcButton btnCloseWindow;
        protected global::Belvovan.Lib.xcButton btnSubmit;
    }
}
