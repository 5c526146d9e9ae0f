namespace xcAdmin
{
    public partial class UnderConstruction
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Belvovan.Lib.xcLabel Label1;
    }
}
