// Stand-in for Telerik.Web.UI.RadCodeBlock (Telerik UI for ASP.NET AJAX): a block of inline code in markup kept out of AJAX updates; a plain container.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadCodeBlock : PlaceHolder
    {
    }
}
