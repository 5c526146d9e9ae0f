// Stand-in for Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventHandler (Telerik UI for ASP.NET AJAX): handler of a combo box's change of choice.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);
}
