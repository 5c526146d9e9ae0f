// Stand-in for Telerik.Web.UI.SelectedDateChangedEventHandler (Telerik UI for ASP.NET AJAX): handler of a date picker's date change.
using System;

namespace Telerik.Web.UI
{
    public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);
}
