using System.Collections.Generic;
using System.Xml;

using Belvovan.Core.Logic.DataContract;
using galsaRio.Logic;
using Microsoft.SharePoint.Administration;

namespace Belvovan.Core.Logic.Navigation
{
    /// <summary>
    /// What the navigation tree needs of its environment: Navigation on the server object
    /// model, NavigationClient on the client object model (Navigation forwards to the one the
    /// farm uses).
    /// </summary>
    public interface INavigation
    {
        string BuildXmlTreeInt(NavigationDataContract contract);
        bool PopulateSiteNode(string sUser, XmlNode node, PTTreeNode nd, bool ShowGroupsNoPerms);
        void PopulateWeb(string sUser, XmlNode node, PTTreeNode nd);
        bool PopulateWebFolder(string sUser, XmlNode node, bool hasRights, PTTreeNode nd);
        void PopulateSiteCollectionFolder(string sUser, XmlNode node, PTTreeNode nd, int iWapNodeId, object cacheList, string folderName);
        void PopulateListFolder(XmlNode node, PTTreeNode nd);
        bool IsSiteCollectionProcessable(SPSiteContainer sc, string sUser, out string sTitle, out bool isEnabled);
        List<SPSiteContainer> GetSortedSiteCollectionList(SPWebApplication WAP);
        string GetCentralAdminURL();
    }
}
