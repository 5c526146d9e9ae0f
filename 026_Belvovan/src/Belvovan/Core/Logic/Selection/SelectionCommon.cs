using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.SPAccessCore;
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
        /// guid; where getNode gives none, the node is taken as it was saved.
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
    }
}
