/*
 * Builds one PTTreeNode selection node for the SharePoint object at a URL and hierarchy level.
 * NodeFactory declares FactoryMethod, and GenericNodeFactory keeps the level, URL, optional list
 * GUID and flags from its constructors. Its FactoryMethod looks up the web application for the
 * URL, opens the site, web or list the level calls for, and fills in GUIDs, name and auxiliary
 * resources. Levels it does not handle give null.
 */
namespace Belvovan.Core.Logic
{
    using System;
    using System.Web;
    using Belvovan.Core.Logic.Selection;
    using Belvovan.SPAccessAdmin;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Client;
    using galsaRio.Logic;

    public abstract class NodeFactory
    {
        #region Methods
        public abstract PTTreeNode FactoryMethod();
        #endregion
    }

    public sealed class GenericNodeFactory : NodeFactory
    {
        #region Fields
        private SPHierarchyLevel _type;
        private string _url;
        private bool _includeChildren;
        /// <summary>
        /// Set only by the four-argument constructor; it decides whether the FARM node comes from
        /// SPAccess.getFarmNode.
        /// </summary>
        private bool _populateNames;
        /// <summary>
        /// List GUID; Guid.Empty means the list is found from the URL instead.
        /// </summary>
        private System.Guid _nGuid;
        #endregion

        #region Constructors
        /// <summary>
        /// The only constructor taking a list GUID, used by the LIST and LIB branch to open the
        /// list by ID.
        /// </summary>
        public GenericNodeFactory(SPHierarchyLevel type, string url, System.Guid guid, bool includeChildren)
            : base()
        {
            this._type = type;
            this._url = url;
            this._includeChildren = includeChildren;
            this._nGuid = guid;
        }

        public GenericNodeFactory(SPHierarchyLevel type, string url, bool includeChildren)
            : base()
        {
            this._type = type;
            this._url = url;
            this._includeChildren = includeChildren;
            this._nGuid = Guid.Empty;
        }

        public GenericNodeFactory(SPHierarchyLevel type, string url, bool includeChildren, bool populate)
            : base()
        {
            this._type = type;
            this._url = url;
            this._includeChildren = includeChildren;
            this._populateNames = populate;
            this._nGuid = Guid.Empty;
        }
        #endregion

        #region Methods
        public override PTTreeNode FactoryMethod()
        {
            // new Uri throws for a relative URL. The looked-up web application supplies the farm
            // ID and the WAPGUID set at the end.
            SPWebApplication wa = SPWebApplication.Lookup(new Uri(this._url));

            PTTreeNode node = null;
            // The FARM branch returns early, so its AllChildren is always true whatever
            // includeChildren was, and it gets neither url nor WAPGUID.
            if (this._type == SPHierarchyLevel.FARM)
            {
                // launch into farm creation
                if (_populateNames)
                {
                    node = SPAccess.getFarmNode();
                }
                else
                {
                    node = new PTTreeNode(-1, wa.Farm.Id, this._type.ToString(),
                        String.Empty, String.Empty, -1);
                }
                node.AllChildren = true;
                return node;
            }
            else if (this._type == SPHierarchyLevel.WAP)
            {
                // launch into webapp creation
                node = new PTTreeNode(-1, wa.Id, this._type.ToString(),
                    String.Empty, String.Empty, -1);
                node.auxRsc = SelectionCommon.populateAuxRes(wa);
                // The name is copied from WAPNAME after populateAuxRes has set the auxiliary
                // resources.
                node.name = node.WAPNAME;

            }
            else if (this._type == SPHierarchyLevel.SITE)
            {
                // launch into site creation
                using (SPSite oSite = new SPSite(this._url))
                {
                    node = new PTTreeNode(-1, oSite.ID, this._type.ToString(),
                        String.Empty, String.Empty, -1);
                    node.auxRsc = SelectionCommon.populateAuxRes(oSite);
                    node.name = node.SITENAME;
                    node.SITEGUID = oSite.ID;
                }

            }
            else if (this._type == SPHierarchyLevel.WEB)
            {
                using (SPSite oSite = new SPSite(this._url))
                {
                    // OpenWeb with no arguments opens the web the URL points to, so nested sites
                    // resolve to the web at the URL.
                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        node = new PTTreeNode(-1, oWeb.ID, this._type.ToString(),
                            String.Empty, String.Empty, -1);
                        node.auxRsc = SelectionCommon.populateAuxRes(oWeb);
                        node.name = node.WEBNAME;
                        node.SITEGUID = oSite.ID;
                        node.WEBGUID = oWeb.ID;
                    }
                }
            }
            else if (this._type == SPHierarchyLevel.LIST || this._type == SPHierarchyLevel.LIB)
            {
                // The list is opened inside the xcSecurity.RunWithElevatedPrivileges delegate,
                // which assigns node through the closure.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite oSite = new SPSite(this._url))
                    {
                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            SPList list;
                            // Need this if condition here. If Nguid is empty, list.ID is also empty, blowing something up somewhere.
                            if (_nGuid == Guid.Empty)
                            {
                                list = oWeb.GetList(this._url);
                            }
                            else
                            {
                                list = oWeb.Lists[_nGuid];
                            }
                            // The node type follows the actual list, LIB for a document library
                            // and LIST otherwise, whatever level was requested.
                            node = new PTTreeNode(-1, list.ID, (list is SPDocumentLibrary) ? SPHierarchyLevel.LIB.ToString() : SPHierarchyLevel.LIST.ToString(),
                                String.Empty, String.Empty, -1);
                            node.auxRsc = SelectionCommon.populateAuxRes(oWeb);
                            node.SITEGUID = oSite.ID;
                            node.WEBGUID = oWeb.ID;
                            node.name = galsaRio.Logic.Common.GetDisplayName(list, false);
                        }
                    }
                });
            }
            // Shared tail for the WAP, SITE, WEB, LIST and LIB branches: it sets WAPGUID from the
            // lookup, the child flag and the URL.
            if (node != null)
            {
                if (wa != null && node != null)
                {
                    node.WAPGUID = wa.Id;
                }
                node.AllChildren = this._includeChildren;
                node.url = this._url;
            }
            return node;
        }
        #endregion
    }
}
