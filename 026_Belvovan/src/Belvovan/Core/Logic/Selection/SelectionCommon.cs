using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Data;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Selection
{
    /// <summary>
    /// Selection processing of the engine. The scope and user helpers it shares with the bridge are
    /// SelectionCommonA's; the selection's xml form (an "Items" element of the nodes' "Item"
    /// elements) is read and written here.
    /// </summary>
    public class SelectionCommon : SelectionCommonA
    {
        /// <summary>
        /// The GUID, NAME and TOOLTIP entries of each level from the farm down to the object.
        /// </summary>
        public static Dictionary<string, string> populateAuxRes(object passedObject)
        {
            return NavAccess.populateAuxRes(passedObject);
        }

        public static new string SerializeSelection(List<PTTreeNode> nds)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Items");
            doc.AppendChild(root);
            if (nds != null)
            {
                foreach (PTTreeNode nd in nds)
                    root.AppendChild(nd.CreateXmlElement(doc));
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Reads the nodes of a serialized selection. Each node is rebuilt by getNode from its type and
        /// guid, keeping whether it was saved with all its children; where getNode gives none, the node
        /// is taken as it was saved.
        /// </summary>
        public static List<PTTreeNode> DeserializeSelection(string xmlString, Func<XmlNode, string, string, PTTreeNode> getNode)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            if (string.IsNullOrEmpty(xmlString))
                return selection;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            int i = 0;
            foreach (XmlNode item in doc.DocumentElement.ChildNodes)
            {
                if (item.NodeType != XmlNodeType.Element)
                    continue;
                PTTreeNode saved = new PTTreeNode(i++, item);
                PTTreeNode nd = null;
                if (getNode != null)
                    nd = getNode(item, saved.type, saved.guid == Guid.Empty ? "" : saved.guid.ToString());
                if (nd == null)
                    nd = saved;
                nd.AllChildren = saved.AllChildren;
                selection.Add(nd);
            }
            return selection;
        }

        /// <summary>
        /// The farm and web guids a serialized node carries; returns its site guid.
        /// </summary>
        public static string GetNodeParams(XmlNode nd, out string farmid, out string webguid)
        {
            PTTreeNode node = new PTTreeNode(0, nd);
            farmid = node.FARMGUID.ToString();
            webguid = node.WEBGUID.ToString();
            return node.SITEGUID.ToString();
        }

        /// <summary>
        /// The selected node of the given type and guid in that web, site and farm, or null.
        /// </summary>
        public static PTTreeNode IsNodeInSelection(List<PTTreeNode> selection, string type, Guid guid, Guid webGuid, Guid siteGuid, Guid farmGuid)
        {
            if (selection == null)
                return null;
            return selection.FirstOrDefault(nd => nd.type == type && nd.guid == guid && nd.WEBGUID == webGuid
                && nd.SITEGUID == siteGuid && (nd.FARMGUID == Guid.Empty || nd.FARMGUID == farmGuid));
        }

        /// <summary>
        /// True when a node of one of the types is selected.
        /// </summary>
        public static bool IsTypeInSelection(List<string> types, List<PTTreeNode> selection)
        {
            if (types == null || selection == null)
                return false;
            return selection.Any(nd => types.Contains(nd.type));
        }
    

        /// <summary>
        /// The nodes of the selection the operation may run on: none of a level the operation leaves
        /// out (levelexclude), only home farm nodes for an operation that is not multi-farm (NOMF), and
        /// none the operation's exclusions rule out. An unknown operation keeps the whole selection.
        /// </summary>
        public static List<PTTreeNode> FilterSelection4Operation(List<PTTreeNode> selection, string jobCode)
        {
            if (selection == null)
                return new List<PTTreeNode>();
            CPOperation oper = ProtoActions.GetOperation(jobCode);
            if (oper == null)
                return new List<PTTreeNode>(selection);
            return selection.Where(nd => nd != null
                && !oper.HasLevelExclusion(nd.type)
                && (!oper.HasExclusion("NOMF") || nd.FARMGUID == Guid.Empty || SPAccessC.IsHomeFarm(nd.FARMGUID))
                && ProceedWithAction(nd, oper)).ToList();
        }

        /// <summary>Whether the operation's exclusions let it run on the node for the current user.</summary>
        public static bool ProceedWithAction(PTTreeNode nd, CPOperation oper)
        {
            if (oper == null || oper.Exclusions.Count == 0)
                return true;
            PTAction action = new PTAction(oper.Name, oper.Action, oper.Page, "", nd == null ? "" : nd.type, oper.ActionType, oper.Exclusions.ToArray());
            return action.ProceedWithAction(nd, SPAccessC.GetCPUserValues(SPAccessC.GetUserName()), SPAccessC.GetWorkingCPZone(false));
        }

        /// <summary>
        /// The node of the object of that type: FARM, WAP, SITE, WEB by their guid; LIST and LIB in the
        /// web of that guid, the list being o (the list, its id or its title). Null when it is not found.
        /// </summary>
        public static PTTreeNode GetNodeFromObject(string type, string guid, string siteguid = null, object o = null)
        {
            try
            {
                switch (type)
                {
                    case "FARM":
                        return CreateNodeFromObject(SPFarm.Local, false);
                    case "WAP":
                        SPWebApplication wap = o as SPWebApplication ?? SPWebService.ContentService.WebApplications[new Guid(guid)];
                        return wap == null ? null : CreateNodeFromObject(wap, false);
                    case "SITE":
                        if (o is SPSite)
                            return CreateNodeFromObject(o, false);
                        using (SPSite site = new SPSite(new Guid(guid)))
                            return CreateNodeFromObject(site, false);
                    case "WEB":
                        if (o is SPWeb)
                            return CreateNodeFromObject(o, false);
                        using (SPSite site = new SPSite(new Guid(siteguid)))
                        using (SPWeb web = site.OpenWeb(new Guid(guid)))
                            return CreateNodeFromObject(web, false);
                    case "LIST":
                    case "LIB":
                        if (o is SPList)
                            return CreateNodeFromObject(o, false);
                        using (SPSite site = new SPSite(new Guid(siteguid)))
                        using (SPWeb web = site.OpenWeb(new Guid(guid)))
                        {
                            SPList list = o is Guid ? web.Lists[(Guid)o] : web.Lists.TryGetList(CoreCommon.xc2string(o));
                            return list == null ? null : CreateNodeFromObject(list, false);
                        }
                }
            }
            catch (Exception e)
            {
                CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("No {0} node for {1}: {2}", type, guid, e.Message), CPCommon.LoggingUtil.GeneralTraceSwitch);
            }
            return null;
        }

        public static new PTTreeNode GetCPNodeFromObject(string type, string guid, string siteguid, object o)
        {
            return GetNodeFromObject(type, guid, siteguid, o);
        }

        /// <summary>
        /// The node of a farm, web application, site collection, web or list, with the guids and names of
        /// the levels above it; allChildren marks the node as standing for everything below it too.
        /// </summary>
        public static PTTreeNode CreateNodeFromObject(object o, bool allChildren)
        {
            string type;
            Guid guid;
            string url;
            object auxOf = o;
            SPList list = o as SPList;
            if (o is SPFarm) { type = "FARM"; guid = ((SPFarm)o).Id; url = ""; }
            else if (o is SPWebApplication) { type = "WAP"; guid = ((SPWebApplication)o).Id; url = ((SPWebApplication)o).GetResponseUri(SPUrlZone.Default).ToString(); }
            else if (o is SPSite) { type = "SITE"; guid = ((SPSite)o).ID; url = ((SPSite)o).Url; }
            else if (o is SPWeb) { type = "WEB"; guid = ((SPWeb)o).ID; url = ((SPWeb)o).Url; }
            else if (list != null)
            {
                type = list.BaseType == SPBaseType.DocumentLibrary ? "LIB" : "LIST";
                guid = list.ID;
                url = list.ParentWeb.Site.MakeFullUrl(list.DefaultViewUrl);
                auxOf = list.ParentWeb;
            }
            else if (o is IxcCPSite) { type = "SITE"; guid = ((IxcCPSite)o).ID; url = ((IxcCPSite)o).Url; }
            else if (o is IxcCPWeb) { type = "WEB"; guid = ((IxcCPWeb)o).ID; url = ((IxcCPWeb)o).Url; }
            else
                throw new ArgumentException("No selection node for a " + (o == null ? "null" : o.GetType().Name));

            Dictionary<string, string> aux = NavAccess.populateAuxRes(auxOf);
            populateFarmNameInAux(aux);
            PTTreeNode nd = new PTTreeNode(guid, type, SPAccessC.GetDisplayName(o, false), url, aux);
            nd.AllChildren = allChildren;
            return nd;
        }

        /// <summary>The job's scope as a selection of one node, the web (and what is below it when includeChildren);
        /// without a web, the scope the job carries (sJobScopeXml).</summary>
        public static string CreateOneWebSelection(xcJobDataContract job, object web, bool includeChildren)
        {
            if (web == null)
                return job.sJobScopeXml;
            return SerializeSelection(new List<PTTreeNode> { CreateNodeFromObject(web, includeChildren) });
        }

        /// <summary>
        /// Gives the node the farm, web application, site and web guids of the web it lies in, and their
        /// names and tool tips when addNames; entries the node has of its own stay.
        /// </summary>
        public static void AddTopAttribites(PTTreeNode nd, IxcCPWeb web, bool addNames = true)
        {
            foreach (KeyValuePair<string, string> entry in ProtoActions.populateAuxRes(web))
            {
                if (entry.Key.EndsWith("GUID") || addNames)
                    nd.auxRsc[entry.Key] = entry.Value;
            }
        }

        /// <summary>The farm's name in the aux entries: the name the farm list gives the farm, when it has one.</summary>
        public static void populateFarmNameInAux(Dictionary<string, string> dict)
        {
            string id;
            Guid farmId;
            if (dict == null || !dict.TryGetValue("FARMGUID", out id) || !Guid.TryParse(id, out farmId))
                return;
            xcFarm farm;
            if (SPAccessC.GetXcFarmList().TryGetValue(farmId, out farm) && !string.IsNullOrEmpty(farm.FARMNAME))
                dict["FARMNAME"] = farm.FARMNAME.Replace("@", "&atsign;").Replace(",", "&comma;");
        }

        /// <summary>
        /// The smallest container holding both nodes: one of them when it holds the other, else the site,
        /// web application or farm they share (the first node's farm when they share none).
        /// </summary>
        public static PTTreeNode CalculateCommonScope(PTTreeNode nd, PTTreeNode ndSel)
        {
            if (ndSel.isNodeAChildOf(nd))
                return nd;
            if (nd.isNodeAChildOf(ndSel) && ndSel.IsContainer())
                return ndSel;
            string farm = nd.FARMGUID.ToString();
            if (nd.FARMGUID == ndSel.FARMGUID && nd.WAPGUID == ndSel.WAPGUID && nd.SITEGUID == ndSel.SITEGUID && nd.SITEGUID != Guid.Empty)
                return GetSelectionNodeMF(farm, "SITE", nd.SITEGUID.ToString(), nd.SITEGUID.ToString(), null) ?? nd;
            if (nd.FARMGUID == ndSel.FARMGUID && nd.WAPGUID == ndSel.WAPGUID && nd.WAPGUID != Guid.Empty)
                return GetSelectionNodeMF(farm, "WAP", nd.WAPGUID.ToString(), null, null) ?? nd;
            return GetSelectionNodeMF(farm, "FARM", farm, null, null) ?? nd;
        }

        /// <summary>
        /// The site collections of the selection, each once: the node's own site for a site or anything
        /// below it, every site of the web application or farm for those.
        /// </summary>
        public static new List<PTTreeNode> GetCollectionsFromSelection(List<PTTreeNode> selection, string user, System.Web.HttpContext context, bool isAction)
        {
            List<PTTreeNode> collections = new List<PTTreeNode>();
            if (selection == null)
                return collections;
            foreach (PTTreeNode nd in selection)
            {
                if (nd.type == "FARM" || nd.type == "WAP")
                {
                    foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
                    {
                        if (nd.type == "WAP" && wap.Id != nd.guid)
                            continue;
                        foreach (SPSite site in wap.Sites)
                            if (!collections.Any(c => c.guid == site.ID))
                                collections.Add(CreateNodeFromObject(site, true));
                    }
                }
                else if (nd.type == "SITE")
                {
                    if (!collections.Any(c => c.guid == nd.guid))
                        collections.Add(nd);
                }
                else if (nd.SITEGUID != Guid.Empty && !collections.Any(c => c.guid == nd.SITEGUID))
                {
                    PTTreeNode site = GetNodeFromObject("SITE", nd.SITEGUID.ToString());
                    if (site != null)
                        collections.Add(site);
                }
            }
            return collections;
        }
    

        /// <summary>
        /// The index of the node in the selection, -1 when it is not there; withContainers also finds a
        /// selected node that holds it, withContained a selected node it holds.
        /// </summary>
        public static int IsNodeInSelection(List<PTTreeNode> selection, PTTreeNode node, bool withContainers, bool withContained)
        {
            if (selection == null || node == null)
                return -1;
            for (int i = 0; i < selection.Count; i++)
            {
                PTTreeNode nd = selection[i];
                if (nd.isEqual(node) || (withContainers && node.isNodeAChildOf(nd)) || (withContained && nd.isNodeAChildOf(node)))
                    return i;
            }
            return -1;
        }
    

        /// <summary>
        /// Adds the nodes to the selection, newest first. A node below the leaf rank is replaced by the
        /// node of its site (leaf rank 3) or web (4) it lies in; a farm node above the minimum rank by the
        /// web applications of the home farm. A node a selected node already holds is not added; the
        /// selected nodes the new node holds go (a list's items go when deleteListIfItemsChosen is false,
        /// else a chosen item removes its list). Returns true when a node could not be taken.
        /// </summary>
        public static bool AddToSelection(List<PTTreeNode> selection, List<PTTreeNode> list, int minimumRank, int leafRank, bool deleteListIfItemsChosen, System.Web.UI.Page page = null)
        {
            bool irrelevant = false;
            foreach (PTTreeNode node in list ?? new List<PTTreeNode>())
            {
                List<PTTreeNode> toAdd = new List<PTTreeNode>();
                int rank = node.Rank();
                if (rank == -1)
                    irrelevant = true;
                else if (rank > leafRank && (leafRank == 3 || leafRank == 4))
                {
                    string farm = node.FARMGUID.ToString();
                    PTTreeNode top = leafRank == 3
                        ? GetSelectionNodeMF(farm, "SITE", node.SITEGUID.ToString(), node.SITEGUID.ToString(), null)
                        : GetSelectionNodeMF(farm, "WEB", node.WEBGUID.ToString(), node.SITEGUID.ToString(), node.WEBGUID.ToString());
                    if (top == null)
                        irrelevant = true;
                    else
                        toAdd.Add(top);
                }
                else if (rank < minimumRank && node.type == "FARM" && (node.FARMGUID == Guid.Empty || SPAccessC.IsHomeFarm(node.FARMGUID)))
                {
                    foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
                        toAdd.Add(CreateNodeFromObject(wap, node.AllChildren));
                }
                else if (rank < minimumRank)
                    irrelevant = true;
                else
                    toAdd.Add(node);

                foreach (PTTreeNode nd in toAdd)
                {
                    if (nd.type == "LISTITEM" && deleteListIfItemsChosen)
                        selection.RemoveAll(s => s.isList() && s.guid == nd.guid && s.WEBGUID == nd.WEBGUID && s.SITEGUID == nd.SITEGUID);
                    if (IsNodeInSelection(selection, nd, true, false) != -1)
                        continue;
                    selection.RemoveAll(s => !s.isEqual(nd) && s.isNodeAChildOf(nd));
                    DeleteNodeChildren(selection, nd);
                    selection.Insert(0, nd);
                }
            }
            return irrelevant;
        }
    }
}
