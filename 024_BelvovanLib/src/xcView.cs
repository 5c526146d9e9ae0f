/*
 * A plain ASP.NET View registered under a library name, with no added members.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcView runat=server></{0}:xcView>")]
    public class xcView : View
    {
    }
}
