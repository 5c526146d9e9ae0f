// Stand-in for Telerik.Web.UI.AxisItemsCollection (Telerik UI for ASP.NET AJAX): the fixed labels of a chart axis.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class AxisItemsCollection : Collection<AxisItem>
    {
    }
}
