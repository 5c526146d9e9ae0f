// Stand-in for Telerik.Web.UI.GridSelectingSettings (Telerik UI for ASP.NET AJAX): a grid's row selection settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridSelectingSettings
    {
        public bool AllowRowSelect { get; set; }
        public bool EnableDragToSelectRows { get; set; }
        public bool UseClientSelectColumnOnly { get; set; }
    }
}
