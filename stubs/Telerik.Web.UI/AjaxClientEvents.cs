// Stand-in for Telerik.Web.UI.AjaxClientEvents (Telerik UI for ASP.NET AJAX): the script functions an AJAX control calls around a request.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AjaxClientEvents
    {
        public string OnRequestStart { get; set; }
        public string OnResponseEnd { get; set; }
    }
}
