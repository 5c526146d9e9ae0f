// Stand-in for Telerik.Web.UI.GridGroupByExpressionCollection (Telerik UI for ASP.NET AJAX): a grid table's groupings.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class GridGroupByExpressionCollection : Collection<GridGroupByExpression>
    {
    }
}
