// Stand-in for Telerik.Web.UI.GridClientEvents (Telerik UI for ASP.NET AJAX): the names of the script functions a grid calls in the browser.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridClientEvents
    {
        public string OnRowSelected { get; set; }
        public string OnRowDeselected { get; set; }
        public string OnRowSelecting { get; set; }
        public string OnRowClick { get; set; }
        public string OnRowDblClick { get; set; }
        public string OnGridCreated { get; set; }
        public string OnCommand { get; set; }
    }
}
