// Stand-in for Telerik.Web.UI.SeriesCollection (Telerik UI for ASP.NET AJAX): the series of a chart.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class SeriesCollection : Collection<SeriesBase>
    {
    }
}
