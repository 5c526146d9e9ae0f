namespace xcAdmin
{
    public partial class UploaderPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.ScriptManager ScriptManager;

        protected global::System.Web.UI.WebControls.FileUpload _fileUpload;

        protected global::System.Web.UI.HtmlControls.HtmlInputText txtDocumentName;

        protected global::Belvovan.Lib.xcButton cmdLoad;

        protected global::Belvovan.Lib.xcButton cmdClear;
    }
}
