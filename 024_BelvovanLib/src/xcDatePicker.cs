using System.Web.UI;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// Date picker exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcDatePicker runat=server></{0}:xcDatePicker>")]
    public class xcDatePicker : RadDatePicker
    {
    }
}
