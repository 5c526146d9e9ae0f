using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Selection;
using System.Data;
using Belvovan.Lib;
using System.Web;
using Belvovan.Core.Logic.DataContract;
using System.Security.Principal;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Services;
using System.Xml;
using Microsoft.SharePoint;
using galsaRio.Logic;
using xcCommon = galsaRio.Logic.Common;

namespace Belvovan.AdminBridge.Logic.CommonProcessing
{
    /// <summary>
    /// Common processing shared by both the selection and the reports classes.
    /// </summary>
    public class SelectionCommonA
    {
        /// <summary>
        /// In the tree selection, when the user select nodes, he can select a site then a web then an item.
        /// This function calculate the node that represents the selection : in this case a web
        /// </summary>
        /// <param name="selection">The current selection</param>
        /// <returns>The new node that better represent the selection</returns>
        public static PTTreeNode getCommonScope(List<PTTreeNode> selection)
        {
            // Stays null on a null or empty selection; the first node seeds it, every later node
            // widens it through CalculateCommonScope.
            PTTreeNode nd = null;
            string sSPGroup = SPAccessC.GetUserName();
            // A null selection returns null without touching any node.
            if (selection == null)
                return null;

             // Impersonating the zero token reverts to the process identity; the finally block
             // undoes it before returning.
             WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero);

            // Every exception, remote ones included, is swallowed here, so callers get the scope
            // reached so far, or null.
            try
            {
                try
                {
                    foreach (PTTreeNode ndSel in selection)
                    {
                        if (nd == null)
                        {
                            nd = ndSel;
                            // A first node below site level (web, list, item, user) is lifted to
                            // its site node so the comparison with later nodes starts from a
                            // container.
                            if (nd.type != "FARM" && nd.type != "WAP" && nd.type != "SITE")
                            {
                                string selSite=ndSel.FARMGUID.ToString();

                                if (SPAccessC.IsHomeFarm(selSite))
                                {
                                    if (SPAccessC.isClientOM)
                                    {
                                        nd = GetCPNodeFromObject("SITE", nd.SITEGUID.ToString(), null, null);
                                    }
                                    else
                                    {
                                        nd = SPAccess.GetSelectionNode("SITE", nd.SITEGUID.ToString(), null, null);
                                    }

                                }
                                else
                                {

                                    // Remote farms are asked through the navigation service, with
                                    // the account from GetUserName read before impersonation
                                    // began.
                                    SelectionDataContract contract = new SelectionDataContract();
                                    contract.Account = sSPGroup;
                                    Navigation.AdjustContractAccount(contract, selSite);

                                    WCFClient navClient = xcCommon.GetWCFClient(selSite, "NavigationService");
                                    navClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                                    navClient.UseServiceClient<INavigationService>(delegate(INavigationService client)
                                        {
                                            // The delegate assigns the captured nd, which still
                                            // holds the first node when the call runs, so its
                                            // SITEGUID is read before the result replaces it.
                                            nd = client.GetSelectionNode(contract, "SITE", nd.SITEGUID.ToString(), null, null);
                                        });
                                }

                            }
                        }
                        else
                        {
                            nd = SelectionCommon.CalculateCommonScope(nd, ndSel);

                            // A common scope at farm level that is not the home farm is replaced
                            // by the farm node its own navigation service returns.
                            if (nd.type == "FARM" && !SPAccessA.IsHomeFarm(nd.FARMGUID))
                            {
                                nd = GetFarmNodeMF(nd); ;
                            }
                        }
                    }
                }
                finally
                {
                    if (wic != null)
                        wic.Undo();
                }
            }
            catch
            {
            }
            return nd;
        }
       
