// Stand-in for Telerik.Web.UI.RadSkinManager (Telerik UI for ASP.NET AJAX): chooses the skin of the page's controls; keeps the chosen skin name.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadSkinManager : Control
    {
        public string Skin { get; set; }
        public bool ShowChooser { get; set; }
        public bool PersistenceKey { get; set; }
    }
}
