// Stands in for Microsoft.SharePoint.Client.Search.Query.SearchExecutor of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Search.Query
{
    public class SearchExecutor : ClientObject
    {
        public SearchExecutor(ClientRuntimeContext context) : base(context) { }
        /// <summary>
        /// TrimDuplicates is never read here, unlike the real search, which honors it.
        /// </summary>
        public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
        {
            ClientResult<ResultTableCollection> result = new ClientResult<ResultTableCollection>();
            string text = query.QueryText;
            List<string> select = new List<string>(query.SelectProperties);
            int start = query.StartRow, limit = query.RowLimit;
            Context.Queue(() => result.Value = FarmSearch.Run(Context.Url, text, select, start, limit));
            return result;
        }
    }
}
