using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    /// <summary>
    /// Radio button exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcRadioButton runat=server></{0}:xcRadioButton>")]
    public class xcRadioButton : RadioButton
    {
    }
}
