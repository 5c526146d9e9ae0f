/*
 * Wraps an SPQuery behind IxcCPQuery so callers can set its CAML, view fields, folder, row limit
 * and paging position without touching SharePoint types. CPView, CPFolder and position wrappers
 * are unwrapped into the query, and GetQuery hands the built SPQuery back to whatever runs it.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    public class CPQuery : IxcCPQuery
    {
        private SPQuery query;

        public SPQuery GetQuery()
        {
            return query;
        }

        /// <summary>
        /// New queries, whether blank or built from a view, take their row limit from
        /// CoreSPCompatible.GetQueryLimit; the SPQuery constructor below keeps whatever limit the
        /// given query already has.
        /// </summary>
        public CPQuery()
        {
            query = new SPQuery();
            query.RowLimit = CoreSPCompatible.GetQueryLimit();
        }

        public CPQuery(IxcCPView view)
        {
            // Only a CPView can be passed here; the cast throws InvalidCastException for any other
            // IxcCPView.
            query = new SPQuery(((CPView)view).GetView());
            query.RowLimit = CoreSPCompatible.GetQueryLimit();
        }

        public CPQuery(SPQuery query)
        {
            this.query = query;
        }

        public uint RowLimit
        {
            get { return query.RowLimit; }
            set { query.RowLimit = value; }
        }

        public IxcCPFolder Folder
        {
            get { return new CPFolder(query.Folder); }
            set { query.Folder = ((CPFolder)value).GetFolder(); }
        }

        public string ViewXml
        {
            get { return query.ViewXml; }
            set { query.ViewXml = value; }
        }

        public string Query
        {
            get { return query.Query; }
            set { query.Query = value; }
        }

        public string ViewAttributes
        {
            set { query.ViewAttributes = value; }
        }

        public string ViewFields
        {
            get { return query.ViewFields; }
            set { query.ViewFields = value; }
        }

        /// <summary>
        /// Paging position: null in either direction means no position; otherwise the SharePoint
        /// position is wrapped on read and unwrapped on write.
        /// </summary>
        public IxcCPListItemCollectionPosition ListItemCollectionPosition
        {
            get
            {
                if (query.ListItemCollectionPosition != null)
                    return new CPListItemCollectionPosition(query.ListItemCollectionPosition);
                return null;
            }
            set
            {
                if (value == null)
                    query.ListItemCollectionPosition = null;
                else
                {
                    CPListItemCollectionPosition itemCP = value as CPListItemCollectionPosition;
                    query.ListItemCollectionPosition = itemCP.GetSPListItemCollectionPosition();
                }
            }
        }
    }
}
