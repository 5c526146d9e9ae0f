using System.Web.UI;
using Telerik.ReportViewer.WebForms;

namespace Belvovan.Lib
{
    /// <summary>
    /// Report viewer exposed under the library's tag prefix.
    /// </summary>
    [ToolboxData("<{0}:xcTelerikReportViewer runat=server></{0}:xcTelerikReportViewer>")]
    public class xcTelerikReportViewer : ReportViewer
    {
    }
}
