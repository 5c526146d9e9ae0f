using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    /// <summary>
    /// Multi-view exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcMultiView runat=server></{0}:xcMultiView>")]
    public class xcMultiView : MultiView
    {
    }
}
