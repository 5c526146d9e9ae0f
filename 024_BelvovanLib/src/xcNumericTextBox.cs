using System.Web.UI;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// Numeric text box exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcNumericTextBox runat=server></{0}:xcNumericTextBox>")]
    public class xcNumericTextBox : RadNumericTextBox
    {
    }
}
