using System.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// Script manager exposed under the library's tag prefix; pages also reach ASP.NET's static
    /// script registration through it.
    /// </summary>
    [ToolboxData("<{0}:xcScriptManager runat=server></{0}:xcScriptManager>")]
    public class xcScriptManager : ScriptManager
    {
    }
}
