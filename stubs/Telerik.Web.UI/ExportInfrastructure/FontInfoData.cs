// Stand-in for Telerik.Web.UI.ExportInfrastructure.FontInfoData (Telerik UI for ASP.NET AJAX): the font of an exported cell.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class FontInfoData
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public string Name { get; set; }
        public FontUnit Size { get; set; }
    }
}
