// Stand-in for Telerik.Web.UI.PanelBarExpandMode (Telerik UI for ASP.NET AJAX): how a panel bar opens its items.

namespace Telerik.Web.UI
{
    public enum PanelBarExpandMode
    {
        MultipleExpandedItems,
        SingleExpandedItem,
        FullExpandedItem,
    }
}
