// Stand-in for Telerik.Web.UI.GridDataKeyArray (Telerik UI for ASP.NET AJAX): the key values of a page of rows,
// one table of key name to value a row, kept in view state.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    [Serializable]
    public class GridDataKeyArray : List<Hashtable>
    {
    }
}
