// Stand-in for Telerik.Web.UI.ExportInfrastructure.Range (Telerik UI for ASP.NET AJAX): a block of cells given by its corner addresses, such as A2 to C2.
using System;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Range
    {
        public Range(string from, string to)
        {
            From = from;
            To = to;
        }

        public string From { get; private set; }
        public string To { get; private set; }
    }
}
