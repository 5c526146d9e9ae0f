/*
 * Models one node of a navigation tree whose type string (FARM, WAP, SITE, WEB, LIST, LIB,
 * LISTITEM, folder and group types, USER and others) sets its rank and behaviour. A node is built
 * from an XML Item element or from values, and CreateXmlElement writes it back with the same
 * attributes. Level GUIDs and names live as strings in the auxRsc dictionary, packed into one aux
 * attribute as key@value pairs with commas and at signs escaped. Equality and parent checks
 * combine the type, Rank and the chain of farm, WAP, site and web GUIDs. LISTITEM nodes carry
 * their folders and items as xcListFolder children.
 */
using System;
using System.Web;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

using System.Collections.Generic;
using System.Xml.Serialization;
using Belvovan.CommonCore;


namespace galsaRio.Logic
{
    [Serializable]
    public class PTTreeNode
    {
        public int iNodeId;
        public Guid guid;
        /// <summary>
        /// Set to -1 when the XML has no parentid attribute, and by the constructor that takes no
        /// ids.
        /// </summary>
        public int iParentId;
        public string actionId;

        /// <summary>
        /// Reference to the xml node the node was created from, to give the actions more detail about the node
        /// Not saved since it contains a xmlnode
        /// </summary>
        [NonSerialized]
        public XmlNode xmlNode;

        /// <summary>
        /// Values may sit here escaped (after setProp) or raw (after parsing aux). getProp
        /// unescapes on read and getAux escapes raw commas and at signs on write, so both forms
        /// read back the same.
        /// </summary>
        public Dictionary<string, string> auxRsc = new Dictionary<string, string>();

         public int GroupId
         {
             get
             {
     	    	// Read without unescaping. An empty or absent value gives 0, and a non-numeric one
     	    	// makes int.Parse throw.
     	    	string prop = getProp<string>("GroupId");
                 if (!string.IsNullOrEmpty(prop))
                     return int.Parse(prop);
                 else
                     return 0;
             }
             set
             {
                 auxRsc["GroupId"] = value.ToString();
             }

         }
        public Guid FARMGUID
        {
            // GUIDs are stored as their string form, and getGuid gives Guid.Empty when the key is
            // missing.
            get { return getGuid("FARMGUID"); }
            set { setGuid("FARMGUID", value); }
        }


        public string FARMNAME
        {
            get { return getProp<string>("FARMNAME"); }
            set { setProp("FARMNAME", value); }
        }

        public Guid WAPGUID
        {
            get { return getGuid("WAPGUID"); }
            set { setGuid("WAPGUID", value); }
        }
        public string WAPNAME
        {
            get { return getProp<string>("WAPNAME"); }
            set { setProp("WAPNAME", value); }
        }


        public Guid SITEGUID
        {
            get { return getGuid("SITEGUID"); }
            set { setGuid("SITEGUID", value); }
        }

        public string SITENAME
        {
            get { return getProp<string>("SITENAME"); }
            set { setProp("SITENAME", value); }
        }


        public Guid WEBGUID
        {
            get { return getGuid("WEBGUID"); }
            set { setGuid("WEBGUID", value); }
        }
        public string WEBNAME
        {
            get { return getProp<string>("WEBNAME"); }
            set { setProp("WEBNAME", value); }
        }

        /// <summary>
        /// The XML constructor overwrites this with whether the security attribute equals unique,
        /// when that attribute exists.
        /// </summary>
        public bool ShowCheckBox = true;
        
        public bool AllChildren
        {
            get;
            set;
        }

        /// <summary>
        /// If this node is mixed
        /// </summary>
        public bool? allEditable = null;

        public bool AllEditable
        {
            get
            {
                // With allEditable unset, the checkbox rule alone decides; when it is set, both
                // must hold. Example: a WEB node with allEditable false is not editable, while one
                // with allEditable unset is.
                if (!allEditable.HasValue)
                    return showAllChcekBox;

                return allEditable.Value && showAllChcekBox;
            }
        }

        /// <summary>
        /// If this noded allows to have children checkmarked
        /// </summary>
        public bool? chooseItems = null;

