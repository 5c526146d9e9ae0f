namespace Belvovan.AdminBridge.Logic.CommonProcessing
{
    /// <summary>
    /// Rank of a tree node type in the selection, as PTTreeNode.Rank() gives it: the deepest
    /// level a tree mode lets the user pick.
    /// </summary>
    public enum xc_selection_node_rank
    {
        XCSR_SITE = 3,
        XCSR_WEB = 4,
        XCSR_LIST = 5
    }
}
