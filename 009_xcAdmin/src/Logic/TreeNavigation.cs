/*
 * Connects a page's RadTreeView to the Navigation engine. SyncNav copies this object's settings
 * into the engine, the engine returns tree XML, and the XML elements become RadTreeNodes. Every
 * created node gets an id from a per-page counter (NextId). That id is the RadTreeNode's Value,
 * the "id" attribute of its XML element and its key in FarmNodes, so every later lookup goes from
 * a tree node back through that dictionary. FarmNodes and the counter live in the page's
 * Properties under sNodesKey. Clearing or refreshing a tree removes its ids from FarmNodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Belvovan.AdminBridge.Logic.Data;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.Navigation;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Microsoft.SharePoint.Administration;
using Telerik.Web.UI;

namespace xcAdmin.Logic
{
    /// <summary>
    /// The page side of the navigation tree: keeps the tree settings of a page, asks the Navigation
    /// engine for the tree XML and turns it into RadTreeNodes (node value = node id, the node's
    /// PTTreeNode kept in FarmNodes), with context menus built from the type actions.
    /// </summary>
    public class TreeNavigation
    {
        /// <summary>
        /// These are the same switch objects as the engine's and the common ones, so one switch
        /// setting controls tracing on both sides.
        /// </summary>
        public static TraceSwitch NavigationTimingSwitch = Navigation.NavigationTimingSwitch;
        public static TraceSwitch NavigationSwitch = CoreCommon.NavigationSwitch;

        /// <summary>
        /// Created in the constructor with the site root path and the current user name; all tree
        /// XML, node info and type actions come from it.
        /// </summary>
        public Navigation nav;
        xcPage page;
        /// <summary>
        /// Prefix of every page property this instance uses: the node dictionary itself, the id
        /// counter (plus "treegenerator") and the names ResetNextGenerator resets. Two trees built
        /// with the same key share one dictionary and one counter.
        /// </summary>
        string sNodesKey;

        /// <summary>
        /// These settings reach the engine only when SyncNav next runs, which the engine-calling
        /// methods below do first.
        /// </summary>
        public string sCurrentUser;
        public CPURLZone CPZone;
        public CPUserValues oUser;
        public bool allowListsAndSites;
        public bool allowMixedTypes = true;
        public bool allowGroupsChecked;
        public bool chooseitems;
        public bool AddCount;
        public bool AddContextMenus = true;
        public bool EnableContextMenus = true;
        public bool UseSecurityTrimming = true;
        public bool isRibbon;
        public int minimumRank;
        public int iMenuItemId = -1;
        public string CPURL = "";
        public string sMenuControlId = "";
        public List<Guid> AvailableOnlySites = new List<Guid>();
        public List<Guid> BAAccessibleSC = new List<Guid>();
        string mode = "NAVIGATION";

        public TreeNavigation(xcPage apage) : this(apage, null, "FarmNodes")
        {
        }

        /// <summary>
        /// The user, zone, user values and URL are read back from the new engine, so this object
        /// starts with the engine's values. The page may be null; the session id is then empty and
        /// FarmNodes keeps nothing between calls.
        /// </summary>
        public TreeNavigation(xcPage apage, string treeId, string nodesKey)
        {
            page = apage;
            sMenuControlId = treeId ?? "";
            sNodesKey = nodesKey;
            nav = new Navigation(System.Web.Hosting.HostingEnvironment.MapPath("~"), SPAccessC.GetUserName());
            nav.SessionId = page == null ? "" : page.SessionId;
            sCurrentUser = nav.sCurrentUser;
            CPZone = SPAccessC.GetCPURLZone(nav.CPZone);
            oUser = nav.oUser;
            CPURL = nav.CPURL;
        }

        public string Mode
        {
            get { return mode; }
            set
            {
                // Any mode other than NAVIGATION or CHILD forces the zone to Default. Setting Mode
                // back later does not restore the earlier zone.
                mode = value;
                if (mode != "NAVIGATION" && mode != "CHILD")
                    CPZone = CPURLZone.Default;
            }
        }

        /// <summary>The PTTreeNode of each RadTreeNode of this tree, by node id.</summary>
        public Dictionary<int, PTTreeNode> FarmNodes
        {
            get
            {
                // Without a page a new empty dictionary is returned on each call, so nodes added
                // through it are not kept.
                Dictionary<int, PTTreeNode> nodes = page == null ? null : page.Properties[sNodesKey] as Dictionary<int, PTTreeNode>;
                if (nodes == null)
                {
                    nodes = new Dictionary<int, PTTreeNode>();
                    if (page != null)
                        page.Properties[sNodesKey] = nodes;
                }
                return nodes;
            }
        }

        /// <summary>
        /// This is a one-way copy onto the engine; values the engine changes are not read back.
        /// Enum.Parse maps the zone by name, for example CPURLZone.Default to SPUrlZone.Default,
        /// and throws ArgumentException for a name SPUrlZone lacks. An empty CPURL leaves the
        /// engine's URL unchanged.
        /// </summary>
        void SyncNav()
        {
            nav.Mode = Mode;
            nav.CPZone = (SPUrlZone)Enum.Parse(typeof(SPUrlZone), CPZone.ToString());
            nav.sCurrentUser = sCurrentUser;
            nav.allowListsAndSites = allowListsAndSites;
            nav.allowMixedTypes = allowMixedTypes;
            nav.chooseitems = chooseitems;
            nav.AddCount = AddCount;
            nav.AddContextMenus = AddContextMenus;
            nav.iMenuItemId = iMenuItemId;
            if (!string.IsNullOrEmpty(CPURL))
                nav.CPURL = CPURL;
        }

        public bool isActionMode()
        {
            SyncNav();
            return nav.isActionMode();
        }

        public void WriteTrace(TraceLevel tr, string sMsg)
        {
            nav.WriteTrace(tr, sMsg);
        }

        #region Node ids

        /// <summary>
        /// Page property holding the next id to try; with the default key its name is
        /// "FarmNodestreegenerator".
        /// </summary>
        string GeneratorKey { get { return sNodesKey + "treegenerator"; } }

        /// <summary>
        /// Sets the page property sNodesKey + name to 0, so ResetNextGenerator("treegenerator")
        /// restarts the counter that NextId reads. It does nothing without a page.
        /// </summary>
        public void ResetNextGenerator(string name)
        {
            if (page != null)
                page.Properties[sNodesKey + name] = 0;
        }

        /// <summary>
        /// Starts at the stored counter (0 if unset), skips ids already in FarmNodes and stores the
        /// id after the one returned. Example: counter 5 with nodes 5 and 6 present returns 7 and
        /// stores 8. An id held in FarmNodes is therefore never handed out twice, even after a
        /// reset. Without a page every call returns 0.
        /// </summary>
        int NextId()
        {
            int next = 0;
            if (page != null && page.Properties[GeneratorKey] != null)
                next = (int)page.Properties[GeneratorKey];
            while (FarmNodes.ContainsKey(next))
                next++;
            if (page != null)
                page.Properties[GeneratorKey] = next + 1;
            return next;
        }

        #endregion

        #region Node information

        /// <summary>
        /// Adds the XML element and its "id" attribute to the engine's node info. A non-numeric id
        /// makes int.Parse throw; without the attribute, iNodeId keeps the engine's value.
        /// </summary>
        public PTTreeNode getNodeInfo(XmlNode node)
        {
            PTTreeNode nd = nav.getNodeInfo(node);
            nd.xmlNode = node;
            if (node.Attributes["id"] != null)
                nd.iNodeId = int.Parse(node.Attributes["id"].Value);
            return nd;
        }

        /// <summary>
        /// The Value holds the id set by createNode. The result is null for a null node or for an
        /// id no longer in FarmNodes, for example after ClearTree; a non-numeric Value throws.
        /// </summary>
        public PTTreeNode getNodeInfo(RadTreeNode node)
        {
            if (node == null)
                return null;
            PTTreeNode nd;
            FarmNodes.TryGetValue(int.Parse(node.Value), out nd);
            return nd;
        }

        public List<PTTreeNode> getNodesInfo(IList<RadTreeNode> nodes)
        {
            // Nodes with no PTTreeNode are dropped, so the result can be shorter than the input.
            List<PTTreeNode> ret = new List<PTTreeNode>();
            foreach (RadTreeNode node in nodes)
            {
                PTTreeNode nd = getNodeInfo(node);
                if (nd != null)
                    ret.Add(nd);
            }
            return ret;
        }

        public string getImagebyType(string type)
        {
            return CoreCommon.getImagebyType(type);
        }

        /// <summary>The farm, web application or site collection above the node that a search starts from.</summary>
        public PTTreeNode GetActionParent(PTTreeNode nd)
        {
            // Walks up by iParentId through FarmNodes. The parent != nd test stops a node listed
            // as its own parent from recursing forever. The result is null when the chain ends
            // first, for example at a top node whose iParentId is -1, which NextId never hands
            // out.
            if (nd.type == PTGlobals.NT_FARM || nd.type == "WAP" || nd.type == PTGlobals.NT_SITE)
                return nd;
            PTTreeNode parent;
            if (FarmNodes.TryGetValue(nd.iParentId, out parent) && parent != nd)
                return GetActionParent(parent);
            return null;
        }

        public bool HasPermissionToRun(RadTreeNode node, bool blnAction, bool blnReport)
        {
            // Unknown or disabled nodes give false. A site node needs a live check that the user
            // administers its site collection, but only while the engine postpones security
            // trimming and the user is not a business administrator; every other enabled node
            // passes.
            PTTreeNode nd = getNodeInfo(node);
            if (nd == null)
                return false;
            if (!nd.isEnabled())
                return false;
            if (nd.type == PTGlobals.NT_SITE && nav.PostponeSecuritytrim && !oUser.isUserBusinessAdministrator)
                return SPAccessClient.IsUserSCAdmin(nd.guid, nd.url, sCurrentUser, false);
            return true;
        }

        #endregion

        #region Tree XML

        public List<XmlDocument> BuildXmlTree(bool isFull, string sUser, string farmGuid, bool blnShowGroupsNoPerms)
        {
            SyncNav();
            // Always a one-element list holding the whole tree from the farm down; an empty sUser
            // means the current user.
            return new List<XmlDocument> { nav.BuildXmlTree(isFull, "FARM", "a", "", "", "", false, string.IsNullOrEmpty(sUser) ? sCurrentUser : sUser, blnShowGroupsNoPerms) };
        }

        public XmlDocument BuildXmlTree(string topType, string topGuid, string sNamePattern, string sURLPattern,
            string sGroupPattern, bool blnTopNodeOnly, string farmGuid, bool blnShowGroupsNoPerms)
        {
            SyncNav();
            return nav.BuildXmlTree(true, topType, topGuid, sNamePattern, sURLPattern, sGroupPattern, blnTopNodeOnly, sCurrentUser, blnShowGroupsNoPerms);
        }

        public XmlElement createXMLNode(XmlDocument xmldoc, bool cached, string sName, string sURL, string sType,
            Guid guid, int iParentId, string actionId, Dictionary<string, string> auxResc, ref int iNodeId)
        {
            // The id the engine writes into iNodeId is replaced by one from this page's counter
            // and written to the "id" attribute, so the XML matches the ids FarmNodes uses. The
            // node is not added to FarmNodes here.
            XmlElement xe = nav.createXMLNode(xmldoc, cached, sName, sURL, sType, guid, iParentId, actionId, auxResc, ref iNodeId);
            iNodeId = NextId();
            xe.SetAttribute("id", iNodeId.ToString());
            return xe;
        }

        public void getLists(XmlNode node, PTTreeNode nd, string sUser)
        {
            SyncNav();
            nav.GetLists(node, nd, string.IsNullOrEmpty(sUser) ? sCurrentUser : sUser);
        }

        public void PopulateTypes()
        {
            SyncNav();
            nav.PopulateTypes(false);
        }

        public bool ProcessExclusions(PTAction action, PTTreeNode nd)
        {
            // The engine's exclusion check decides first. With no node, passing that check is
            // enough; otherwise the action must also accept the node for this user and zone.
            if (!nav.ProcessExclusions(action, false))
                return false;
            return nd == null || action.ProceedWithAction(nd, oUser, CPZone);
        }

        static string Culture()
        {
            // A lower-cased IETF tag such as "en-us". It is part of the cache keys, so each
            // culture has its own action lists.
            return System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLower();
        }

        public Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> getTypeActions()
        {
            // Looks in the cache under "TypeActions" + the lower-cased user + the culture. On a
            // miss it runs the engine's PopulateTypes(true) and reads the same key again. The
            // result is keyed by node type, then by folder name (sorted), then by action. It is
            // never null: an empty dictionary comes back when the cache still has nothing.
            var actions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>)
                Belvovan.CommonCore.xcCache.getStoredCacheObject("TypeActions" + sCurrentUser.ToLower() + Culture(), false);
            if (actions == null)
            {
                nav.PopulateTypes(true);
                actions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>)
                    Belvovan.CommonCore.xcCache.getStoredCacheObject("TypeActions" + sCurrentUser.ToLower() + Culture(), false);
            }
            return actions ?? new Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>();
        }

        public Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> getSiteAdminTypeActions()
        {
            // Follows the same pattern as getTypeActions, with its own cache key and
            // PopulateSiteAdminTypes filling the cache.
            string key = "SiteAdminTypeActions" + sCurrentUser.ToLower() + Culture();
            var actions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>)
                Belvovan.CommonCore.xcCache.getStoredCacheObject(key, false);
            if (actions == null)
            {
                nav.PopulateSiteAdminTypes();
                actions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>)
                    Belvovan.CommonCore.xcCache.getStoredCacheObject(key, false);
            }
            return actions ?? new Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>();
        }

        /// <summary>The name under which the whole farm tree is asked for.</summary>
        const string FullFarmTree = "FullFarm";

        /// <summary>
        /// The XML of a tree: the document stored in the page under the name, else the whole farm
        /// tree (FullFarm), else the menu file of that name (App_Data, with its _custom merge when
        /// blnCustomize).
        /// </summary>
        XmlDocument GetTreeDocument(string name, bool blnCustomize)
        {
            // A document stored in the page under the name takes precedence, even over FullFarm.
            XmlDocument doc = page == null ? null : page.Properties[name] as XmlDocument;
            if (doc != null)
                return doc;
            SyncNav();
            if (name == FullFarmTree)
                return nav.BuildXmlTree(true, "FARM", "a", "", "", "", false, sCurrentUser, false);
            try
            {
                doc = nav.GetCustomizedTree(name, blnCustomize);
            }
            catch (Exception ex)
            {
                // A failed load is traced as a warning and gives an empty document, so callers
                // never get null but may see no DocumentElement.
                WriteTrace(TraceLevel.Warning, "Tree " + name + " could not be loaded: " + ex.Message);
            }
            return doc ?? new XmlDocument();
        }

        /// <summary>The tree's nodes written back as tree XML (one Item element per node, nested).</summary>
        public XmlDocument RebuildXmlTree(RadTreeView tree)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Items");
            foreach (RadTreeNode node in tree.Nodes)
                RebuildNode(doc, root, node, -1);
            // A single top node becomes the document element itself, several are wrapped in an
            // Items element, and an empty tree gives an empty document. Top nodes are written with
            // parent id -1.
            if (root.ChildNodes.Count == 1)
                doc.AppendChild(root.FirstChild);
            else if (root.ChildNodes.Count > 1)
                doc.AppendChild(root);
            return doc;
        }

        void RebuildNode(XmlDocument doc, XmlNode parent, RadTreeNode node, int iParentId)
        {
            PTTreeNode nd = getNodeInfo(node);
            if (nd == null)
                return;
            // Works on a clone, so setting iParentId to the rebuilt parent leaves the stored
            // PTTreeNode unchanged. A node with no PTTreeNode is skipped together with every node
            // under it, and the tree's current image overrides the node's own.
            PTTreeNode copy = nd.clone();
            copy.iParentId = iParentId;
            XmlElement el = copy.CreateXmlElement(doc);
            el.SetAttribute("id", nd.iNodeId.ToString());
            if (!string.IsNullOrEmpty(node.ImageUrl))
                el.SetAttribute("image", node.ImageUrl);
            parent.AppendChild(el);
            foreach (RadTreeNode child in node.Nodes)
                RebuildNode(doc, el, child, nd.iNodeId);
        }

        #endregion

        #region RadTreeView building

        public XmlDocument populateTreeFromXML(RadTreeView tree, string name)
        {
            // Defaults: customized, not expanded, root kept as a node.
            return populateTreeFromXML(tree, name, true, false, false);
        }

        public XmlDocument populateTreeFromXML(RadTreeView tree, string name, bool blnCustomize, bool blnExpand)
        {
            return populateTreeFromXML(tree, name, blnCustomize, blnExpand, false);
        }

        /// <summary>Fills the tree from the named tree XML; with blnSkipRoot the root's children are the top nodes.</summary>
        public XmlDocument populateTreeFromXML(RadTreeView tree, string name, bool blnCustomize, bool blnExpand, bool blnSkipRoot)
        {
            XmlDocument doc = GetTreeDocument(name, blnCustomize);
            // ClearTree runs first, so the previous nodes' ids leave FarmNodes. A missing or empty
            // document leaves the tree empty.
            ClearTree(tree);
            if (doc.DocumentElement != null)
            {
                if (blnSkipRoot)
                {
                    foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                        AddTopNode(tree, child, blnExpand);
                }
                else
                {
                    AddTopNode(tree, doc.DocumentElement, blnExpand);
                }
            }
            return doc;
        }

        public void populateTreeFromXML(RadTreeView tree, List<XmlDocument> docs, bool blnExpand)
        {
            populateTreeFromXML(tree, docs, blnExpand, false);
        }

        public void populateTreeFromXML(RadTreeView tree, List<XmlDocument> docs, bool blnExpand, bool blnSkipRoot)
        {
            // All documents go into one tree in list order, and null or rootless documents are
            // skipped. Unlike the named overload, nothing is returned.
            ClearTree(tree);
            foreach (XmlDocument doc in docs)
            {
                if (doc == null || doc.DocumentElement == null)
                    continue;
                if (blnSkipRoot)
                {
                    foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                        AddTopNode(tree, child, blnExpand);
                }
                else
                {
                    AddTopNode(tree, doc.DocumentElement, blnExpand);
                }
            }
        }

        /// <summary>Empties the tree and forgets its nodes.</summary>
        void ClearTree(RadTreeView tree)
        {
            // Ids are read from the nodes' Values, so they must be removed while the nodes still
            // exist; clearing the tree first would leave stale entries in FarmNodes.
            foreach (RadTreeNode node in tree.GetAllNodes())
                FarmNodes.Remove(int.Parse(node.Value));
            tree.Nodes.Clear();
        }

        void AddTopNode(RadTreeView tree, XmlNode xml, bool blnExpand)
        {
            // Text, comment and other non-element nodes are ignored.
            if (xml.NodeType != XmlNodeType.Element)
                return;
            if (xml.Attributes["type"] == null)
            {
                // a container element (e.g. the Menus root of a menu file): its items are the top nodes
                foreach (XmlNode child in xml.ChildNodes)
                    AddTopNode(tree, child, blnExpand);
                return;
            }
            // The whole sub-tree is built at once, with -1 as the parent id.
            RadTreeNode node = createNodeFromXML(xml, null, -1, true, tree);
            if (node != null)
            {
                tree.Nodes.Add(node);
                if (blnExpand)
                    node.ExpandChildNodes();
            }
        }

        /// <summary>A RadTreeNode for the PTTreeNode, under parent when given; iNodeId gets the new node's id.</summary>
        public RadTreeNode createNode(PTTreeNode nd, RadTreeNode parent, ref int iNodeId)
        {
            // The node is registered in FarmNodes under its new id. The RadTreeNode's Value is
            // that id as text, which is how getNodeInfo finds it again.
            iNodeId = NextId();
            nd.iNodeId = iNodeId;
            // The parent's Value is its id, so iParentId links the two entries in FarmNodes.
            if (parent != null)
                nd.iParentId = int.Parse(parent.Value);
            FarmNodes[iNodeId] = nd;

            if (string.IsNullOrEmpty(nd.image))
                nd.image = getImagebyType(nd.type);
            RadTreeNode node = new RadTreeNode(nd.name, iNodeId.ToString());
            node.ImageUrl = nd.image;
            node.ToolTip = nd.url;
            node.Category = nd.type;
            node.Attributes["RibbonType"] = nd.type;
            node.Checkable = MenuCommon.isNodeCheckable(nd, this);
            // A node marked as taking all its children shows as checked; GetPickerSelection reads
            // the check back into AllChildren.
            node.Checked = nd.AllChildren;
            node.EnableContextMenu = nd.isContextMenuEnabled();
            // These types fetch their children from the server when expanded. createNodeFromXML
            // switches a node to client-side once it already has children.
            if (nd.IsContainer() || nd.type == PTGlobals.NT_FARM || nd.type == "WAP" || nd.type == PTGlobals.NT_SITE || nd.type == PTGlobals.NT_WEB)
                node.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
            if (parent != null)
                parent.Nodes.Add(node);
            return node;
        }

        /// <summary>The RadTreeNode (and its sub-tree when blnRecursive) of a tree XML node.</summary>
        public RadTreeNode createNodeFromXML(XmlNode xml, RadTreeNode parent, int iParentId, bool blnRecursive, RadTreeView tree)
        {
            // Non-elements and elements without a "type" attribute give null, so a recursive build
            // skips them and everything under them.
            if (xml.NodeType != XmlNodeType.Element || xml.Attributes["type"] == null)
                return null;
            PTTreeNode nd = getNodeInfo(xml);
            int iNodeId = -1;
            RadTreeNode node = createNode(nd, parent, ref iNodeId);
            // Replaces the parent id that createNode took from the parent's Value with the given
            // one; for top nodes this is -1.
            nd.iParentId = iParentId;
            // Writes the new id into the XML so the element, the RadTreeNode and FarmNodes agree.
            // PopulateNodefromXML later sends this XML to the engine.
            if (xml is XmlElement)
                ((XmlElement)xml).SetAttribute("id", iNodeId.ToString());
            // Menus are attached only when both flags allow it.
            if (AddContextMenus && EnableContextMenus)
                AddContextMenuNode(tree, nd, node);
            if (blnRecursive)
            {
                foreach (XmlNode child in xml.ChildNodes)
                    createNodeFromXML(child, node, iNodeId, true, tree);
                // Once the node has children there is nothing left to fetch, so its expansion
                // stays on the client.
                if (node.Nodes.Count > 0)
                    node.ExpandMode = TreeNodeExpandMode.ClientSide;
            }
            return node;
        }

        public bool PopulateNodefromXML(RadTreeView tree, RadTreeNode node, bool expanded, bool blnRefresh)
        {
            return PopulateNodefromXML(tree, node, expanded, blnRefresh, false);
        }

        /// <summary>
        /// Loads the children of a node on demand: the engine's PopulateNode fills the node's XML
        /// (by its type: web application, site, web, folders, groups, lists; the farm is rebuilt),
        /// and its XML children become nodes. False when the node came back disabled (no rights).
        /// </summary>
        public bool PopulateNodefromXML(RadTreeView tree, RadTreeNode node, bool expanded, bool blnRefresh, bool blnShowGroupsNoPerms)
        {
            PTTreeNode nd = getNodeInfo(node);
            // A node that did not come from tree XML has no xmlNode and cannot be filled.
            if (nd == null || nd.xmlNode == null)
                return false;
            // The children are copied to a list because they are removed inside the loop. Without
            // blnRefresh, a node that already has children is left unchanged and true is returned
            // at once. With blnRefresh, every child and its sub-tree leave FarmNodes and the tree.
            foreach (RadTreeNode child in node.Nodes.Cast<RadTreeNode>().ToList())
            {
                if (!blnRefresh)
                    return true;
                foreach (RadTreeNode sub in child.GetAllNodes())
                    FarmNodes.Remove(int.Parse(sub.Value));
                FarmNodes.Remove(int.Parse(child.Value));
                child.Remove();
            }
            SyncNav();
            // The engine receives the node's current XML, which carries the ids written by
            // createNodeFromXML, along with the user, session and mode settings. It answers with
            // the filled node as XML.
            NavigationDataContract contract = new NavigationDataContract();
            contract.Account = sCurrentUser;
            contract.User = sCurrentUser;
            contract.SessionId = nav.SessionId;
            contract.Mode = Mode;
            contract.AddCount = AddCount;
            contract.Node = nd.xmlNode.OuterXml;
            contract.Refresh = blnRefresh;
            contract.IsShowGroupsWithOutPerms = blnShowGroupsNoPerms;
            XmlDocument filled = new XmlDocument();
            // LoadXml throws when the answer is not well-formed XML.
            filled.LoadXml(nav.PopulateNode(contract));

            // The stored XML node's children are replaced by the answer's children. ImportNode is
            // needed because those children belong to another document.
            XmlNode target = nd.xmlNode;
            while (target.HasChildNodes)
                target.RemoveChild(target.FirstChild);
            foreach (XmlNode child in filled.DocumentElement.ChildNodes)
                target.AppendChild(target.OwnerDocument.ImportNode(child, true));
            // An image the engine sets on the node itself replaces the image in the PTTreeNode,
            // the XML and the tree.
            if (filled.DocumentElement.Attributes["image"] != null && target is XmlElement)
            {
                nd.image = filled.DocumentElement.Attributes["image"].Value;
                ((XmlElement)target).SetAttribute("image", nd.image);
                node.ImageUrl = nd.image;
            }

            // Only one level of nodes is created. Deeper XML stays in the stored document until
            // that child is populated in turn, which replaces it; container children keep
            // server-side expansion until then.
            foreach (XmlNode child in target.ChildNodes)
                createNodeFromXML(child, node, nd.iNodeId, false, tree);
            // Client-side mode keeps the tree from calling back for this node again.
            node.ExpandMode = TreeNodeExpandMode.ClientSide;
            node.Expanded = true;
            // Returns the node's enabled state after filling; the children are added even when it
            // is false.
            return nd.isEnabled();
        }

        public void cleanTree(RadTreeView tree)
        {
            ClearTree(tree);
        }

        #endregion

        #region Selection

        public List<PTTreeNode> GetSelectionFromTree(RadTreeView tree)
        {
            // With checkboxes the checked nodes count, falling back to the selected nodes when
            // none is checked. Nodes unknown to FarmNodes are dropped.
            IList<RadTreeNode> nodes = tree.CheckBoxes ? tree.CheckedNodes : tree.SelectedNodes;
            if (nodes.Count == 0)
                nodes = tree.SelectedNodes;
            return getNodesInfo(nodes);
        }

        /// <summary>
        /// The nodes chosen in a picker (result) tree. The parents added only to show a chosen node's
        /// path are disabled or have the chosen nodes under them; a checked node takes all its children.
        /// </summary>
        public List<PTTreeNode> GetPickerSelection(RadTreeView tree)
        {
            List<PTTreeNode> ret = new List<PTTreeNode>();
            foreach (RadTreeNode node in tree.GetAllNodes())
            {
                PTTreeNode nd = getNodeInfo(node);
                if (nd == null || !nd.isEnabled())
                    continue;
                // Disabled nodes are skipped. A leaf, or a checkable node that is checked, is
                // chosen, and leaves under a checked node are returned too because every node is
                // visited. Example: a checked site with two unchecked leaf webs gives three
                // entries, and only the site has AllChildren true.
                if (node.Nodes.Count == 0 || (node.Checkable && node.Checked))
                {
                    nd.AllChildren = node.Checkable && node.Checked;
                    ret.Add(nd);
                }
            }
            return ret;
        }

        /// <summary>
        /// The webs of the groups chosen in the picker (result) tree; groups gets the chosen group ids
        /// of each web (by site guid where the group has no web).
        /// </summary>
        public List<Guid> GetSelectedSites(Dictionary<Guid, List<int>> groups)
        {
            List<Guid> ret = new List<Guid>();
            // Reads FarmNodes rather than a tree, so every group node the page still holds under
            // this key counts. A group with an image is skipped when disabled; a group without an
            // image is kept whatever its state.
            foreach (PTTreeNode nd in FarmNodes.Values)
            {
                if (nd.type != "GROUP" || (nd.image != null && !nd.isEnabled()))
                    continue;
                // Example: a group with no web guid and site guid S is listed under S. Two nodes
                // of group 7 under S add 7 once and S once.
                Guid web = nd.WEBGUID != Guid.Empty ? nd.WEBGUID : nd.SITEGUID;
                List<int> ids;
                if (!groups.TryGetValue(web, out ids))
                {
                    ids = new List<int>();
                    groups[web] = ids;
                }
                if (!ids.Contains(nd.GroupId))
                    ids.Add(nd.GroupId);
                if (!ret.Contains(web))
                    ret.Add(web);
            }
            return ret;
        }

        #endregion

        #region Context menus

        public static RadContextMenu FindMenuByID(RadTreeView tree, string id)
        {
            foreach (RadTreeViewContextMenu menu in tree.ContextMenus)
                if (menu.ID == id)
                    return menu;
            return null;
        }

        void FillMenu(IRadMenuItemContainer menu, SortedDictionary<string, Dictionary<string, PTAction>> folders, bool blnNoExclusions)
        {
            // A folder's item is created only when its first action passes, so a folder whose
            // actions are all separators or excluded leaves no empty entry. Each action item's
            // Value is the action id, and its image comes from the action type.
            foreach (KeyValuePair<string, Dictionary<string, PTAction>> folder in folders)
            {
                RadMenuItem parent = null;
                foreach (PTAction action in folder.Value.Values)
                {
                    if (action.actiontype == "SEPARATOR")
                        continue;
                    if (!blnNoExclusions && !ProcessExclusions(action, null))
                        continue;
                    if (parent == null)
                    {
                        parent = new RadMenuItem(folder.Key);
                        parent.PostBack = false;
                        menu.Items.Add(parent);
                    }
                    RadMenuItem item = new RadMenuItem(action.name);
                    item.Value = action.id;
                    item.ToolTip = action.toolTip;
                    item.ImageUrl = getImagebyType(action.actiontype);
                    parent.Items.Add(item);
                }
            }
        }

        public void CreateActionMenu(RadMenu menu, string type, Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> typeActions)
        {
            CreateActionMenu(menu, type, typeActions, false);
        }

        public void CreateActionMenu(RadMenu menu, string type, Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> typeActions, bool blnNoExclusions)
        {
            // The menu is cleared first; a type with no actions leaves it empty.
            menu.Items.Clear();
            SortedDictionary<string, Dictionary<string, PTAction>> folders;
            if (typeActions.TryGetValue(type, out folders))
                FillMenu(menu, folders, blnNoExclusions);
        }

        /// <summary>One context menu a node type (ID: type + "Menu") with that type's actions.</summary>
        public void AddContextMenuItems(RadTreeView tree)
        {
            // Existing menus are removed first, so with EnableContextMenus off the tree ends with
            // none. Actions are checked for exclusions with no node. Each ID is type + "Menu", the
            // same name AddContextMenuNode looks for.
            tree.ContextMenus.Clear();
            if (!EnableContextMenus)
                return;
            foreach (KeyValuePair<string, SortedDictionary<string, Dictionary<string, PTAction>>> type in getTypeActions())
            {
                RadTreeViewContextMenu menu = new RadTreeViewContextMenu();
                menu.ID = type.Key + "Menu";
                FillMenu(menu, type.Value, false);
                tree.ContextMenus.Add(menu);
            }
        }

        public void AddContextMenuNode(RadTreeView tree, PTTreeNode nd, RadTreeNode node)
        {
            // Disabled nodes get no menu.
            if (!nd.isContextMenuEnabled())
            {
                node.EnableContextMenu = false;
                return;
            }
            node.ContextMenuID = nd.type + "Menu";
            // Enabled when there is no tree, when the menu for the node's type exists, or when the
            // tree has no menus at all. A type with no menu in a tree that has menus stays
            // disabled.
            node.EnableContextMenu = tree == null || FindMenuByID(tree, node.ContextMenuID) != null || tree.ContextMenus.Count == 0;
        }

        #endregion
    }
}
