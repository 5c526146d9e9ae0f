// Stand-in for Telerik.Web.UI.GridScrollingSettings (Telerik UI for ASP.NET AJAX): a grid's scrolling settings.
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridScrollingSettings
    {
        public bool AllowScroll { get; set; }
        public bool UseStaticHeaders { get; set; }
        public bool SaveScrollPosition { get; set; }
        public Unit ScrollHeight { get; set; }
        public int FrozenColumnsCount { get; set; }
    }
}
