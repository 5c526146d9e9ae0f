namespace xcAdmin
{
    public partial class cpOnlineConfiguration
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm loginO365Form;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::Telerik.Web.UI.RadSkinManager RadSkinManager1;
        protected global::Telerik.Web.UI.RadFormDecorator RadFormDecorator1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel;
        protected global::System.Web.UI.WebControls.Image LogoImage;
        protected global::System.Web.UI.WebControls.Label Title;
        protected global::System.Web.UI.WebControls.Label InformationLabel;
        protected global::System.Web.UI.WebControls.Login LoginO365;
        protected global::System.Web.UI.WebControls.Label LabelLogin;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::System.Web.UI.WebControls.Label OutMessageLabel;
        protected global::System.Web.UI.WebControls.Button GoToButton;
    }
}
