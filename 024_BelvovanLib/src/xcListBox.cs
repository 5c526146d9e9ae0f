using System.Web.UI;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// List box exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcListBox runat=server></{0}:xcListBox>")]
    public class xcListBox : RadListBox
    {
    }
}
