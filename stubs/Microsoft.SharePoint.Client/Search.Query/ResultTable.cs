// Stands in for Microsoft.SharePoint.Client.Search.Query.ResultTable of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Search.Query
{
    /// <summary>
    /// Unlike SharePoint's ResultTable, lacks TotalRowsIncludingDuplicates and ResultTitle.
    /// </summary>
    public class ResultTable
    {
        public string TableType { get; internal set; }
        public int RowCount { get; internal set; }
        public int TotalRows { get; internal set; }
        public IEnumerable<IDictionary<string, object>> ResultRows { get; internal set; }
    }
}
