// Stand-in for Telerik.Web.UI.RadComboBoxSort (Telerik UI for ASP.NET AJAX): how a combo box orders its items.

namespace Telerik.Web.UI
{
    public enum RadComboBoxSort
    {
        None,
        Ascending,
        Descending,
    }
}
