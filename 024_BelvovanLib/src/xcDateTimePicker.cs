using System.Web.UI;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// Date and time picker exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcDateTimePicker runat=server></{0}:xcDateTimePicker>")]
    public class xcDateTimePicker : RadDateTimePicker
    {
    }
}
