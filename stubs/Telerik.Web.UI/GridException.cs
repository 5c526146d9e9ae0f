// Stand-in for Telerik.Web.UI.GridException (Telerik UI for ASP.NET AJAX): raised for a column or cell name a grid lacks.
using System;

namespace Telerik.Web.UI
{
    public class GridException : Exception
    {
        public GridException(string message)
            : base(message)
        {
        }
    }
}
