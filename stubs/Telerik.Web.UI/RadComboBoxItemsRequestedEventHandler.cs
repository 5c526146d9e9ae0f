// Stand-in for Telerik.Web.UI.RadComboBoxItemsRequestedEventHandler (Telerik UI for ASP.NET AJAX): handler of a combo box's request for items.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadComboBoxItemsRequestedEventHandler(object sender, RadComboBoxItemsRequestedEventArgs e);
}
