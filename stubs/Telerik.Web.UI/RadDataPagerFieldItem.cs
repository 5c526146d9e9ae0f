// Stand-in for Telerik.Web.UI.RadDataPagerFieldItem (Telerik UI for ASP.NET AJAX): the controls a data pager made for one of its fields.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadDataPagerFieldItem : Control
    {
        internal RadDataPagerFieldItem(RadDataPagerButtonField field)
        {
            Field = field;
        }

        public RadDataPagerButtonField Field { get; private set; }
    }
}
