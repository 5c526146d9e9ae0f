// Stand-in for Telerik.Web.UI.RadListBoxEventHandler (Telerik UI for ASP.NET AJAX): handler of a list box item event.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadListBoxEventHandler(object sender, RadListBoxEventArgs e);
}
