// Stand-in for Telerik.Web.UI.GridIndexCollection (Telerik UI for ASP.NET AJAX): the indexes of selected rows.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class GridIndexCollection : Collection<string>
    {
    }
}
