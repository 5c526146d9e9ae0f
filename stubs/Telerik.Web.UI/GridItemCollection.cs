// Stand-in for Telerik.Web.UI.GridItemCollection (Telerik UI for ASP.NET AJAX): a list of grid rows.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class GridItemCollection : Collection<GridItem>
    {
    }
}