        /// <summary>
        /// Returns null if the service call never runs its delegate.
        /// </summary>
        private static PTTreeNode GetFarmNodeMF(PTTreeNode nd)
        {
            PTTreeNode farmNode = null;

            WCFClient navClient = xcCommon.GetWCFClient(nd.FARMGUID.ToString(), "NavigationService");
            navClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
            navClient.UseServiceClient<INavigationService>(delegate(INavigationService client)
                {
                    farmNode = client.GetFarmNode();
                });

            return farmNode;
        }
        /// <summary>
        /// Home farm nodes are resolved locally; other farms go through their navigation service
        /// under elevated privileges.
        /// </summary>
        public static PTTreeNode GetSelectionNodeMF(string farmGuid, string type, string guid, string siteguid, string webguid)
        {
            PTTreeNode nd = null;

            if (SPAccessC.IsHomeFarm(farmGuid))
            {
                // For lists and libraries the lookup takes the web guid as its key and passes the
                // list guid as a Guid object; other types use their own guid.
                bool bIsList = (type == "LIST" || type == "LIB");
                if (SPAccessC.isClientOM)
                {
                    // new Guid throws a FormatException when guid is not a valid Guid.
                    nd=GetCPNodeFromObject(type, bIsList ? webguid : guid, siteguid, bIsList ? (object)new Guid(guid) : null);
                
                }
                else
                {
                    nd = SPAccess.GetSelectionNode(type, bIsList ? webguid : guid, siteguid, bIsList ? (object)new Guid(guid) : null);
                }

                return nd;
            }
            xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    SelectionDataContract contract = new SelectionDataContract();
                    Navigation.AdjustContractAccount(contract, farmGuid);

                    WCFClient navClient = xcCommon.GetWCFClient(farmGuid, "NavigationService");
                    navClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                    navClient.UseServiceClient<INavigationService>(delegate(INavigationService client)
                    {
                        nd = client.GetSelectionNode(contract, type, guid, siteguid, webguid);
                    });
                });

            return nd;
        }

        /// <summary>
        /// Groups the selection by site guid, one entry per distinct site, keeping the selection
        /// order inside each group.
        /// </summary>
        public static Dictionary<Guid, List<PTTreeNode>> GetSelectionBySite(List<PTTreeNode> selection)
        {
            Dictionary<Guid, List<PTTreeNode>> dictionary = new Dictionary<Guid, List<PTTreeNode>>();

            // A null selection, or one holding only the local farm node, is expanded by
            // SplitFarmSelection before grouping.
            if(selection==null ||
                (selection.Count==1 && selection[0].type=="FARM" && selection[0].guid==SPAccessC.GetFarmId()))
                selection = SPACompatible.SplitFarmSelection(selection);
            
            foreach (Guid guid in selection.Select(x => x.SITEGUID).Distinct())
            {
                dictionary.Add(guid, selection.Where(x => x.SITEGUID == guid).ToList());
            }

            return dictionary;
        }

        /// <summary>
        /// Replaces each user node with its web node in place, drops duplicates, and returns the
        /// lowercased user names joined by commas, or an empty string when no user was selected.
        /// </summary>
        public static string ProcessUsers(List<PTTreeNode> selection)
        {
            // if the user was selected from the tree the operation must try to match
            // the users in the permission list

            List<string> listUsers = new List<string>();
            List<PTTreeNode> newSelection = new List<PTTreeNode>();

            foreach (PTTreeNode nd in selection)
            {
                PTTreeNode newNode = null;

                if (nd.type != "USER")
                {
                    newNode = nd;
                }
                else
                {
                    // The suffix is stripped before normalizing, so a disabled or renamed user
                    // matches its plain name.
                    nd.name = StripUserSuffixes(nd.name);
                    string cname = nd.name.ToLower();
                    string cleanedClaimName = string.Empty;

                    // With ADFS the name is only URL-encoded; otherwise only names containing '|'
                    // are treated as claims.
                    if (SPAccessC.IsADFSEnable())
                    {
                        cleanedClaimName = HttpContext.Current.Server.UrlEncode(nd.name);
                    }
                    else if (cname.Contains('|'))
                    {
                        // Local claims are normalized against the node's own web; remote ones
                        // through that farm's claims utility service.
                        if (SPAccessC.IsHomeFarm(nd.FARMGUID))
                        {
                            using (SPSite cSite = new SPSite(nd.SITEGUID))
                            {
                                using (SPWeb cWeb = cSite.AllWebs[nd.WEBGUID])
                                {
                                    cleanedClaimName = CoreSPCompatible.GetNormalizedNameFromClaim(cWeb, nd.name);
                                }
                            }
                        }
                        else
                        {
                            WCFClient uClient = xcCommon.GetWCFClient(nd.FARMGUID.ToString(), "ClaimsUtilityService");
                            uClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                            uClient.UseServiceClient<IClaimsUtilityService>(delegate(IClaimsUtilityService client)
                            {
                                cleanedClaimName = client.GetNormalizedNameFromClaim(nd);
                            });
                        }
                    }
                    // If normalizing gave nothing, the lowercased plain name is kept.
                    if (!String.IsNullOrEmpty(cleanedClaimName))
                        cname = cleanedClaimName.ToLower();
                    if (!listUsers.Contains(cname))
                        listUsers.Add(cname);
                    // do not add to selection here, but replace the node with the web node
                    newNode = GetSelectionNodeMF(nd.FARMGUID.ToString(), "WEB", nd.WEBGUID.ToString(), nd.SITEGUID.ToString(), nd.WEBGUID.ToString());
                }

                // IsNodeInSelection returns -1 when the node is absent; this keeps one web node
                // even when several users share that web.
                if (SelectionCommon.IsNodeInSelection(newSelection, newNode, false, false) == -1)
                    newSelection.Add(newNode);
            }

            // The list is changed in place so the caller's reference sees the new selection.
            selection.Clear();
            selection.AddRange(newSelection);

            return GetJoinUsers(listUsers);
        }

        private static string GetJoinUsers(List<string> users)
        {
            string sUsers = "";

            if (users.Count > 0)
                sUsers = string.Join(",", users.ToArray());

            return sUsers;
        }

        /// <summary>
        /// Removes the inactive and renamed suffixesfrom users (AD or claims)
        /// </summary>
        /// <param name="sUsersIn">One or more usernames separated by comma</param>
        /// <returns>A comma separated list of usernames</returns>
        public static string StripUserSuffixes(string sUsersIn)
        {
            // The result is lowercased only when no suffix is found; when one is found, the
            // original casing is kept up to it.
            string sUsers = sUsersIn.ToLower();

            int pos = sUsers.IndexOf("("+xcAdminResources.DISABLED.ToLower());

            if (pos < 0)
            {
                pos = sUsers.IndexOf("(" + xcAdminResources.RENAMED.ToLower());
            }

            // A suffix at position 0 leaves the name unchanged, since pos > 0 is required.
            if (pos > 0)
            {
                sUsers = sUsersIn.Substring(0, pos);
            }

            return sUsers;
        }

        /// <summary>
        /// Deserializes xml string to selection
        /// </summary>
        /// <param name="xmlString">Xml string to deserialize</param>
        /// <returns>Selection</returns>
        public static List<PTTreeNode> DeserializeSelection(String xmlString)
        {
            return SelectionCommon.DeserializeSelection(xmlString, GetPTNodeMF);
        }

        private static PTTreeNode GetPTNodeMF(XmlNode nd, String type, String guid)
        {
            string farmid, webguid;
            string siteguid = SelectionCommon.GetNodeParams(nd, out farmid, out webguid);

            return GetSelectionNodeMF(farmid, type, guid, siteguid, webguid);
        }

        /// <summary>
        /// Serializes a list of nodes
        /// </summary>
        /// <param name="nds">Nodes to serialize</param>
        /// <returns>Serialized string</returns>
        public static string SerializeSelection(List<PTTreeNode> nds)
        {
            return SelectionCommon.SerializeSelection(nds);
        }

        /// <summary>
        /// Fills the selection from the DataTable cached under view id plus session id, and returns
        /// true when the node type differs from the previous selection or the selection was empty.
        /// </summary>
        public static bool Add2SelectionFromCachedDataTable(List<PTTreeNode> selection, string sSessionId, string sParmInfo, out int NumberOfRows)
        {
            string sTypeCache = "";

            NumberOfRows = 0;

            // Removes the wrapper: "AddNode(a,b,c)" becomes "a,b,c", dropping 8 leading characters
            // and the closing parenthesis.
            if(sParmInfo.StartsWith("AddNode("))
                sParmInfo = sParmInfo.Trim().Substring(8, sParmInfo.Length - 9);

            List<string> webProcessed = new List<string>();
            List<string> siteProcessed = new List<string>();

            string[] parameters = sParmInfo.Split(',');
            // Assumes at least two parameters; a shorter value throws IndexOutOfRangeException.
            string sViewOid = parameters[1];

            if (parameters.Length > 2)
            {
                sTypeCache = parameters[2];
            }

            string sCacheId = sViewOid + sSessionId;

            PTTreeNode newNode;
            bool bSelectionChanged = false;
            string sWebGuid = "";
            if (!string.IsNullOrEmpty(sCacheId))
            {
                DataTable dt = xcCache.getStoredCacheObject(sCacheId, true) as DataTable;
                if (dt != null)
                {
                    bool bClear = false;
                    bool bDupe = false;
                    int nMaxObjectsForSelection = (int)CoreCommon.xc2long(CoreCommon.getAppSettings("MaxObjectsForSelection"));
                    // A setting of 0, missing or unparsed, means no limit.
                    if (nMaxObjectsForSelection == 0)
                        nMaxObjectsForSelection = int.MaxValue;

                    // Counts rows actually added; the count stored with the cached table can be
                    // stale after a restart.
                    int nNumberOfRows = 0; // We are using this variable, because when MDW is restarted, the cached table will not be recreated from the last assocviewdata call, so count is going to be wrong

                    foreach (DataRow dr in dt.Rows)
                    {
                        bDupe = false;
                        if (sTypeCache == "WEB")
                        {
                            // Rows repeating an already processed web or site are skipped, so each
                            // web or site is added only once.
                            sWebGuid = (string)dr["WEBGUID"];
                            if (xcCommon.isInList(sWebGuid, webProcessed))
                                bDupe = true;
                            webProcessed.Add(sWebGuid);
                        }
                        string siteGuid = (string)dr["SITEGUID"];
                        if (sTypeCache == "SITE")
                        {
                            if (xcCommon.isInList(siteGuid, siteProcessed))
                                bDupe = true;
                            siteProcessed.Add(siteGuid);
                            // For site rows the site guid is used as the node guid.
                            sWebGuid = siteGuid;
                        }
                        if (!bDupe)
                        {
                            newNode = SPAccess.GetSelectionNode(sTypeCache, sWebGuid, siteGuid, null);

                            // The selection is cleared only once, just before the first new node,
                            // so an all-duplicate or empty table leaves it untouched.
                            if (!bClear)
                            {
                                //try to detect the difference between the new selection and the old selection
                                if (selection.Count == 0 || (selection.Count > 0 && selection[0].type != sTypeCache))
                                    bSelectionChanged = true;

                                selection.Clear();
                                bClear = true;
                            }

                            if (newNode != null)
                            {
                                newNode.AllChildren = newNode.IsContainer();
                                string sFarmGuid = "";
                                if (dt.Columns.Contains("FARMGUID"))
                                    sFarmGuid = xcCommon.xc2string(dr["FARMGUID"]);
                                else
                                    sFarmGuid = SPAccess.getFarmGuid().ToString();
                                // The node finally added is resolved again through its own farm;
                                // newNode serves only for the type comparison and the null check.
                                PTTreeNode ptNode = GetSelectionNodeMF(sFarmGuid,sTypeCache, sWebGuid, siteGuid, sWebGuid);

                                nNumberOfRows++;
                                // The row past the limit is counted but not added; NumberOfRows is
                                // then capped, e.g. limit 100 with 150 rows gives 100.
                                if (nNumberOfRows > nMaxObjectsForSelection)
                                    break;

                                selection.Add(ptNode);
                            }
                        }

                    }
                    if (nNumberOfRows > nMaxObjectsForSelection)
                        NumberOfRows = nMaxObjectsForSelection;
                    else
                        NumberOfRows = nNumberOfRows;
                }
            }
            return bSelectionChanged;
        }

        /// <summary>
        /// Get a tree node for a list from the pars args
        /// </summary>
        /// <param name="pars">args</param>
        /// <returns>A tree node</returns>
        public static PTTreeNode GetSelectionListNode(string[] pars, string siteguid)
        {
            return GetListNodeByName(pars[0], pars[3], pars[1], siteguid);
        }

        /// <summary>
        /// Get a tree node for a list that may start with *** when it came from sql
        /// </summary>
        /// <param name="type">Its type</param>
        /// <param name="listnamein">The name of the list, coming from sql database</param>
        /// <param name="webguid">The web guid</param>
        /// <param name="siteguid">The site guid</param>
        /// <returns>A tree node</returns>
        public static PTTreeNode GetListNodeByName(string type, string listnamein, string webguid, string siteguid)
        {

            string parsQuotes = listnamein;
            // A leading "***" on list names from SQL is removed before the lookup.
            if (parsQuotes.StartsWith("***"))
                parsQuotes = parsQuotes.Substring("***".Length);

            return GetCPNodeFromObject(type, webguid, siteguid, parsQuotes);
        }

        /// <summary>
        /// Returns a list of nodes that go from the top (probably a site) down to the requested node
        /// </summary>
        /// <param name="CPURL">Sharepoint site URL</param>
        /// <param name="nd">Node</param>
        /// <returns>List of parent nodes</returns>
        public static List<PTTreeNode> GetNode4Picker(string CPURL, PTTreeNode nd)
        {

            List<PTTreeNode> parents = null;
            if (nd.type == "LISTITEM")
            {
                parents = ListItemsCommonA.GetListItemParents(nd, CPURL);
            }
            else
            {
                string sFarmGuidSelect = nd.FARMGUID.ToString();
                SelectionDataContract contract = new SelectionDataContract();
                contract.NodeIn = nd;

                // Reverts to the process identity while resolving parents; undone in the finally
                // block, and any exception leaves parents null.
                WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero);

                try
                {
                    try
                    {
                        if (SPAccessA.IsHomeFarm(sFarmGuidSelect))
                        {
                            Belvovan.Core.Logic.Selection.Selection cpsels = new Core.Logic.Selection.Selection();

                            parents = SelectionCommonA.GetParentNodes(contract).ToList();

                        }
                        else
                        {
                            Navigation.AdjustContractAccount(contract, sFarmGuidSelect);

                            WCFClient navClient = xcCommon.GetWCFClient(nd.FARMGUID.ToString(), "NavigationService");
                            navClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                            navClient.UseServiceClient<INavigationService>(delegate(INavigationService client)
                                {
                                    parents = client.GetParentNodes(contract).ToList();
                                });
                        }
                    }
                    finally
                    {
                        if (wic != null)
                            wic.Undo();
                    }
                }
                catch
                {
                }
            }
            return parents;
        }
        public static PTTreeNode[] GetParentNodes(SelectionDataContract contract)
        {
            List<PTTreeNode> lParentsList = new List<PTTreeNode>();
            try
            {
                lParentsList = SPAccessA.getParentsList(contract.NodeIn);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception in GetParentNodes", ex);
            }
            return lParentsList.ToArray();
        }


        /// <summary>
        /// Returns wether if the list should be deleted when items were selected.
        /// This function should also work for a site level service policy
        /// </summary>
        /// <returns>True if we should delete the lists</returns>
        public static bool shouldDeleteListIfItemsChosen(xcPage page)
        {
            // The report check reads the query string only for the report page, thanks to the
            // short-circuit order.
            return ((page.GetType().Name == "xcpolicy_aspx") ||
                            (page.GetType().Name == "xcsetcolumnmetadata_aspx") ||
                            (page.GetType().Name == "xcreport_aspx"
                            && page.Request.QueryString["REPORT"] == "xcrRightsByItemUser")); // this order is important
        }

        /// <summary>
        /// Core Treeview processing common to the Crawler and the UI.
        /// </summary>
        /// <param name="selection">Current selection.</param>
        /// <param name="trvMode">Tree view mode.</param>
        /// <param name="list">List of nodes to be add to the selection, according to the changes in the treeview.</param>
        /// <param name="minimumRank">Minimum rank to define these are all nodes, if not, this is a mixed selection.</param>
        /// <param name="page">Current page.</param>
        /// <returns></returns>
        public static bool AddToSelection(List<PTTreeNode> selection, string trvMode, List<PTTreeNode> list, int minimumRank, xcPage page)
        {
            // Default leaf rank 10 when the tree mode sets none of the known ranks.
            int leftInTheTree = 10;

            if (trvMode == "USERMGMNT" || trvMode =="USERMGMNTGROUP")
            {
                leftInTheTree = (int)xc_selection_node_rank.XCSR_WEB;
            }
            else if (trvMode == "LIST" || trvMode == "LIBONLY")
            {
                leftInTheTree = (int)xc_selection_node_rank.XCSR_LIST;
            }
            else if (trvMode == "SITE")
            {
                leftInTheTree = (int)xc_selection_node_rank.XCSR_SITE;
            }


            bool itemsChosen = shouldDeleteListIfItemsChosen(page);

            bool result = SelectionCommon.AddToSelection(selection, list, minimumRank, leftInTheTree, itemsChosen, page.Page);
            // The shared routine leaves the selection in reverse order, and it is flipped back
            // here.
            selection.Reverse();

            return result;
        }

        public static bool DeleteNodeChildren(List<PTTreeNode> selection, PTTreeNode nd)
        {
            bool childrenDeleted = false; 

            // Runs backwards so RemoveAt does not shift entries not yet visited.
            for (int i = selection.Count - 1; i >= 0; i--)
            {
                PTTreeNode ptTest = selection[i];

                // A web removes other webs of the same site whose parent chain contains it.
                if (nd.type == "WEB" && 
                    ptTest.FARMGUID == nd.FARMGUID &&
                    ptTest.SITEGUID == nd.SITEGUID &&
                    ptTest.WEBGUID != nd.WEBGUID)
                {

                    //get the parents of test
                    List<PTTreeNode> parentsList = SPAccessA.getParentsList(ptTest);
                    bool foundParent = false;

                    //loop in the parents of the candidate to see if there is a web parent
                    foreach (PTTreeNode ptTestParent in parentsList)
                    {
                        if (!foundParent &&
                            ptTestParent.isEqual(nd))
                        {
                            foundParent = true;
                            if (!childrenDeleted)
                            {
                                childrenDeleted = true;
                            }
                            selection.RemoveAt(i);
                        }
                    }
                }
                else if (nd.isList() && 
                         ptTest.type == "LISTITEM" &&
                         ptTest.FARMGUID == nd.FARMGUID &&
                         ptTest.SITEGUID == nd.SITEGUID &&
                         ptTest.WEBGUID == nd.WEBGUID &&
                         ptTest.guid == nd.guid     
                    )
                {
                    if (!childrenDeleted)
                    {
                        childrenDeleted = true;
                    }
                    selection.RemoveAt(i);
                }
            }
            return childrenDeleted;
        }

        /// <summary>
        /// Pick a list of "parents" , parents instead of "real parents" because the logic add as parent the "this" node.
        /// For example, in the security advisor in the role tab when the GetVisualParents function call getCollectionsFromSelection
        /// the original version just get the "this" node as the only parent
        /// </summary>
        /// <param name="selection">The selection to filter</param>
        /// <param name="user">The user of the session</param>
        /// <param name="isAction">Used only by CS</param>
        /// <returns></returns>
        public static List<PTTreeNode> GetCollectionsFromSelection(List<PTTreeNode> selection, String user, HttpContext context, Boolean isAction)
        {
            return SelectionCommon.GetCollectionsFromSelection(selection, user, context, isAction);
        }

        /// <summary>
        /// Creates a PTTreeNode based on the given type. The guids for site and web are only extan when we need them.
        /// </summary>
        /// <param name="type">Type of node</param>
        /// <param name="guid">Node guid</param>
        /// <param name="siteguid">Node site guid</param>
        /// <param name="o">Object to cast</param>
        /// <returns>Node created</returns>
        public static PTTreeNode GetCPNodeFromObject(string type, string guid, string siteguid, object o)
        {
            return SelectionCommon.GetCPNodeFromObject(type, guid, siteguid, o);
        }
    }


}
