/*
 * Fills the client session's term store collection from the server: Load only queues the request,
 * and ExecuteQuery sends it.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Belvovan.SPAccessCore.ClientOM
{
    public partial class CPTaxonomySessionClient
    {
        /// <summary>Loads the term stores of the session.</summary>
        private void LoadTermStores()
        {
            context.Load(taxonomySession.TermStores);
            context.ExecuteQuery();
        }
    }
}