        /// <summary>
        /// If it allows children to be checkmarked
        /// </summary>
        public bool ChooseItems
        {
            get
            {
                // True only when chooseItems was set to true and the node is a LIST, LIB or
                // LISTITEM.
                return chooseItems.HasValue && chooseItems.Value && (isList() || type == "LISTITEM");
            }
        }

        public bool ChooseItemsOrVisible
        {
            get
            {
                // Unlike ChooseItems, this excludes LISTITEM and also needs AllEditable. A LIST
                // with chooseItems true and allEditable unset passes, because its checkbox rule
                // holds.
                return chooseItems.HasValue && chooseItems.Value && isList() && AllEditable ;
            }
        }
        
        
        /// <summary>
        /// Returns true if node and children should show the checkboxes next to it
        /// </summary>
        private bool showAllChcekBox
        {
            get
            {
                // && binds tighter than ||, so this means WEB, or a non-LISTITEM node whose
                // ChooseItems holds. That leaves only LIST and LIB with chooseItems true.
                return (type == "WEB" || type != "LISTITEM" && ChooseItems);
            }
        }

        public bool AllStatic
        {
            get
            {
                // Always the exact negation of AllEditable, in both the unset and set cases.
                if (!allEditable.HasValue)
                    return !showAllChcekBox;

                return !allEditable.Value || !showAllChcekBox;
            }
        }



        public String All
        {
            get
            {
                // Picks the filled or empty include icon from AllChildren. AllUnder returns the
                // same path with ../ in front.
                if (AllChildren)
                    return "Images/Include-check.png";
                return "Images/include-check-empty.png";
            }
        }

        public String AllUnder
        {
            get
            {
                return "../" + All;
            }
        }

        public PTTreeNode()
        {

        }

        public PTTreeNode(int aiNodeId, Guid aGuid, string aType, string aName, string aURL, int aiParentId)
        {
            iNodeId = aiNodeId;
            guid = aGuid;
            type = aType;
            name = aName;
            url = aURL;
            iParentId = aiParentId;
        }
        public PTTreeNode(int aiNodeId, Guid aGuid, string aType, string aName, string aURL, int aiParentId, string sActionId)
        {
            iNodeId = aiNodeId;
            guid = aGuid;
            type = aType;
            name = aName;
            url = aURL;
            iParentId = aiParentId;
            actionId = sActionId;
        }


        public PTTreeNode(int aiNodeId, Guid aGuid, string aType, string aName, string aURL, int aiParentId, Dictionary<string, string> aAux)
        {
            iNodeId = aiNodeId;
            guid = aGuid;
            type = aType;
            name = aName;
            url = aURL;
            iParentId = aiParentId;
            auxRsc = aAux;
        }

        public PTTreeNode(Guid aGuid, string aType, string aName, string aURL, Dictionary<string, string> aAux)
        {
            // Both ids are -1 here. The passed dictionary becomes auxRsc itself, as in the
            // constructor above, so later changes through either reference show in both.
            iNodeId = -1;
            guid = aGuid;
            type = aType;
            name = aName;
            url = aURL;
            iParentId = -1;
            auxRsc = aAux;
        }

