// Stand-in for Telerik.Web.UI.GridTableViewCollection (Telerik UI for ASP.NET AJAX): the detail tables of a grid table.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class GridTableViewCollection : Collection<GridTableView>
    {
    }
}
