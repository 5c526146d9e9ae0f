// Stand-in for Telerik.Web.UI.AjaxRequestDelegate (Telerik UI for ASP.NET AJAX): handler of the AJAX manager's request event.
using System;

namespace Telerik.Web.UI
{
    public delegate void AjaxRequestDelegate(object sender, AjaxRequestEventArgs e);
}
