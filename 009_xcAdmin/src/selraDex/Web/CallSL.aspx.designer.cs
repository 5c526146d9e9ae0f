namespace selraDex.Web
{
    public partial class CallSL
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Belvovan.Lib.xcLabel labelTitle;

        protected global::Belvovan.Lib.xcHyperLink lnkHelp;
    }
}
