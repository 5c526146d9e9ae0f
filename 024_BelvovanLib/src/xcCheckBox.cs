using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    /// <summary>
    /// Check box exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcCheckBox runat=server></{0}:xcCheckBox>")]
    public class xcCheckBox : CheckBox
    {
    }
}
