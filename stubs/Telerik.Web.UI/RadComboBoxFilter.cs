// Stand-in for Telerik.Web.UI.RadComboBoxFilter (Telerik UI for ASP.NET AJAX): how a combo box filters its items by typed text.

namespace Telerik.Web.UI
{
    public enum RadComboBoxFilter
    {
        None,
        Contains,
        StartsWith,
    }
}
