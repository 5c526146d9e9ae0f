// Stand-in for Telerik.Web.UI.AjaxRequestEventArgs (Telerik UI for ASP.NET AJAX): the argument a page's script passed to the AJAX manager's ajaxRequest.
using System;

namespace Telerik.Web.UI
{
    public class AjaxRequestEventArgs : EventArgs
    {
        public AjaxRequestEventArgs(string argument)
        {
            Argument = argument;
        }

        public string Argument { get; private set; }
    }
}
