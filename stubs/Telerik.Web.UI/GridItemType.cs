// Stand-in for Telerik.Web.UI.GridItemType (Telerik UI for ASP.NET AJAX): the kinds of rows of a grid table.
namespace Telerik.Web.UI
{
    public enum GridItemType
    {
        Item,
        AlternatingItem,
        Header,
        Footer,
        Pager,
        SelectedItem,
        EditItem,
        EditFormItem,
        FilteringItem,
        CommandItem,
        NoRecordsItem,
        GroupHeader,
        GroupFooter,
        NestedView,
        Unknown,
    }
}
