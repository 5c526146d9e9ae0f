// Stand-in for Telerik.Web.UI.GridDataItemCollection (Telerik UI for ASP.NET AJAX): the data rows of a grid table.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class GridDataItemCollection : Collection<GridDataItem>
    {
    }
}
