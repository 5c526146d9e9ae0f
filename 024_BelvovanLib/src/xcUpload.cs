/*
 * A Telerik RadUpload under a library name, adding no behaviour of its own.
 */
using System.Web;
using System.Web.UI;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcUpload runat=server></{0}:xcUpload>")]
    public class xcUpload : RadUpload
    {
    }
}
