/*
 * Tree view of managed metadata: term stores at the root, then groups, term sets and nested terms.
 * Each node holds its object's GUID as its value and its kind in the MetadataType attribute. Nodes
 * below the roots expand through server callbacks in xcTree_NodeExpand, which either raises
 * ExpandNode so a subscriber fills NodeElements, or reads the taxonomy itself by walking the
 * node's ancestors for store, group and term set IDs. The tree is first filled either by
 * LoadTermStoresAndGroups, filtered by the master page's selection, or by BindDataTree from
 * NodeElements. The selection properties derive their IDs from the selected node and its
 * ancestors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using cpPresenter.IView;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using Belvovan.Lib;
using Belvovan.AdminBridge.Logic.CommonProcessing;

using Microsoft.SharePoint;
using Telerik.Web.UI;

using galsaRio.Logic;

namespace xcAdmin.UserControls
{
    public class xcTaxonomyTree : UserControl, ITaxonomyTreeView, xcIView
    {
        /// <summary>
        /// Attribute name under which each node stores its type, compared with the NODE_TYPE_
        /// strings below.
        /// </summary>
        private const string NODE_KEY = "MetadataType";
        private const string NODE_TYPE_TERMSTORE = "TermStore";
        private const string NODE_TYPE_GROUP = "Group";
        private const string NODE_TYPE_TERMSET = "TermSet";
        private const string NODE_TYPE_TERM = "Term";

        protected xcPanel pnlTree;
        protected xcTreeView xcTree;

        /// <summary>
        /// Write-only through LoadAllTermStoresAndGroups; Page_Load reads it, so it has to be set
        /// before the control loads.
        /// </summary>
        private bool loadAllTermStores;
        /// <summary>
        /// When this has a subscriber, node expansion is left to it and the built-in taxonomy
        /// loading is skipped.
        /// </summary>
        public event EventHandler<xcNodeExpandeInfo> ExpandNode;
        
        public bool LoadAllTermStoresAndGroups
        {
            set
            {
                loadAllTermStores = value;
            }
        }

        public xcTreeView TreeControl
        {
            get
            {
                return xcTree;
            }
        }

        public xcPanel TreePanel
        {
            get
            {
                return pnlTree;
            }
        }

        /// <summary>
        /// Node values are GUID strings; with no selected node this gives Guid.Empty.
        /// </summary>
        public Guid SelectedObjectId
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return new Guid(xcTree.SelectedNode.Value);
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the selected node's own ID if it is a term set; otherwise walks up the parents
        /// to the nearest term set node, so a term two levels under term set S gives S.
        /// </summary>
        public Guid SelectedObjectTermSetId
        {
            get
            {
                if (xcTree.SelectedNode.Attributes[NODE_KEY].Equals(NODE_TYPE_TERMSET))
                    return new Guid(xcTree.SelectedNode.Value);

                RadTreeNode selectedNode = xcTree.SelectedNode.ParentNode;
                while (!selectedNode.Attributes[NODE_KEY].Equals(NODE_TYPE_TERMSET))
                    selectedNode = selectedNode.ParentNode;
                return new Guid(selectedNode.Value);
            }
        }

        public string SelectedObjectName
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return xcTree.SelectedNode.Text;
                else
                    return "";
            }
        }

        public string SelectedObjectType
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return xcTree.SelectedNode.Attributes[NODE_KEY];
                else
                    return "";
            }
        }

        /// <summary>
        /// GetNodeId yields Guid.Empty's text when no node up the chain has the type, so a selected
        /// term store node gives Guid.Empty for GroupId and TermSetId.
        /// </summary>
        public Guid TermStoreId
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return new Guid(GetNodeId(xcTree.SelectedNode, NODE_TYPE_TERMSTORE));
                else
                    return Guid.Empty;
            }
        }

        public Guid GroupId
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return new Guid(GetNodeId(xcTree.SelectedNode, NODE_TYPE_GROUP));
                else
                    return Guid.Empty;
            }
        }

        public Guid TermSetId
        {
            get
            {
                if (xcTree.SelectedNode != null)
                    return new Guid(GetNodeId(xcTree.SelectedNode, NODE_TYPE_TERMSET));
                else
                    return Guid.Empty;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Loads the stores only on the first request; later postbacks do not rebuild the tree
            // here.
            if (!IsPostBack && loadAllTermStores)
            {
                LoadTermStoresAndGroups();
            }
        }

        /// <summary>
        /// Copies name, value, type and image from the element. The child expands by server
        /// callback, so its own children are fetched only when it is opened.
        /// </summary>
        private void LoadChildElement(RadTreeNode parent, xcNodeElement xcchildElement)
        {
            RadTreeNode childNode = new RadTreeNode(xcchildElement.Name, xcchildElement.Value.ToString());
            childNode.Attributes.Add(NODE_KEY, xcchildElement.Type);

            childNode.ImageUrl = xcchildElement.ImageUrl;
            childNode.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
            parent.Nodes.Add(childNode);
        }

        protected void xcTree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {
            if (ExpandNode != null)
            {
                string nodeType = e.Node.Attributes[NODE_KEY];
                string nodeValue = e.Node.Value;
                // Raised with a null sender plus the node's value and type. NodeElements is read
                // right after, so a subscriber has to fill it before returning.
                ExpandNode(null, new xcNodeExpandeInfo(nodeValue, nodeType));

                // Only a non-empty result adds children and marks the node expanded and focused.
                if (NodeElements != null && NodeElements.Count > 0)
                {
                    foreach (xcNodeElement xcEle in NodeElements)
                    {
                        LoadChildElement(e.Node, xcEle);
                    }

                    e.Node.Expanded = true;
                    e.Node.Focus();
                }
                // Returning here keeps the built-in loading below from also adding nodes.
                return;
            }

            // The store ID is found by walking up from the parent node, so this works for group,
            // term set and term nodes alike.
            IxcCPTermStore termStore = SPAccessC.GetTaxonomySession(SPAccessC.GetCPConfigurationSite().Site)
                [new Guid(GetNodeId(e.Node.ParentNode, NODE_TYPE_TERMSTORE))];
            if (e.Node.Attributes[NODE_KEY] == NODE_TYPE_GROUP)
            {
                // Expanding a group adds its term sets, with a disabled icon for those not
                // available for tagging.
                foreach (IxcCPTermSet termSet in termStore[new Guid(e.Node.Value)].TermSets)
                {
                    RadTreeNode termSetNode = new RadTreeNode(termSet.Name, termSet.Id.ToString());
                    termSetNode.Attributes.Add(NODE_KEY, NODE_TYPE_TERMSET);
                    if (termSet.IsAvailableForTagging)
                        termSetNode.ImageUrl = "../Images/EMMTermSet.png";
                    else
                        termSetNode.ImageUrl = "../Images/EMMTermSetDisabled.png";
                    termSetNode.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
                    e.Node.Nodes.Add(termSetNode);
                }
            }
            else if (e.Node.Attributes[NODE_KEY] == NODE_TYPE_TERMSET || e.Node.Attributes[NODE_KEY] == NODE_TYPE_TERM)
            {
                // The group ID comes from the parent chain and the term set ID from the node
                // itself upward, which for a term set node is its own value.
                IxcCPTermSet termSet = termStore[new Guid(GetNodeId(e.Node.ParentNode, NODE_TYPE_GROUP))]
                    [new Guid(GetNodeId(e.Node, NODE_TYPE_TERMSET))];
                if (e.Node.Attributes[NODE_KEY] == NODE_TYPE_TERMSET)
                {
                    LoadTerms(e, termSet.Terms);
                }
                else if (e.Node.Attributes[NODE_KEY] == NODE_TYPE_TERM)
                {
                    // For a term, its children are found by looking the term up by ID in its term
                    // set.
                    IxcCPTerm term = termSet.GetTerm(new Guid(e.Node.Value));
                    LoadTerms(e, term.Terms);
                }
            }

            // Reached after built-in loading even when no children were added.
            e.Node.Expanded = true;
            e.Node.Focus();
        }

        /// <summary>
        /// Adds one callback-expandable node per term. The icon checks run in order and later ones
        /// override earlier ones, so a term that is deprecated, reused and not available for
        /// tagging ends with the reuse-disabled icon.
        /// </summary>
        private void LoadTerms(RadTreeNodeEventArgs e, IEnumerable<IxcCPTerm> termCol)
        {
            foreach (IxcCPTerm term in termCol)
            {
                RadTreeNode termNode = new RadTreeNode(term.Name, term.Id.ToString());
                termNode.Attributes.Add(NODE_KEY, NODE_TYPE_TERM);
                termNode.ImageUrl = "../Images/EMMTerm.png";
                if (term.IsDeprecated)
                    termNode.ImageUrl = "../Images/EMMTermDeprecated.png";
                if (term.IsReused)
                    termNode.ImageUrl = "../Images/EMMTermReusedSource.png";
                if (term.IsDeprecated && term.IsReused)
                    termNode.ImageUrl = "../Images/EMMTermReuseDeprecated.png";
                if (!term.IsAvailableForTagging)
                    termNode.ImageUrl = "../Images/EMMTermDisabled.png";
                if (!term.IsAvailableForTagging && term.IsReused)
                    termNode.ImageUrl = "../Images/EMMTermReuseDisabled.png";
                termNode.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
                e.Node.Nodes.Add(termNode);
            }

        }

        /// <summary>
        /// Recursively returns the value of the nearest node of the given type, starting with nd
        /// itself. From a term under set S in group G, type Group gives G and type TermSet gives S;
        /// at the root with no match it returns Guid.Empty as text.
        /// </summary>
        private string GetNodeId(RadTreeNode nd, string type)
        {
            if (nd.Attributes[NODE_KEY] == type)
                return nd.Value;
            if (nd.ParentNode == null)
                return Guid.Empty.ToString();
            return GetNodeId(nd.ParentNode, type);
        }

        /// <summary>
        /// Collects the site collection IDs from the master page's selection list for the current
        /// user, clears the tree, and adds one root per term store of the configuration site's
        /// taxonomy session.
        /// </summary>
        public void LoadTermStoresAndGroups()
        {
            List<PTTreeNode> nodes = (this.Page.Master as xcAdminActions).SelectionList;
            string userName = SPAccessC.GetUserName();
            var selList = SelectionCommonA.GetCollectionsFromSelection(nodes, userName, HttpContext.Current, false);
            List<Guid> scIDs = new List<Guid>();
            foreach (PTTreeNode tn in selList)
            {
                scIDs.Add(tn.guid);
            }

            xcTree.Nodes.Clear();
            foreach (IxcCPTermStore termStore in SPAccessC.GetTaxonomySession(SPAccessC.GetCPConfigurationSite().Site).TermStores)
            {
                LoadTermstore(termStore, scIDs);
            }
        }

        private void LoadTermstore(IxcCPTermStore termStore, List<Guid> scIDs)
        {
            RadTreeNode termStoreNode = new RadTreeNode(termStore.Name, termStore.Id.ToString());
            termStoreNode.Attributes.Add(NODE_KEY, NODE_TYPE_TERMSTORE);
            termStoreNode.ImageUrl = "../Images/EMMRoot.png";
            xcTree.Nodes.Add(termStoreNode);
            foreach (IxcCPTermGroup group in termStore.Groups)
            {
                // System groups are never shown. Site collection groups are shown only when one of
                // their access IDs is in the selection; other groups are always shown.
                bool isValidGroup = true;
                if (!group.IsSystemGroup)
                {
                    if (group.IsSiteCollectionGroup)
                    {
                        isValidGroup = false;
                        foreach (Guid Id in group.SiteCollectionAccessIds)
                        {
                            if (scIDs.Contains(Id))
                            {
                                isValidGroup = true;
                                break;
                            }
                        }
                    };
                    if (isValidGroup)
                    {
                        RadTreeNode groupNode = new RadTreeNode(group.Name, group.Id.ToString());
                        groupNode.Attributes.Add(NODE_KEY, NODE_TYPE_GROUP);
                        groupNode.ImageUrl = "../Images/EMMGroup.png";
                        groupNode.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
                        termStoreNode.Nodes.Add(groupNode);
                    }
                }
            }
            // Root nodes get no callback expand mode; their groups are added up front and the root
            // is shown expanded.
            termStoreNode.Expanded = true;
        }

        #region Inherited Interface implementation
        /// <summary>
        /// Shared state: ExpandNode subscribers fill it, and BindDataTree and xcTree_NodeExpand
        /// read it.
        /// </summary>
        private List<xcNodeElement> nodeElements;

        [System.ComponentModel.Browsable(false)]
        public xcPage ParentPage
        {
            get { return (xcPage)this.Page; }
        }

        /// <summary>
        /// Reads the parent page's property dictionary; assignments are ignored.
        /// </summary>
        public galsaRio.Logic.PropertyDict Properties
        {
            get
            {
                return ParentPage.Properties;
            }
            set
            {
            }
        }
        /// <summary>
        /// Not supported by this control; reading it throws NotSupportedException.
        /// </summary>
        public string SessionId
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// AlertMsgs and ShowSelectionOnError forward to the parent page, which must be an xcPage
        /// or the cast in ParentPage throws.
        /// </summary>
        public List<string> AlertMsgs
        {
            get
            {
                return ParentPage.AlertMsgs;
            }
            set
            {
                ParentPage.AlertMsgs = value;
            }
        }
        public bool ShowSelectionOnError
        {
            get
            {
                return ParentPage.ShowSelectionOnError;
            }
            set
            {
                ParentPage.ShowSelectionOnError = value;
            }
        }

        /// <summary>
        /// Rebuilds the tree from NodeElements: each element becomes an expanded root, and each
        /// element it enumerates becomes a callback-expandable child. Null or empty NodeElements
        /// leaves the tree empty.
        /// </summary>
        public void BindDataTree()
        {
            RadTreeNode termStoreNode = null;
            xcTree.Nodes.Clear();
            if (NodeElements != null && NodeElements.Count > 0)
            {
                foreach (xcNodeElement xcEle in NodeElements)
                {
                    termStoreNode = new RadTreeNode(xcEle.Name, xcEle.Value.ToString());
                    termStoreNode.Attributes.Add(NODE_KEY, xcEle.Type);
                    termStoreNode.ImageUrl = xcEle.ImageUrl;

                    foreach (xcNodeElement childXcEle in xcEle)
                    {
                        LoadChildElement(termStoreNode, childXcEle);
                    }

                    termStoreNode.Expanded = true;
                    xcTree.Nodes.Add(termStoreNode);
                }
            }
        }

        public List<xcNodeElement> NodeElements
        {
            get
            {
                return nodeElements;
            }
            set
            {
                nodeElements = value;
            }
        }

        public string GetClientId()
        {
            return ClientID;
        }
        #endregion
    }
}
