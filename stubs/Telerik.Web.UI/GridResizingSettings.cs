// Stand-in for Telerik.Web.UI.GridResizingSettings (Telerik UI for ASP.NET AJAX): a grid's column resizing settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridResizingSettings
    {
        public bool AllowColumnResize { get; set; }
        public bool ResizeGridOnColumnResize { get; set; }
        public bool ClipCellContentOnResize { get; set; }
    }
}
