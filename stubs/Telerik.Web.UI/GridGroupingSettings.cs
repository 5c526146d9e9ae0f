// Stand-in for Telerik.Web.UI.GridGroupingSettings (Telerik UI for ASP.NET AJAX): a grid's grouping and filtering text settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridGroupingSettings
    {
        public bool CaseSensitive { get; set; } = true;
        public string GroupContinuedFormatString { get; set; }
        public string GroupContinuesFormatString { get; set; }
        public bool ShowUnGroupButton { get; set; }
    }
}
