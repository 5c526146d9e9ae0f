/*
 * Settings for a list item query: row limit, folder scope, view XML, view fields and query
 * strings, and a paging position. ViewAttributes has only a setter, so it cannot be read back.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPQuery
    {
        uint RowLimit { get; set; }
        IxcCPFolder Folder { get; set; }
        string ViewXml { get; set; }
        string ViewFields { get; set; }
        string Query { get; set; }
        String ViewAttributes { set; }
        IxcCPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }
}
