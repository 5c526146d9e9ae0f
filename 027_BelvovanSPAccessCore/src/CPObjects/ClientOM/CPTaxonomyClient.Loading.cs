using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public partial class CPTermClient
    {
        /// <summary>Loads the child terms of the term.</summary>
        private void LoadTerms()
        {
            contextClient.Load(spTerm.Terms);
            contextClient.ExecuteQuery();
        }
    }

    public partial class CPTermGroupClient
    {
        /// <summary>Loads the term sets of the group.</summary>
        private void LoadTermSets()
        {
            contextClient.Load(spGroupTerm.TermSets);
            contextClient.ExecuteQuery();
        }
    }

    public partial class CPTermSetClient
    {
        /// <summary>Loads the (top level) terms of the term set.</summary>
        private void LoadTerms()
        {
            contextClient.Load(spTermSet.Terms);
            contextClient.ExecuteQuery();
        }
    }

    public partial class CPTermStoreClient
    {
        /// <summary>Loads the groups of the term store.</summary>
        private void LoadGroups()
        {
            contextClient.Load(spTermStore.Groups);
            contextClient.ExecuteQuery();
        }
    }
}
