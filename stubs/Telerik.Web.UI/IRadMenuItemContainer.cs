// Stand-in for Telerik.Web.UI.IRadMenuItemContainer (Telerik UI for ASP.NET AJAX): a menu or menu item holding child items.

namespace Telerik.Web.UI
{
    public interface IRadMenuItemContainer
    {
        RadMenuItemCollection Items { get; }
    }
}
