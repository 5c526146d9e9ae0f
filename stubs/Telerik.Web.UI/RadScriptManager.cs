// Stand-in for Telerik.Web.UI.RadScriptManager (Telerik UI for ASP.NET AJAX): the page's script manager; here ASP.NET's own ScriptManager.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadScriptManager : ScriptManager
    {
    }
}
