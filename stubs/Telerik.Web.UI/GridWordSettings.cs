// Stand-in for Telerik.Web.UI.GridWordSettings (Telerik UI for ASP.NET AJAX): a grid's Word export settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridWordSettings
    {
    }
}
