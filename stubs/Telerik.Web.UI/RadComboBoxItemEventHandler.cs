// Stand-in for Telerik.Web.UI.RadComboBoxItemEventHandler (Telerik UI for ASP.NET AJAX): handler of a combo box item event.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadComboBoxItemEventHandler(object sender, RadComboBoxItemEventArgs e);
}
