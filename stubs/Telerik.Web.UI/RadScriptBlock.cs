// Stand-in for Telerik.Web.UI.RadScriptBlock (Telerik UI for ASP.NET AJAX): a block of script in markup kept out of AJAX updates; a plain container.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadScriptBlock : PlaceHolder
    {
    }
}
