namespace xcAdmin.UserControls
{
    public partial class xcTriStateControl
    {
        protected System.Web.UI.WebControls.Repeater rpt;
    }
}
