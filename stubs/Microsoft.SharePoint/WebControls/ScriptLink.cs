// Stand-in for Microsoft.SharePoint.WebControls.ScriptLink: the page's script registration control;
// ManageAxdScripts says whether it also emits the ASP.NET .axd script references.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ScriptLink : Control
    {
        public bool ManageAxdScripts { get; set; }
    }
}