        public PTTreeNode(int aiNodeId, XmlNode node)
        {
            try
            {

                iNodeId = aiNodeId;
                // name, type and URL are required: a missing one throws when read, and the catch
                // below turns that into the malformed-XML exception. The @@singlequote@@ marker
                // becomes an apostrophe in name and URL.
                name = node.Attributes["name"].Value.Replace("@@singlequote@@", "'");                
                type = node.Attributes["type"].Value;
                string taguid = null;
                if (node.Attributes["guid"] != null)
                    taguid = node.Attributes["guid"].Value;
                // An absent or empty guid attribute gives Guid.Empty. Text that is not a GUID
                // throws and is reported as malformed XML.
                guid = String.IsNullOrEmpty(taguid) ? Guid.Empty : new Guid(taguid);
                url = node.Attributes["URL"].Value.Replace("@@singlequote@@", "'");
                iParentId = -1;
                if (node.Attributes["parentid"] != null)
                    iParentId = int.Parse(node.Attributes["parentid"].Value);
                if (node.Attributes["action"] != null)
                    actionId = node.Attributes["action"].Value;
                if (node.Attributes["security"] != null)
                    ShowCheckBox = node.Attributes["security"].Value == "unique";

                if (node.Attributes["aux"] != null)
                {
                    string aux = node.Attributes["aux"].Value;
                    // An empty aux attribute leaves the default empty dictionary in place.
                    if (!String.IsNullOrEmpty(aux))
                    {
                        auxRsc = new Dictionary<string, string>();
                        // aux is "key@value,key@value" with ',' and '@' escaped as &comma; and
                        // &atsign;. Entries without '@' are skipped, and a duplicate key makes Add
                        // throw.
                        foreach (string keyValue in aux.Split(','))
                        {
                            string[] keyValuePair = keyValue.Split('@');
                            // Only the first two parts are used, so an unescaped extra @ cuts the
                            // value short: k@a@b gives key k and value a.
                            if (keyValuePair.Length > 1)
                            {
                                string key = keyValuePair[0].Replace("&atsign;", "@").Replace("&comma;", ",").Replace("@@singlequote@@", "'");
                                string val = keyValuePair[1].Replace("&atsign;", "@").Replace("&comma;", ",").Replace("@@singlequote@@", "'");
                                auxRsc.Add(key, val);
                            }
                        }
                    }
                }

                if (node.Attributes["image"] != null)
                    image = node.Attributes["image"].Value;
                if (node.Attributes["accessible"] != null)
                    isAcessible = Boolean.Parse(node.Attributes["accessible"].Value);
                if (node.Attributes["AllChildren"] != null)
                    AllChildren = Boolean.Parse(node.Attributes["AllChildren"].Value);

                // Only LISTITEM nodes read child elements, each as one xcListFolder. Children of
                // other node types are ignored.
                if (type == "LISTITEM" && node.ChildNodes.Count > 0)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        ListFolders.Add(xcListFolder.XMLDeserialize(child));
                    }
                }
             

            }
            catch (Exception e)
            {
                // Any failure above, including a parse error, is rethrown with the MalformedXML
                // message and the original exception as the inner one.
                XMLisMalformed(node, e);
            }
        }

        public static void XMLisMalformed(XmlNode node, Exception e)
        {
            throw new Exception(xcAdminResources.MalformedXML, e);
        }

        public string type { get; set; }
        public string name { get; set; }
        public string url { get; set; }

        public string image { get; set; }



        /// <summary>
        /// Each entry with a non-null value is written as a comma, the key, @ and the value, and
        /// then the leading comma is cut off. Example: FARMNAME holding a@b and X holding null give
        /// FARMNAME@a&amp;atsign;b. Keys are written as they are, without escaping.
        /// </summary>
        public String getAux()
        {
            if (auxRsc != null && auxRsc.Count > 0)
            {
                StringBuilder sb = new StringBuilder(50);
                foreach (string key in auxRsc.Keys)
                    if (auxRsc[key] != null)
                        sb.Append(",") //Always the first character it will then get rid of
                        .Append(key).Append("@")
                        .Append(auxRsc[key].ToString().Replace(",", "&comma;").Replace("@", "&atsign;"));

                return sb.ToString().Substring(1);
            }
            return "";

        }

        /// <summary>
        /// Returns null for an absent key or a null value. Stored values are strings, so only a T
        /// that a string can be cast to gets a value back; for other types the as cast yields null.
        /// </summary>
        public T getProp<T>(string key) where T : class
        {
            if (auxRsc.ContainsKey(key) && auxRsc[key] != null)
            {
                T value = auxRsc[key] as T;
                string text = value as string;
                if (text != null) value = text.Replace("&comma;", ",").Replace("&atsign;", "@") as T;
                return value;
            }
            return default(T);
        }

        public Guid getGuid(String key)
        {
            // A stored value that is not a GUID makes the Guid constructor throw.
            if (auxRsc.ContainsKey(key) && auxRsc[key] != null)
                return new Guid(auxRsc[key]);
            return Guid.Empty;
        }

        public void setGuid(String key, Guid guid)
        {
            auxRsc[key] = guid.ToString();
        }

        public void setProp(String key, String prop)
        {

            // A null prop is ignored and any earlier value stays.
            if (prop != null)
            {
                auxRsc[key] = prop.Replace(",", "&comma;").Replace("@", "&atsign;");
            }


        }

        public bool isGroupFolder()
        {
            return type == "SITEGROUPFOLDER" || type == "ODSITEGROUPFOLDER" || type == "LISTGROUPFOLDER" || type == "WEBGROUPFOLDER";
        }

        public bool isFolder()
        {
            // Same as isGroupFolder plus plain FOLDER.
            return type == "SITEGROUPFOLDER" || type == "ODSITEGROUPFOLDER" || type == "LISTGROUPFOLDER" || type == "WEBGROUPFOLDER" || type == "FOLDER";
        }

        public bool IsContainer()
        {
            return type == "SITE" || type == "WAP" || type == "FARM";
        }

        public bool isEqual(PTTreeNode othernode)
        {
            return isEqual(othernode.type, othernode.guid, othernode.WEBGUID, othernode.SITEGUID, othernode.FARMGUID, othernode.GroupId, othernode.name);
        }

        public bool isEqual(string type, Guid guid, Guid WEBGUID, Guid SITEGUID, Guid FARMGUID, int GroupId, string name)
        {
            // The type parameter shadows the property, but the two are equal past this check, so
            // the later tests on either mean the same. Nodes of different types are never equal.
            if (this.type == type)
            {
                // Rank 3 and up (SITE, ONEDRIVE, WEB, LIST, LIB, LISTITEM, USER) must also share
                // farm and site GUIDs.
                if (Rank() >= 3)//for sites and lower add the site guid too
                    if(this.FARMGUID != FARMGUID
                        || this.SITEGUID != SITEGUID)
                        return false;

                // Example: two LIST nodes with the same farm, site and own GUID are equal even if
                // their names differ. GROUP nodes match on web GUID and GroupId, and all other
                // types on name alone.
                if (IsContainer() || type == "WEB" || isList()) //All the containers are only comapred with the guid
                    return this.guid == guid;

                if (type == "GROUP")
                    return this.WEBGUID == WEBGUID && this.GroupId == GroupId;

                return this.name == name;
            }

            return false;
        }

        public bool isEnabled()
        {
            // The check ignores case, so any image path containing disabled counts as disabled.
            return image.ToLower().IndexOf("disabled") == -1;
        }

        public bool isContextMenuEnabled()
        {
            return type == "SITE" || type == "WAP" || type == "FARM" || type == "WEB" || type == "LIST" || type == "LIB"|| type == "USER" || type == "ONEDRIVE" || type == "ONEDRIVEFOLDER";
        }

        public PTTreeNode clone()
        {
            // The aux dictionary is copied so the clone's GUIDs and names can change
            // independently. xmlNode and ListFolders stay shared with the original.
            Dictionary<string, string> auxcopy = new Dictionary<string, string>();
            foreach (string key in auxRsc.Keys)
            {
                auxcopy.Add(key, auxRsc[key]);
            }
            PTTreeNode anode = new PTTreeNode(this.iNodeId, this.guid, this.type, this.name, this.url, this.iParentId, auxcopy)
            {
                actionId = this.actionId,
                xmlNode = this.xmlNode,
                ShowCheckBox = this.ShowCheckBox,
                AllChildren = this.AllChildren,
                image = this.image,
                ListFolders = this.ListFolders
            };
            return anode;
        }


        public int Rank()
        {
            // SITE and ONEDRIVE share rank 3, and LIST and LIB share rank 5. Any other type,
            // including folders and groups, is -1.
            if (type == "FARM")
                return 1;
            if (type == "WAP")
                return 2;
            if (type == "SITE")
                return 3;
            if (type == "ONEDRIVE")
                return 3;
            if (type == "WEB")
                return 4;
            if (type == "LIST"||type=="LIB")
                return 5;
            if (type == "LISTITEM")
                return 6;
            if (type == "USER")
                return 7;
            return -1;
        }

        public bool isList()
        {
            return type == "LIB" || type == "LIST";
        }

        public bool isNodeAChildOf(PTTreeNode possibleParent)
        {
            PTTreeNode childNode = this;//The object to validate if the "node" its say bellow it 
            int possibleParentNodeRank = possibleParent.Rank();
            int nodeRank = childNode.Rank();

            // Unranked nodes are never children, and a node of the same rank is let through. A
            // SITE therefore counts as a child of itself when its GUIDs match.
            if (possibleParentNodeRank == -1 || nodeRank == -1 || possibleParentNodeRank > nodeRank)
                return false;

            bool isSameFarm = childNode.FARMGUID == possibleParent.FARMGUID;
            // Each step compares one level's GUID and stops at the parent's own level, returning
            // whether that level matched. A mismatch at any higher level returns false.
            if (!isSameFarm || possibleParent.type == "FARM")
                return isSameFarm;

            bool isSameWap = childNode.WAPGUID == possibleParent.WAPGUID;
            if (!isSameWap || possibleParent.type == "WAP")
                return isSameWap;


            bool isSameSite = childNode.SITEGUID == possibleParent.SITEGUID;
            if (!isSameSite || possibleParent.type == "SITE")
                return isSameSite;

            bool isSameWeb = childNode.WEBGUID == possibleParent.WEBGUID;
            if (!isSameWeb || possibleParent.type == "WEB")
                return isSameWeb;

            //for folders inside lists
            if (isSameWeb && childNode.isPossibleChildOfTheList(possibleParent) && childNode.guid == possibleParent.guid)
                return true;

            // Below web level, only a LISTITEM carrying its LIST or LIB parent's own GUID passes
            // the check above. LISTFOLDER nodes never get this far, because their rank is -1.
            return false;
        }

        public bool isPossibleChildOfTheList(PTTreeNode possibleParent)
        {
            return possibleParent.isList() && (type == "LISTFOLDER"||type=="LISTITEM");
        }

        public bool isNodeInSelection(List<PTTreeNode> selection)
        {
            // A linear scan using isEqual, so a match means the same type and identity, not the
            // same object.
            foreach (PTTreeNode anode in selection)
                if (this.isEqual(anode))
                    return true;

            return false;
        }

        public System.Xml.XmlElement CreateXmlElement(XmlDocument doc)
        {
            PTTreeNode node = this;
            System.Xml.XmlElement retVal = doc.CreateElement("Item");
            retVal.SetAttribute("name", node.name);
            retVal.SetAttribute("type", node.type);
            string id = "";
            if (node.guid != Guid.Empty)
                id = node.guid.ToString();
            retVal.SetAttribute("guid", id);
            // The node id is written as id, although the XML constructor takes the node id as a
            // parameter and reads only parentid.
            retVal.SetAttribute("id", node.iNodeId.ToString());
            retVal.SetAttribute("parentid", node.iParentId.ToString());
            retVal.SetAttribute("AllChildren", node.AllChildren.ToString());

            string acid = node.actionId;
            // An empty action id is written as nonsense. A 32-character action id that parses as a
            // GUID is replaced by zCUSTOM- followed by the node id and the current tick count with
            // no separator; node 5 gives zCUSTOM-5 and then the ticks. Ids that already start with
            // zCUSTOM, and all others, are kept.
            if (string.IsNullOrEmpty(acid))
                acid = "nonsense";
            if (acid.StartsWith("zCUSTOM") || acid.Length == 32)
            {
                bool isRealguid = true;
                if (!acid.StartsWith("zCUSTOM"))
                {
                    try
                    {
                        Guid parsedGuid = new Guid(acid);
                    }
                    catch
                    {
                        isRealguid = false;
                    }
                    if (isRealguid)
                    {
                        acid = "zCUSTOM-" + node.iNodeId + DateTime.Now.Ticks;
                    }
                }

            }
            retVal.SetAttribute("action", acid);

            retVal.SetAttribute("URL", node.url);

            // The image attribute is derived, not copied from image. A search action (SRCH in its
            // id) gets the find icon, a node with more than one list folder gets the multi-item
            // icon, and any other node gets the icon CoreCommon maps from its type.
            if (!string.IsNullOrEmpty(node.actionId) && node.actionId.IndexOf("SRCH") >= 0)
                retVal.SetAttribute("image", "images/FIND.gif");
            else
                if (ListFolders.Count > 1)
                    retVal.SetAttribute("image", "images/Multi-items.gif");
                else
                    retVal.SetAttribute("image", CoreCommon.getImagebyType(node.type));



            retVal.SetAttribute("aux", node.getAux());


            // Folders are written as child elements only for LISTITEM, matching what the XML
            // constructor reads.
            if (type == "LISTITEM")
            {
                foreach (xcListFolder lfolder in ListFolders)
                {
                    retVal.AppendChild(lfolder.XMLSerialize(doc));
                }
            }


            return retVal;
        }

        public string Path
        {
            get
            {
                // Example: names F, W and S with no web give F > W > S followed by " > ", and that
                // trailing " > " is cut to leave F > W > S. With web name B the result is F > W >
                // S followed by " >  ....> B".
                StringBuilder path = new StringBuilder(100);
                if (!String.IsNullOrEmpty(FARMNAME))
                    path.Append(FARMNAME + " > ");
                if (!String.IsNullOrEmpty(WAPNAME))
                    path.Append(WAPNAME + " > ");
                if (!String.IsNullOrEmpty(SITENAME))
                    path.Append(SITENAME + " > ");
                if (!String.IsNullOrEmpty(WEBNAME))
                    path.Append(" ....> " + WEBNAME);
                string pathstr = path.ToString();
                if (pathstr.EndsWith("> "))
                    pathstr = pathstr.Substring(0, pathstr.Length - 3);
                return pathstr;

            }
        }

        public string PathWPref
        {
            get
            {
                return xcAdminResources.Path + ": " + Path;

            }
        }

       

        public string NameWPref
        {
            get
            {
                return xcAdminResources.Name+ ": " + name;

            }
        }

        public string imageunder
        {
            get
            {
                // Only relative paths starting with image, in any case, get ../ in front;
                // Images/x.png becomes ../Images/x.png. A null image stays null.
                if (image != null && image.ToLower().StartsWith("image"))
                    return "../" + image;
                return image;
            }
        }

        /// <summary>
        /// Set from the accessible attribute when present, and true otherwise.
        /// </summary>
        public bool isAcessible = true;

        public List<xcListFolder> ListFolders = new List<xcListFolder>();


        public string VisualUrl
        {
            get {
                // && binds tighter than ||. Any non-LISTITEM shows its url, and a LISTITEM does so
                // only with exactly one folder holding exactly one item. Otherwise the name is
                // appended as url - name.
                if (type != "LISTITEM"  || ListFolders.Count == 1 && ListFolders[0].Items.Count == 1)
                    return url;
                return url + " - " + name;
            }
        }

        // Node type names, as the navigation tree writes them into "type".
        public const string ST_FARM = "FARM";
        public const string ST_WAP = "WAP";
        public const string ST_SITE = "SITE";
        public const string ST_WEB = "WEB";
        public const string ST_LIST = "LIST";
        public const string ST_LIB = "LIB";
        public const string ST_LISTITEM = "LISTITEM";
        public const string ST_FOLDER = "FOLDER";
        public const string ST_WEBGROUPFOLDER = "WEBGROUPFOLDER";
        public const string ST_LISTGROUPFOLDER = "LISTGROUPFOLDER";
        public const string ST_SITEGROUPFOLDER = "SITEGROUPFOLDER";
    }

    [Serializable]
    public class xcListFolder
    {
        /// <summary>
        /// Parses the child element's full XML into a new folder object through CoreCommon.
        /// </summary>
        public static xcListFolder XMLDeserialize(XmlNode child)
        {
            return CoreCommon.DeserializeXMLToObject<xcListFolder>(child.OuterXml);
        }

        /// <summary>
        /// Serializes into a separate document, then rebuilds the root element in doc with the same
        /// name and inner XML. This is needed because a node from one XmlDocument cannot be
        /// appended to another. Attributes on the serialized root are not carried over.
        /// </summary>
        public XmlNode XMLSerialize(XmlDocument doc)
        {
            XmlDocument parsedDoc = new XmlDocument();
            string xml = CoreCommon.SerializeObjectToXML(this, typeof(xcListFolder));
            parsedDoc.LoadXml(xml);
            XmlElement elment = doc.CreateElement(parsedDoc.DocumentElement.Name);
            elment.InnerXml = parsedDoc.DocumentElement.InnerXml;
            return elment;
        }

        public int ID = 0;
        /// <summary>
        /// VisualUrl reads the count of Items in a LISTITEM's only folder.
        /// </summary>
        public List<int> Items = new List<int>();
        public List<int> AllChildren = new List<int>();
    }

}
