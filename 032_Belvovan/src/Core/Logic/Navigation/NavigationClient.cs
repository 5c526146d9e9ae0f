/*
 * Builds the XML navigation tree for the client-side case: a top farm or user node, site
 * collection nodes, webs, and folders for groups, users and lists. BuildXmlTreeInt copies the
 * request contract onto the shared Navigation instance and then calls BuildXmlTree, which creates
 * the top node and hands web application population to Navigation. Site collections come in
 * through AddSiteCollections and PopulateSiteCollectionFolder. These call PopulateSiteNode, which
 * builds the root web with CreateWebNode and expands it through EvaluateRights, PopulateWebContent
 * and PopulateChildSites, which recurse into child webs. The hshRsc field is shared working state:
 * methods replace or edit it just before createXMLNode, so the call order decides each node's aux
 * data. When children exceed a configured cap, their names go to nav.CreateFolders instead of
 * being appended as nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.DataContract;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.Web_Services;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace Belvovan.Core.Logic.Navigation
{
    #region Client Navigation class
    
    /// <summary>
    /// Client Side Implementation of Navigation class
    /// </summary>
    public class NavigationClient : INavigation
    {
        #region class members

        /// <summary>
        /// Shared Navigation state set by the constructor. Initialize and PopulateSiteNode write
        /// mode, user and admin flags onto it, and every population method reads them back.
        /// </summary>
        private Navigation nav;
        /// <summary>
        /// Returns true only when the PRELOADSITECACHE setting equals "true" in any letter case, so
        /// "True" gives true and "yes" gives false.
        /// </summary>
        public static bool PreloadSiteCache()
        {
            return (galsaRio.Logic.CoreCommon.getAppSettings("PRELOADSITECACHE").ToLower() == "true");
        }

        /// <summary>
        /// Aux resource dictionary handed to createXMLNode for most nodes. PopulateWebContent,
        /// PopulateLists, PopulateListFolder, PopulateWebFolder, CreateWebNode and
        /// AddSiteCollections replace it, and PopulateGroups adds and removes group keys. Its
        /// contents at any call therefore depend on which method set it last.
        /// </summary>
        Dictionary<string, string> hshRsc = new Dictionary<string, string>();

        #endregion class members

        #region Client methods

        public NavigationClient(Navigation anav)
        {
            nav = anav;
        }

        /// <summary>
        /// Reads the configured cap named NAVCAP. ApplyPostponedSecurity compares against it, while
        /// the other methods call Navigation.NavigationLimit.
        /// </summary>
        public static int NavigationLimit()
        {
            return galsaRio.Logic.CoreCommon.GetLimit("NAVCAP");
        }

        /// <summary>
        /// PopulateSiteNode
        /// </summary>
        public bool PopulateSiteNode(string sUser, System.Xml.XmlNode node, galsaRio.Logic.PTTreeNode nd, bool ShowGroupsNoPerms)
        {
            // Result of the method; it stays false when no node info can be resolved, when the
            // success path is not taken, or when the elevated block throws before setting it.
            bool hasRights = false;
            // populate information about the site that the node points to
            if (nd == null)
            {
                // When the caller passes no PTTreeNode, the info is decoded from the XML node; the
                // following null check covers nodes that carry none.
                nd = nav.getNodeInfo(node);
            }
            if (nd == null)
            {
                return false;
            }
            try
            {
                // The delegate assigns the captured hasRights, so the value returned below is
                // whatever the elevated block left in it.
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    bool success = true;

                    // These nav fields are read later by ApplyPostponedSecurity, PopulateWebFolder
                    // and the BA checks, so they must be set before anything below runs.
                    nav.SiteGuid = nd.guid.ToString();
                    nav.isUserSCAdmin = SPAccessClient.IsUserSCAdmin(nd.guid, nd.url, nav.sCurrentUser, false);
                    // Under postponed trimming, a user who is neither business administrator nor
                    // site collection admin ends here with success false, so the site is not
                    // expanded and hasRights is false.
                    if (nav.PostponeSecuritytrim && !nav.oUser.isUserBusinessAdministrator && !nav.isUserSCAdmin)
                    {
                        if (nav.isUserSCAdmin)
                        {
                            using (var site = SPAccessA.GetSite(nd.guid, SPAccessC.GetCPURLZone(this.nav.CPZone)))
                            {
                                success = this.ApplyPostponedSecurity(site, sUser, node, nd, ShowGroupsNoPerms);
                            }
                        }

                        else
                        {
                            success = false;
                        }

                    }
                    if (success)
                    {
                        // doGetLowerItems receives EvaluateRights' hasRightsItself through ref,
                        // meaning whether the root web itself is accessible; it stays false when
                        // EvaluateRights is skipped.
                        var doGetLowerItems = false;
                        var iWapNodeId = -1;
                        var web = CommonWS.GetWebObject(nd.guid, nd.url, true);

                        // Marking the web as root makes CreateWebNode add the _root image and
                        // security="unique", and makes EvaluateRights expand content and child
                        // sites unless Mode is SITE.
                        web.IsRootWeb = true;
                        // create root web node
                        var newNode = CreateWebNode(node, web, nd.iNodeId, out iWapNodeId);
                        //Add Subsites to root web node
                        hasRights = (nav.PostponeSecuritytrim && !this.nav.oUser.isUserBusinessAdministrator) ||
                                EvaluateRights(web, newNode, iWapNodeId, sUser, ref doGetLowerItems, nav.Mode != "SITE");
                        // In SITE mode the root web node is built but not attached, so the site
                        // node keeps no web child.
                        if (hasRights && (nav.Mode != "SITE"))
                        {
                            node.AppendChild(newNode);
                        }

                        if (!doGetLowerItems)
                        {
                            // The site node is disabled when the user lacks rights on the root web
                            // itself, unless a search found rights lower down. A non-BA whose root
                            // web node has accessible="False" is disabled even then. Example: in
                            // search mode, with a child web granting rights but a root marked
                            // "False", a non-BA is disabled. Outside search, the node is disabled
                            // whenever doGetLowerItems is false.
                            if (!(nav.isSearch && hasRights) || ((!nav.oUser.isUserBusinessAdministrator) && (newNode.Attributes["accessible"] != null && newNode.Attributes["accessible"].Value == false.ToString())))
                            {
                                nav.SetNodeDisabled(node);
                                nav.WriteTrace(TraceLevel.Verbose, "Site " + nd.url + " is not accessible by user " + sUser);
                            }
                        }
                    }
                    else
                    {
                        hasRights = false;
                    }
                }, SPAccessC.isClientOM); //we need to execute this function as System account because of Object Cache not the User
                
            }
            catch (Exception e)
            {
                // Failures are only traced; the caller gets whatever hasRights held when the
                // exception occurred.
                this.nav.WriteTrace(System.Diagnostics.TraceLevel.Error, "Populate Site node:" + e.ToString());
            }
            return hasRights;
        }

        /// <summary>
        /// Apply security configuration for a site
        /// </summary>
        public bool ApplyPostponedSecurity(IxcCPSite requestedSite, string sUser, System.Xml.XmlNode node, galsaRio.Logic.PTTreeNode nd, bool ShowGroupsNoPerms)
        {
            galsaRio.Logic.CPLock siteLock;
            string sLockReason;

            // Opens an SPSite from the requested site's ID and wraps it with its name and lock
            // state; the finally block below disposes it.
            galsaRio.Logic.SPSiteContainer spSiteColl = new galsaRio.Logic.SPSiteContainer();
            var site = new Microsoft.SharePoint.SPSite(requestedSite.ID);
            spSiteColl.SiteName = galsaRio.Logic.Common.GetSiteCollectionNameAndLock(site, out siteLock, out sLockReason, false);
            spSiteColl.Site = site;


            string sTitle = spSiteColl.SiteName;
            bool isEnabled = false;
            // This check gates all processing below, and its isEnabled output is what the method
            // returns unless the NAVIGATION branch recomputes it.
            var istrue = this.IsSiteCollectionProcessable(spSiteColl, sUser, out sTitle, out isEnabled);
            int count = 0;
            // A non-empty user name selects the full PopulateSiteNode path further down.
            bool sWebSecurityCheck = !string.IsNullOrEmpty(sUser);
            var siteUrl="";

            var iSiteNavLimit = NavigationLimit();
            if (istrue)   
            {
                try
                {
                    siteUrl = requestedSite.Url;
                    var blnApp = false;
                    var isFullDiscovery = false;
                    var parentNodeId = -1;
                    // isFullDiscovery is false here, so the working zone is the non-discovery one,
                    // and the site is reopened in that zone.
                    var zone = SPAccessC.GetCPURLZone(SPAccessC.GetWorkingZone(isFullDiscovery));

                    using (var cpSite = SPAccessA.GetSite(requestedSite, zone))
                    {
                        if (count < iSiteNavLimit)
                        {
                            nav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "AddSiteCollections - processing " + cpSite.Url);
                            // The name and lock are recomputed from the reopened site, and these
                            // values replace the ones obtained above.
                            sTitle = SPAccessA.GetSiteCollectionNameAndLock(cpSite, out siteLock, out sLockReason, true);
                            var xmldoc = node.OwnerDocument;
                            var spAccessSite = cpSite as Belvovan.SPAccessCore.CPSite;
                            // Turns off SharePoint's access-denied handling on the underlying
                            // SPSite so access failures surface as exceptions, which the catch
                            // below traces.
                            if (spAccessSite != null)
                                spAccessSite.GetSPSite().CatchAccessDeniedException = false;
                            var hshRsc = galsaRio.Logic.ProtoActions.populateAuxRes(cpSite);

                            var siteCollNodeId = -1;
                            string url = cpSite.Url;
                            XmlElement siteCollectionNode = this.nav.createXMLNode(xmldoc, false, sTitle, url, "SITE", cpSite.ID, parentNodeId, "", hshRsc, ref siteCollNodeId);
                            // Only the two scStorePlus lock kinds count as locked; every other
                            // lock value is treated as unlocked.
                            bool locked = (siteLock == galsaRio.Logic.CPLock.scStorePlusDataLock || siteLock == galsaRio.Logic.CPLock.scStorePlusNoDataLock);
                            //adding a lock icon
                            if (locked)
                                siteCollectionNode.SetAttribute("Locked", sLockReason);

                            // Locked sites are still expanded in plain navigation outside search,
                            // where they show the Locked attribute.
                            if (!locked || (this.nav.Mode == "NAVIGATION" && !this.nav.isSearch))
                            {

                                using (var rootWeb = cpSite.RootWeb)
                                {
                                    // With blnApp false, this test reduces to isFullDiscovery ||
                                    // sWebSecurityCheck, which is true whenever a user name was
                                    // supplied.
                                    if (!blnApp && (isFullDiscovery || sWebSecurityCheck) || blnApp && isFullDiscovery && (this.nav.isSearch || this.nav.Mode == "CHILD"))
                                    {
                                        // Builds the root web beneath the new site collection
                                        // node; the returned rights flag is not used here.
                                        PopulateSiteNode(sUser, siteCollectionNode, null, ShowGroupsNoPerms);
                                        var ReadOnly = locked || (this.nav.Mode == "CHILD" || this.nav.Mode == "SITE") && (!DetailsA.isSiteAccessible(rootWeb, this.nav.sCurrentUser, false, false, false, false));
                                        if (blnApp)
                                        {
                                            if (ReadOnly)
                                                this.nav.SetNodeDisabled(siteCollectionNode);
                                        }
                                    }

                                    else if (this.nav.Mode == "NAVIGATION" && this.nav.WebAllowedBySearch(rootWeb))
                                    {
                                        // Enabled only when the site is not locked. A non-BA also
                                        // needs client OM or ShowAsEnabled to pass, and a BA needs
                                        // the site ID to be in BAAccessibleSC. Example: a BA with
                                        // an unlocked site missing from that list gets false, and
                                        // the node is disabled.
                                        isEnabled = !locked &&
                                                            ((!this.nav.oUser.isUserBusinessAdministrator && (SPAccessC.isClientOM || ShowAsEnabled(rootWeb, sUser, siteCollectionNode))) ||
                                                             (this.nav.oUser.isUserBusinessAdministrator && this.nav.BAAccessibleSC.Contains(cpSite.ID)));
                                        if (!isEnabled)
                                            this.nav.SetNodeDisabled(siteCollectionNode);
                                    }
                                }

                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    // Errors are traced with the URL captured before the failure; it is empty if
                    // the failure came before siteUrl was assigned.
                    LoggingUtil.WriteTrace(TraceLevel.Error,
                            String.Format("AddSiteCollection error on {0}: {1}",
                                          siteUrl, ex.ToString()), galsaRio.Logic.CoreCommon.NavigationSwitch);
                }
                finally
                {
                    // Both the passed site and the SPSite opened from its ID are disposed here on
                    // every path. Callers must not use requestedSite after this call.
                    requestedSite.Dispose();
                    spSiteColl.Site.Dispose();
                }
            }
            // Returns false when the site was not processable, otherwise the latest isEnabled
            // value.
            return isEnabled;
        }

        /// <summary>
        /// Decides whether a web or any of its descendants should be visible, and adds its content
        /// and child webs under xmlnode. The ref parameter returns whether the web itself is
        /// accessible; the return value also counts descendants.
        /// </summary>
        public bool EvaluateRights(Belvovan.SPObjects.IxcCPWeb web, System.Xml.XmlNode xmlnode, int iNodeId, string sUser, ref bool hasRightsItself, bool getLowerItems)
        {
            bool hasRights = false;
            // ShowAsEnabled also writes the accessible attribute onto xmlnode, which the disabling
            // test at the end reads.
            hasRightsItself = ShowAsEnabled(web, sUser, xmlnode);
            nav.WriteTrace(TraceLevel.Verbose, web.Url + ": EvaluateReights: hasRightsItself = " + hasRightsItself.ToString());

            if (hasRightsItself)
            {
                // When search users are set, the web's own rights are cleared, so only descendants
                // can make the result true.
                if (this.nav.sSearchUsers.Count > 0) {
                    hasRightsItself = false;
                }
            }

            if (hasRightsItself)
            {
                // For a BA, lower items are only loaded for the node currently being populated,
                // unless SHOWALLBASITES is "true".
                if (LibCommon.getAppSettings("SHOWALLBASITES").ToLower() != "true" && this.nav.oUser.isUserBusinessAdministrator && xmlnode != this.nav.NodeToPopulate) {
                    getLowerItems = false;
                }
                // Groups, users and the Lists folder are added for root webs outside SITE mode, or
                // whenever getLowerItems is true.
                if ((web.IsRootWeb && this.nav.Mode != "SITE") || getLowerItems) {
                    var found = PopulateWebContent(xmlnode, web, iNodeId, sUser);
                    // In group user-management mode with a group pattern, a false result from
                    // PopulateWebContent clears the web's own rights.
                    if (this.nav.Mode == "USERMGMNTGROUP" && !found && !string.IsNullOrEmpty(this.nav.sGroupP)) {
                        hasRightsItself = false;
                    }
                }
            }
            hasRights |= hasRightsItself;

            // Child webs are evaluated even when the web itself has no rights, so an inaccessible
            // web can still appear as the ancestor of accessible ones; their rights are ORed into
            // the result.
            if ((web.IsRootWeb && nav.Mode != "SITE") || getLowerItems)
                hasRights |= PopulateChildSites(xmlnode, web, iNodeId, sUser);

            if (!hasRightsItself)
            {
                // Same disabling rule as PopulateSiteNode: disable unless the search found rights
                // below, and disable any node already marked accessible="False". bool.ToString
                // yields "False", which matches what ShowAsEnabled writes.
                if (!(nav.isSearch && hasRights) || ((xmlnode.Attributes["accessible"] != null) && xmlnode.Attributes["accessible"].Value == false.ToString()))
                    nav.SetNodeDisabled(xmlnode);
            }
            return hasRights;
        }

        /// <summary>
        /// Populate Groups and Domain groups/ direct users.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="web"></param>
        /// <param name="iParentId"></param>
        /// <param name="sUser"></param>
        private bool PopulateGroupsAndDirectUsers(System.Xml.XmlNode node, Belvovan.SPObjects.IxcCPWeb web, int iParentId, string sUser)
        {
            var hasRightsItself = false;
            // Only spaces are encoded, as %20, for the groups.aspx link; other characters in the
            // URL pass through unchanged.
            var transformed = web.Url.Replace(" ", "%20");
            if (nav.CanAddGroups(web))
            {

                int iGroupFolderNodeId = -1;

                // if in user management mode do not add a folder between the Web and the groups
                XmlNode GroupNode = null;
                // Outside USERMGMNTGROUP, a Groups folder is inserted, labelled with SharePoint
                // groups plus domain groups. Example: 3 groups and 2 domain groups pass 5 to
                // AddCount2Name.
                if (nav.Mode != "USERMGMNTGROUP")
                {
                    string cGroupFolderName = Belvovan.CommonCore.xcAdminResources.Groups;
                    if (nav.Mode == "USERMGMNTGROUP" && web.IsRootWeb) {
                        cGroupFolderName = Belvovan.CommonCore.xcAdminResources.SiteGroups;
                    }
                    GroupNode = this.nav.createXMLNode(node.OwnerDocument, false, nav.AddCount2Name(cGroupFolderName, web.GetGroups().Count() + web.DomainGroupsCount), transformed + "/_layouts/groups.aspx", "FOLDER", web.GetSiteId(), iParentId, web.Url, this.hshRsc, ref iGroupFolderNodeId);
                    node.AppendChild(GroupNode);
                }
                else
                {
                    // In USERMGMNTGROUP, groups hang directly on the web node and take its node ID
                    // as their parent.
                    iGroupFolderNodeId = iParentId;
                    GroupNode = node;
                }

                PopulateGroups(GroupNode, iGroupFolderNodeId, web);
                // The direct Users folder is added only outside user management modes.
                if (!nav.isUserManagementMode())
                {
                    PopulateUsers(node, iParentId, web, false);
                }
            }

            return hasRightsItself;
        }

        /// <summary>
        /// Populate site content
        /// </summary>
        /// <param name="node"></param>
        /// <param name="web"></param>
        /// <param name="iParentId"></param>
        /// <param name="sUser"></param>
        private bool PopulateWebContent(System.Xml.XmlNode node, Belvovan.SPObjects.IxcCPWeb web, int iParentId, string sUser)
        {
            // Modes that do not allow site children get no content nodes and a false result.
            if (!nav.IsModeValidToGetSiteChildren())
                return false;

            var hasRightsItself = false;

            // Resets the shared aux to the parent's aux plus this web's WEB entry before any child
            // node is built; PopulateGroups then adds group keys to it.
            this.hshRsc = PopulateAuxRes(web, node);

            // LIST and LIBONLY modes skip groups and users and only add the Lists folder.
            if (nav.Mode != "LIST" && nav.Mode != "LIBONLY")
            {
                ////add the Groups and Direct User nodes if it is valid for the current Mode

                hasRightsItself = PopulateGroupsAndDirectUsers(node, web, iParentId, sUser);

                // User management modes stop after groups, so no Lists folder is added.
                if (nav.isUserManagementMode())
                {
                    return hasRightsItself;
                }

            }

            //add the List Node
            int iFolderNodeId = -1;
            // Adds only the LISTFOLDER placeholder; no list nodes are created here.
            System.Xml.XmlNode ListNode = nav.createXMLNode(node.OwnerDocument, false, Belvovan.CommonCore.xcAdminResources.Lists, web.Url + "/_layouts/mcontent.aspx", "LISTFOLDER", web.GetSiteId(), iParentId, web.Url, this.hshRsc, ref iFolderNodeId);
            node.AppendChild(ListNode);
            return hasRightsItself;
        }
        
        /// <summary>
        /// Populate child webs of a web
        /// </summary>
        /// <param name="node"></param>
        /// <param name="web"></param>
        /// <param name="iParentId"></param>
        /// <param name="sUser"></param>
        /// <returns></returns>
        private bool PopulateChildSites(System.Xml.XmlNode node, Belvovan.SPObjects.IxcCPWeb web, int iParentId, string sUser)
        {
            var hasRights = false;

            // nameList gathers titles and sites gathers the nodes of visible child webs; which of
            // the two is used depends on the cap test after the loop.
            var nameList = new List<string>();
           var sites = new List<XmlNode>();
            int iLessThanLimit = 0;
            int iCollNodeId = -1;
            int iSiteNavLimit = Navigation.NavigationLimit();
            foreach (var childweb in web.GetWebs())
            {
                var newNode = CreateWebNode(node, childweb, iParentId, out iCollNodeId);
                bool ignored = false;
                // Lower levels of each child are loaded in search mode, or for a BA when
                // SHOWALLBASITES is "true".
                var rightsExist = nav.isSearch || ((LibCommon.getAppSettings("SHOWALLBASITES").ToLower() == "true") && (this.nav.oUser.isUserBusinessAdministrator));
                var evaluate = EvaluateRights(childweb, newNode, iCollNodeId, sUser, ref ignored, rightsExist);
                // The result becomes true if any child web, or anything below it, is visible.
                hasRights = hasRights || ignored || evaluate;

                // Only visible children are kept. Webs with unique permissions get the
                // _notinherited image and security="unique"; inheriting webs get "parent".
                if (ignored || evaluate)
                {
                        nameList.Add(childweb.Title);
                        if (childweb != null)
                        {
                            string attrValue = "unique";
                            if (childweb.HasUniqueRoleAssignments)
                                Navigation.SetImage(newNode, @"_notinherited");
                            else
                                attrValue = "parent";

                        ((System.Xml.XmlElement) newNode).SetAttribute("security", attrValue);
                    }
                    sites.Add(newNode);
                }
         }

            // Outside search, more visible children than the cap means only the names go to
            // CreateFolders, which builds grouping folders, and the prepared nodes are not
            // appended. Example: a cap of 50 and 120 visible children produce folders.
            if (iSiteNavLimit < nameList.Count() && !nav.isSearch)
            {
                // cache - set up
                var folder = new Folder {nameList = nameList, iNav = iSiteNavLimit, CacheID = web.Url, xmldoc = node.OwnerDocument, iWapNodeId = iParentId, iCollNodeId = iCollNodeId, node = node, folderType = "WEBGROUPFOLDER", SiteId = web.GetSiteId(), 
                WebId= web.ID,
                topType =  null, Mode = null, sUser = null
                };
                nav.CreateFolders(folder);

            }
            else
            {
                // Outside search every node is appended. In search, the first cap-many are
                // appended, the next one triggers a single fake Sites node, and clearing blnfirst
                // stops the rest. Example: cap 2 and 5 sites append 2 nodes plus one fake node.
                bool blnfirst = true;
                foreach (XmlNode item in sites)
                {
                    if (blnfirst)
                    {
                        if (!nav.isSearch || iLessThanLimit < iSiteNavLimit)
                        {
                            node.AppendChild(item);
                            iLessThanLimit = iLessThanLimit + 1;
                        }
                        else
                        {
                            nav.AddFakeNavNode(node, iParentId, Belvovan.CommonCore.xcAdminResources.Sites);
                            blnfirst = false;
                        }
                    }
                }
            }
            return hasRights;
        }

        /// <summary>
        /// Populate Group Folder to hold the groups
        /// </summary>
        /// <param name="parentNode">Parent Node</param>
        /// <param name="iGroupFolderNodeId">Group Folder Node Id</param>
        /// <param name="webMetaData">web metadata</param>
        private void PopulateGroups(System.Xml.XmlNode parentNode, int iGroupFolderNodeId, Belvovan.SPObjects.IxcCPWeb webMetaData)
        {
            int iNodeId = -1;
            // Cap on group nodes per web, read from SPGROUPCAP.
            int NavigationLimit = Navigation.NavigationSPGroupUserLimit(@"SPGROUPCAP");
            int count = 0;
            foreach (var group in webMetaData.GetGroups())
            {
                // In user management modes with a group pattern, only groups whose lower-cased
                // name contains sGroupP as given are shown; otherwise every group passes.
                if (!nav.isUserManagementMode() || String.IsNullOrEmpty(this.nav.sGroupP) || group.Name.ToLower().IndexOf(this.nav.sGroupP) >= 0)
                {
                    // The group's name and ID go into the shared aux so they are stored on the
                    // group node; PopulateGroupUsers later reads GroupName back from that node's
                    // aux.
                    this.hshRsc["GroupName"] = group.Name;
                    this.hshRsc["GroupId"] = group.ID.ToString();
                    var childNode = nav.createXMLNode(parentNode.OwnerDocument, false, group.Name, webMetaData.Url + "/_layouts/people.aspx?MembershipGroupId=" + group.ID, "GROUP", webMetaData.GetSiteId(), iGroupFolderNodeId, webMetaData.Url, this.hshRsc, ref iNodeId);
                    parentNode.AppendChild(childNode);
                    count = count + 1;
                    // Stops after the cap; with a cap of 2, the third matching group is never
                    // added.
                    if (count >= NavigationLimit)
                        break;
                }
            }
            // The keys are removed only if a group node was added, so that user nodes built next
            // do not inherit a group's name and ID.
            if (count > 0)
            {
                this.hshRsc.Remove("GroupName");
                this.hshRsc.Remove("GroupId");
            }
            // Domain groups are listed inside the same groups folder through PopulateUsers in
            // group-folder mode.
            if (webMetaData.DomainGroupsCount > 0 && !nav.isUserManagementMode())   
            {
                PopulateUsers(parentNode, iGroupFolderNodeId, webMetaData, true);
            }
        }


        private void PopulateUsers(XmlNode parentNode, int iParentId, Belvovan.SPObjects.IxcCPWeb web, bool isGroupFolder)
        {

            int iFolderNodeId = -1;
            // In group-folder mode, entries go straight under parentNode. Otherwise a Users folder
            // with a null aux is created, labelled with users minus domain groups. Example: 10
            // users including 3 domain groups give a label count of 7.
            var UserNode = isGroupFolder
                               ? parentNode
                               : nav.createXMLNode(parentNode.OwnerDocument, false,
                                                   nav.AddCount2Name(Belvovan.CommonCore.xcAdminResources.Users, web.UserCount() - web.DomainGroupsCount),
                                                   web.Url + "/_layouts/user.aspx", "FOLDER", web.GetSiteId(), iParentId,
                                                   web.Url, null, ref iFolderNodeId);
            if (isGroupFolder)
                iFolderNodeId = iParentId;
            else
                parentNode.AppendChild(UserNode);

            // Cap on user nodes, read from SPUSERCAP.
            int NavigationLimit = Navigation.NavigationSPGroupUserLimit(@"SPUSERCAP");
            int count = 0;
            int iNodeId = -1;
            foreach (var user in web.GetUsers())
            {
                // dont populate user if you are trying to populate a from a site level group ( so all users vs when populating a domain group only users in that group)
                if (user.IsDomainGroup && !isGroupFolder)
                    continue;
                // Only entries whose IsDomainGroup equals isGroupFolder pass: domain groups in
                // group-folder mode, plain users otherwise.
                if (user.IsDomainGroup != isGroupFolder)
                    continue;

                var childNode = nav.createXMLNode(UserNode.OwnerDocument, false, user.Name,
                                                  web.Url + @"/_layouts/useredit.aspx?ID=" + user.ID, "USER", web.GetSiteId(), iFolderNodeId,
                                                  web.Url, this.hshRsc, ref iNodeId);
                UserNode.AppendChild(childNode);
                count = count + 1;
                if (count >= NavigationLimit)
                    break;

            }
        }
        
        

        public void PopulateGroupUsers(System.Xml.XmlNode folderXmlNode, galsaRio.Logic.PTTreeNode folderPTNode)
        {
            // Expands a group node. actionId holds the web URL, and GroupName comes from the aux
            // set by PopulateGroups; a node without that key makes the dictionary indexer throw
            // KeyNotFoundException.
            string cachedWebUrl = folderPTNode.actionId;
            Guid SiteGuid = folderPTNode.SITEGUID;
            Dictionary<string, string> hshRscInfo = folderPTNode.auxRsc;
            string group = hshRscInfo["GroupName"];
            var web = CommonWS.GetWebObject(SiteGuid, cachedWebUrl, true);
            var groupMembers = web.GetGroupByName(@group).GetUsers();
            // A group returning no member list leaves the folder empty.
            if (groupMembers == null)
            {
                return;
            }
            int iNavigationLimit = Navigation.NavigationSPGroupUserLimit(@"SPUSERCAP");
            int count = 0;
            int userNodeId = -1;

            foreach (IxcCPUser user in groupMembers)
            {
                string strID = user.ID.ToString();
                // Member nodes reuse the folder's own aux and take the folder's node ID as their
                // parent.
                System.Xml.XmlNode userNode = this.nav.createXMLNode(folderXmlNode.OwnerDocument, false, user.Name, cachedWebUrl + "/_layouts/useredit.aspx?ID=" + strID, "USER", SiteGuid, folderPTNode.iNodeId, cachedWebUrl, folderPTNode.auxRsc, ref userNodeId);
                folderXmlNode.AppendChild(userNode);
                count = count + 1;
                // Stops after the SPUSERCAP cap.
                if (count >= iNavigationLimit)
                {
                    return;
                }
            }
        }

        public void PopulateLists(System.Xml.XmlNode folderXmlNode, galsaRio.Logic.PTTreeNode folderPTNode)
        {
            string cWebUrlCached = folderPTNode.actionId;
            Guid SiteGuid = folderPTNode.SITEGUID;
            Guid WebId = folderPTNode.WEBGUID;
            var spList = new List<IxcCPList>();

            // The web is disposed at the end of the using block, so the lists are copied into a
            // List first. The ID is set from WEBGUID before Lists is read.
            using (var web = CommonWS.GetWebObject(SiteGuid, cWebUrlCached, false))
            {
                web.ID = WebId;
                spList = web.Lists.ToList();
            }


            if (spList != null)
                if (spList.Count() > 0)
                {
                    List<string> nameList = new List<string>();
                    int iNavigationLimit = Navigation.NavigationLimit();

                    // With no object passed, this copies the folder node's aux, which then serves
                    // as the shared aux for the list nodes.
                    this.hshRsc = PopulateAuxRes(null, folderXmlNode);

                    // Within the cap, list nodes are created directly. Example: a cap of 100 and
                    // 80 lists produce 80 nodes, or only the libraries in LIBONLY mode.
                    if (iNavigationLimit >= spList.Count())
                    {
                            CreateListNodes(spList, cWebUrlCached, folderXmlNode, folderPTNode);
                          
                        return;
                    }

                    int iCollNodeId = -1;

                    // cache - set up
                    foreach (IxcCPList spListItem in spList)
                    {
                        // In LIBONLY mode only document libraries contribute names to the grouping
                        // folders.
                        if (nav.Mode != "LIBONLY" || (nav.Mode == "LIBONLY" && spListItem.BaseType == SPBaseType.DocumentLibrary))
                        {
                            var displayName = nav.GetDisplayName(spListItem);
                            nameList.Add(displayName);
                        }
                    }
                    // Over the cap, CreateFolders gets the display names and builds
                    // LISTGROUPFOLDER grouping folders under the folder node instead of list
                    // nodes.
                    var folder = new Folder { nameList = nameList, iNav = iNavigationLimit, CacheID = cWebUrlCached, xmldoc = folderXmlNode.OwnerDocument, iWapNodeId = folderPTNode.iNodeId, iCollNodeId = iCollNodeId, node = folderXmlNode, folderType = "LISTGROUPFOLDER",
                    SiteId = SiteGuid,
                    WebId = WebId,
                    Mode = null, sUser = null, topType = null
                    };
                    nav.CreateFolders(folder);
                }
        }

       
        public void CreateListNodes(List<IxcCPList> lists, string siteUrl, XmlNode folderXmlNode, galsaRio.Logic.PTTreeNode folderPTNode)
        {
            var siteUri = new Uri(siteUrl);
            var strUrl = siteUri.GetLeftPart(UriPartial.Authority);

            foreach (IxcCPList spList in lists)
            {
                if ((nav.Mode != "LIBONLY") || (nav.Mode == "LIBONLY" && spList.isLibrary()))
                {
                    int listNodeId = -1;
                    var type = "LIST";
                    var dispName = nav.GetDisplayName(spList);
                    // Libraries get node type LIB, other lists LIST.
                    if (spList.isLibrary()) type = "LIB";

                    // Uses the shared aux as the caller left it: PopulateLists copies the folder's
                    // aux, and PopulateListFolder copies the node's.
                    System.Xml.XmlNode listNode = this.nav.createXMLNode(folderXmlNode.OwnerDocument, false, dispName, strUrl + spList.DefaultViewUrl, type, spList.ID, folderPTNode.iNodeId, "", hshRsc, ref listNodeId);
                    // The EditURL property is added to the decoded node info and then written back
                    // into the aux attribute so it is stored in the XML. This relies on
                    // createXMLNode having made the aux and image attributes.
                    var listNodeInfo = this.nav.getNodeInfo(listNode);
                    listNodeInfo.setProp("EditURL", siteUrl.Replace(" ", "%20") + "/_layouts/ListEdit.aspx?List={" + spList.ID.ToString() + "}");
                    listNode.Attributes["aux"].Value = listNodeInfo.getAux();
                    if (!String.IsNullOrEmpty(spList.ImageUrl))
                    {
                        // List images are stored as nav.CPURL plus the list's ImageUrl.
                        listNodeInfo.image = nav.CPURL + spList.ImageUrl;
                        listNode.Attributes["image"].Value = listNodeInfo.image;
                    }
                    folderXmlNode.AppendChild(listNode);
                }
            }
        }

        /// <summary>
        /// Populate Web under a Web Folder
        /// </summary>
        /// <param name="sUser"></param>
        /// <param name="node"></param>
        /// <param name="nd"></param>
        public void PopulateWeb(string sUser, System.Xml.XmlNode node, galsaRio.Logic.PTTreeNode nd)
        {
            bool ignore = true;
            // Expands one web node in place. getLowerItems is true, so content and child webs are
            // added, and both rights results are discarded.
            var web = CommonWS.GetWebObject(nd.SITEGUID, nd.url, true);

            EvaluateRights(web, node, nd.iNodeId, sUser, ref ignore, true);



        }

        /// <summary>
        /// Populate Child Lists on List Folder
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nd"></param>
        public void PopulateListFolder(System.Xml.XmlNode node, galsaRio.Logic.PTTreeNode nd)
        {
            // CacheID holds the web URL and actionId the site ID as a GUID string; new Guid throws
            // if actionId is not a GUID.
            string cacheId = nd.getProp<string>("CacheID");

            IxcCPWeb web;
            web = CommonWS.GetWebObject(new Guid(nd.actionId), cacheId, false);

            string groupName = nd.getProp<string>("FullName");
            // FullName is the grouping folder's name, and FilterList selects the lists that belong
            // to that folder.
            var spList = Navigation.FilterList<IxcCPList>(web.Lists.ToList(), groupName);
            // Copies the node's aux so later changes to the shared field do not alter nd.auxRsc.
            this.hshRsc = new Dictionary<string, string>(nd.auxRsc);
            CreateListNodes(spList, cacheId, node, nd);
        }


        /// <summary>
        /// Expands a grouping folder of child webs. The parent web is found from nd.guid and
        /// CacheID, its children are filtered by the folder name, and a node is appended for each
        /// visible child. The result ORs the incoming hasRights with every child's rights.
        /// </summary>
        public bool PopulateWebFolder(string sUser, System.Xml.XmlNode node, bool hasRights, galsaRio.Logic.PTTreeNode nd)
        {
            int iWapNodeId = -1;

            int iCollNodeId = -1;
            var webID = nd.guid;
            string cacheId = nd.getProp<string>("CacheID");


            var parent = CommonWS.GetWebObject(webID, cacheId, false);
            List<IxcCPWeb> childList = new List<IxcCPWeb>();
            foreach (IxcCPWeb childWeb in parent.GetWebs())
            {
                // A BA who is not site collection admin sees only non-root children that pass
                // IsWebAccessableForBusinessAdmins. That helper runs EvaluateRights on a separate
                // throwaway node, so these children are evaluated twice.
                if (!this.nav.isUserSCAdmin && this.nav.oUser.isUserBusinessAdministrator)
                {
                    if(!childWeb.IsRootWeb && IsWebAccessableForBusinessAdmins(node, sUser, ref hasRights, ref iWapNodeId, iCollNodeId, childWeb))
                        childList.Add(childWeb);
                }
                else
                {
                    childList.Add(childWeb);
                }

            }
            string groupName = nd.getProp<string>("FullName");
            foreach (IxcCPWeb web in Navigation.FilterList<IxcCPWeb>(childList, groupName))
                {
                    // Each child's aux is the folder node's aux plus the child's WEB entry.
                    this.hshRsc = PopulateAuxRes(web, node);
                    System.Xml.XmlNode childNode = this.nav.createXMLNode(node.OwnerDocument, false, web.Title, web.Url, "WEB", web.ID, iCollNodeId, "", this.hshRsc, ref iWapNodeId);
                    bool ignore = false;

                    // getLowerItems is false, so only root webs get content here.
                    bool evaluate = EvaluateRights(web, childNode, iWapNodeId, sUser, ref ignore, false);

                    hasRights = hasRights || ignore || evaluate;
                    if (ignore || evaluate)
                    {
                        
                        node.AppendChild(childNode);
                        string attrValue = "unique";
                        if (web.HasUniqueRoleAssignments)
                            Navigation.SetImage(childNode, @"_notinherited");
                        else
                            attrValue = "parent";

                        ((System.Xml.XmlElement) childNode).SetAttribute("security", attrValue);
                        
                    }

                }
            
            return hasRights;
        }



        public void PopulateSiteCollectionFolder(string sUser, System.Xml.XmlNode node, galsaRio.Logic.PTTreeNode nd, int iWapNodeId, object cacheList, string folderName)
        {
            // Selects the site collections for this folder, from cacheList when given or freshly
            // fetched, then appends them. Security trimming applies only under postponed trimming
            // for a non-BA.
            List<galsaRio.Logic.SPSiteContainer> currentSites = FilterSiteColletionByFolderName(folderName, sUser, cacheList);

            // work out the local site collections ( i.e. My site collections can be remote so excluding them)
            AddSiteCollections(currentSites, node.OwnerDocument, node, iWapNodeId, sUser, false, false, nav.PostponeSecuritytrim && !this.nav.oUser.isUserBusinessAdministrator);


        }

        /// <summary>
        /// Builds but does not append a WEB node; callers decide whether to attach it. The new node
        /// ID comes back through iSiteNodeId.
        /// </summary>
        public System.Xml.XmlNode CreateWebNode(System.Xml.XmlNode parentXMLnode, Belvovan.SPObjects.IxcCPWeb web, int iParentId, out int iSiteNodeId)
        {
            iSiteNodeId = -1;
           
            var webTitle = galsaRio.Logic.Common.GetDisplayName(web, true);
            if (web.IsRootWeb)
            {
                webTitle = galsaRio.Reports.ReportsCommon.GetRootSiteName(webTitle);
            }

            // Sets the shared aux to the parent's aux plus this web's WEB entry; the node below is
            // created with it.
            hshRsc = PopulateAuxRes(web, parentXMLnode);

            System.Xml.XmlNode newNode = nav.createXMLNode(parentXMLnode.OwnerDocument, false, webTitle, web.Url, "WEB", web.ID, iParentId, "", this.hshRsc, ref iSiteNodeId);


            // Root webs get the _root image and are marked as having unique security.
            if (web.IsRootWeb)
            {
                Navigation.SetImage(newNode, @"_root");
                ((System.Xml.XmlElement) newNode).SetAttribute("security", "unique");
            }
            return newNode;
        }

        /// <summary>
        /// Returns true when the web or any descendant is visible, and ORs that into hasRights. The
        /// node built here is not attached; only iSiteNodeId is kept.
        /// </summary>
        private bool IsWebAccessableForBusinessAdmins(System.Xml.XmlNode node, string sUser, ref bool hasRights, ref int iSiteNodeId, int iParentId, Belvovan.SPObjects.IxcCPWeb web)
        {
          
                var newNode = this.CreateWebNode(node, web, iParentId, out iSiteNodeId);
                bool ignored = false;
                bool evaluate = this.EvaluateRights(web, newNode, iSiteNodeId, sUser, ref ignored, this.nav.isSearch);
                hasRights = (hasRights || ignored) || evaluate;
                if (ignored || evaluate)
                {
                    
                    return true;
                }
                  
                return false;
        }


        public bool ShowAsEnabled(Belvovan.SPObjects.IxcCPWeb web, string sUser, XmlNode node)
        {
            var accessibilityChecked = false;
            bool showisAccessible = false;
            // When a node is given, the accessibility result is written to it as "True" or
            // "False". That happens even if the search filter below then rejects the web.
            if (node != null)
            {
                showisAccessible = isSiteAccessible(web, sUser);
                ((XmlElement)node).SetAttribute("accessible", showisAccessible.ToString());
                accessibilityChecked = true;
            }

            // Webs rejected by the search filter are never enabled. Otherwise the result is their
            // accessibility, or true for a farm administrator in a search report. Example: an
            // inaccessible web in a farm-admin search report is still enabled.
            if (this.nav.WebAllowedBySearch(web.Title, web.Url))
            {
                if (!accessibilityChecked)
                    showisAccessible = this.isSiteAccessible(web, sUser);
                return showisAccessible || (this.nav.oUser.isUserFarmAdministrator && this.nav.IsReport && this.nav.isSearch);
            }
            return false;
        }



        public bool isSiteAccessible(Belvovan.SPObjects.IxcCPWeb web, string sUser)
        {
            var result = false;
            // Without a user name, the current user's access is checked using flags from
            // ShouldWeCheckSubRights; bytReport is passed into the isNavigation position. With a
            // name, only its presence matters, and a ViewPages permission check decides.
            if (string.IsNullOrEmpty(sUser))
            {
                bool blnCheckSubsiteRights;
                bool bytReport;
                bool isAction;
                nav.ShouldWeCheckSubRights(out blnCheckSubsiteRights, out bytReport, out isAction);
                result = IsSiteAccessible(web, nav.sCurrentUser, blnCheckSubsiteRights, isAction, bytReport, false, false);
            }
            else
            {
                result = CommonClient.DoesUserHasPermissions(web.GetSiteId(), web.Url, SPBasePermissions.ViewPages);
            }
            return result;
        }

        public static bool IsSiteAccessible(Belvovan.SPObjects.IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights,
bool isAction, bool isNavigation, bool reloadUser, bool dummy)
        {
            galsaRio.Logic.CPUserValues userValues;
            // If the user is accessible by default, the check ends true; otherwise the SharePoint
            // check uses the farm-admin and restricted-security values returned here.
            if (Belvovan.Core.Logic.Details.Details1.IsAccessibleByDefault(sCurrentUser, isAction, isNavigation, reloadUser, out userValues))
            {
                return true;
            }

            return  SPAccessClient.IsSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, userValues.isUserFarmAdministrator, true, userValues.ApplyResrictedSecurity(isNavigation, isAction));
            
        }


        public void CreateSiteCollectionsFromDB(int iTopNodeId, System.Xml.XmlDocument xmldoc, System.Xml.XmlNode TopNode, Dictionary<string, string> hshRsc)
        {
            var dataMgt = new WebDataManager();
            string strDBKeyName = "xcAdmin";
            try
            {
                // Opens the admin database connection under the xcAdmin key; the finally block
                // closes it even when reading fails.
                quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(strDBKeyName, dataMgt);

                Dictionary<string, object> htParams = new Dictionary<string, object>();
                CPSqlDataReader tRdr = null;

                htParams.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId());
                htParams.Add("@HOSTEDTOKEN", "HOSTED ONLINE");
                tRdr = dataMgt.GetDatareaderWParms(strDBKeyName, dataMgt.getSQL("SQL_14", "GET_SC_GUIDS"), htParams);

                // Replaces the registry of hosted site collections with an empty one before
                // filling it from the rows.
                Belvovan.SPAccessCore.SPAccessC.HostedSiteCollections = new Dictionary<Guid, string>();
                // Dictionary.Add throws if WAP or WAPGUID is already present, and WAPGUID copies
                // FARMGUID, so the passed dictionary must hold FARMGUID and neither WAP key.
                hshRsc.Add("WAP", "");
                hshRsc.Add("WAPGUID", hshRsc["FARMGUID"]);
               
                while (tRdr.Read())
                {
                    string siteUrl = galsaRio.Logic.CoreCommon.xc2string(tRdr["SITEURL"]);
                    Guid siteGuid = (Guid)tRdr["SITEGUID"];
                    string sSite = galsaRio.Logic.CoreCommon.xc2string(tRdr["SITE"]);

                    // A duplicate site GUID makes Add throw, which ends the loop through the
                    // catch; nodes appended before that remain.
                    Belvovan.SPAccessCore.SPAccessC.HostedSiteCollections.Add(siteGuid, siteUrl.ToLower());

                    int siteNodeId = -1;
                    XmlNode siteNode = nav.createXMLNode(xmldoc, false, sSite, siteUrl, "SITE", siteGuid, iTopNodeId, "", hshRsc, ref siteNodeId);
                    TopNode.AppendChild(siteNode);

                }


            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetSiteCollectionsFromDb " + ex.ToString(), galsaRio.Logic.CoreCommon.NavigationSwitch);
            }
            finally
            {
                // Closing the connection closes its data reader too.
                dataMgt.CloseConnection(strDBKeyName);
            }


        }

        public bool AddSiteCollections(List<galsaRio.Logic.SPSiteContainer> sites, XmlDocument xmldoc, XmlNode node, int iWapNodeId,
                                       string sUser, bool isFullDiscovery, bool isSearchTree, bool doSecurityTrim)
        {
            int count = 0;
            // sWebSecurityCheck is true when a user name is given. siteSec starts true only when
            // none is given, becomes true once any node is appended, and is the return value.
            bool sWebSecurityCheck = !string.IsNullOrEmpty(sUser);
            bool siteSec = !sWebSecurityCheck;

            var iSiteNavLimit = Navigation.NavigationLimit();
            // Under the OneDrive folder the cap is raised to 99999.
            if (node.Attributes["type"].Value == "ONEDRIVEFOLDER")
                iSiteNavLimit = 99999;

            try
            {
                foreach (SPSiteContainerClient spSiteCollItem in sites)
                {
                    try
                    {
                        // The cap is enforced only in search mode; outside search every site is
                        // visited.
                        if (!nav.isSearch || (count < iSiteNavLimit))
                        {
                            // Under a FARM node, personal OneDrive URLs are skipped, and under
                            // ONEDRIVEFOLDER only those URLs are kept.
                            if (node.Attributes["type"].Value == "FARM" && spSiteCollItem.URL.Contains("my.sharepoint.com/personal/"))
                                continue;
                            if (node.Attributes["type"].Value == "ONEDRIVEFOLDER" && !spSiteCollItem.URL.Contains("my.sharepoint.com/personal/"))
                                continue;
                            galsaRio.Logic.CPLock siteLock;
                            string sLockReason = string.Empty;

                            nav.WriteTrace(TraceLevel.Verbose, "AddSiteCollections - processing " + spSiteCollItem.URL);

                            string sTitle = spSiteCollItem.SiteName;

                            // SHOWURLASTITLE set to "true" or "sitecolonly" makes the URL the node
                            // title.
                            if (galsaRio.Logic.CoreCommon.getAppSettings("SHOWURLASTITLE").ToLower().Trim() == "true" || galsaRio.Logic.CoreCommon.getAppSettings("SHOWURLASTITLE").ToLower().Trim() == "sitecolonly")
                            {
                                sTitle = spSiteCollItem.URL;
                            }

                            // The lock is fixed to no_scLock here, so locked is false and no
                            // Locked attribute is added in this method.
                            siteLock = galsaRio.Logic.CPLock.no_scLock;

                            var siteCollUrl = spSiteCollItem.URL;

                            var iSiteCollNodeId = -1;
                            hshRsc = PopulateAuxRes(spSiteCollItem, node);

                            string type = (node.Attributes["type"].Value != "ONEDRIVEFOLDER") ? "SITE" : "ONEDRIVE";
                            XmlElement siteCollectionNode = nav.createXMLNode(xmldoc, false, sTitle, siteCollUrl, type, spSiteCollItem.guid, iWapNodeId, "", hshRsc, ref iSiteCollNodeId);
                            bool locked = (siteLock == galsaRio.Logic.CPLock.scStorePlusDataLock || siteLock == galsaRio.Logic.CPLock.scStorePlusNoDataLock);
                            //adding a lock icon
                            if (locked)
                                siteCollectionNode.SetAttribute("Locked", sLockReason);
                            //Site should be visible with Locked by indicator .
                               
                            bool postPoneTrim = (!sWebSecurityCheck && !locked);

                            if (!doSecurityTrim)
                            {
                                if (!locked || (this.nav.Mode == "NAVIGATION" && !this.nav.isSearch))
                                {
                                    Belvovan.SPObjects.IxcCPWeb site = CommonWS.GetWebObject(spSiteCollItem.guid, spSiteCollItem.URL, false);
                                    // With isSearchTree false, this reduces to full discovery or a
                                    // given user name. In that case PopulateSiteNode builds the
                                    // root web, and its rights result decides whether the site
                                    // node is appended.
                                    if (!isSearchTree && (isFullDiscovery || sWebSecurityCheck) || isSearchTree && isFullDiscovery && (nav.isSearch || (this.nav.Mode == "CHILD")))
                                    {
                                        postPoneTrim = PopulateSiteNode(sUser, siteCollectionNode, null, false);
                                        var ReadOnly = locked || (this.nav.Mode == "CHILD" || this.nav.Mode == "SITE") && (!IsSiteAccessible(site, this.nav.sCurrentUser, false, false, false, false, false));
                                        if (isSearchTree)
                                        {
                                            if (ReadOnly)
                                                this.nav.SetNodeDisabled(siteCollectionNode);
                                        }

                                    }

                                    else if (this.nav.Mode == "NAVIGATION" && this.nav.WebAllowedBySearch(spSiteCollItem.SiteName, spSiteCollItem.URL))
                                    {
                                        // Same enabled rule as ApplyPostponedSecurity.
                                        bool isEnabled = !locked &&
                                                            ((!this.nav.oUser.isUserBusinessAdministrator && (SPAccessC.isClientOM || ShowAsEnabled(site, sUser, siteCollectionNode))) ||
                                                             (this.nav.oUser.isUserBusinessAdministrator && this.nav.BAAccessibleSC.Contains(spSiteCollItem.guid)));
                                        if (!isEnabled)
                                            this.nav.SetNodeDisabled(siteCollectionNode);
                                        // In NAVIGATION mode a disabled node is still appended for
                                        // a farm administrator when SUPERADMIN is "TRUE". The same
                                        // holds in a SITE report, and for a locked site in SITE
                                        // mode. Example: a farm admin under SUPERADMIN sees a
                                        // disabled site rather than losing it.
                                        bool allLocsUnaccessable = isEnabled ||
                                                                (this.nav.oUser.isUserFarmAdministrator && Belvovan.Lib.LibCommon.getAppSettings("SUPERADMIN").Trim().ToUpper() == "TRUE" && (this.nav.Mode == "NAVIGATION" || (this.nav.Mode == "SITE" && this.nav.IsReport))) ||
                                                                ((locked && this.nav.oUser.isUserFarmAdministrator) && this.nav.Mode == "SITE");
                                        postPoneTrim = allLocsUnaccessable;
                                    }
                                }


                            }

                            if (postPoneTrim )
                            {
                                if (node != null)
                                    node.AppendChild(siteCollectionNode);
                                else
                                    xmldoc.AppendChild(siteCollectionNode);

                                // Count grows only for appended nodes, so skipped sites do not use
                                // up the search cap.
                                siteSec = true;
                                count = count + 1;
                            }
                        }
                        else
                        {
                            // Once the search cap is reached, one fake Site Collections node is
                            // added and the loop stops.
                            nav.AddFakeNavNode(node, iWapNodeId, Belvovan.CommonCore.xcAdminResources.SiteCollections);
                            break;
                        }
                    }
                    catch (Exception exsps)
                    {
                        // A failing site is traced at verbose level and the loop moves on to the
                        // next one.
                        nav.WriteTrace(TraceLevel.Verbose, "AddSiteCollections client: Processing: " + spSiteCollItem.SiteName + "; exception: " + exsps.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                nav.WriteTrace(TraceLevel.Verbose, "AddSiteCollections client: exception: " + ex.ToString());
            }

            return siteSec;

        }

        public bool AddSiteCollectionToProcessingList(galsaRio.Logic.SPSiteContainer spSiteColl, List<galsaRio.Logic.SPSiteContainer> sites, string sUser)
        {
            string sTitle;
            bool isEnabled = false;
            // Under postponed trimming for a non-BA, the site is added without the check, and the
            // returned isEnabled stays false.
            if ((nav.PostponeSecuritytrim && !this.nav.oUser.isUserBusinessAdministrator) || IsSiteCollectionProcessable(spSiteColl, sUser, out sTitle, out isEnabled)) {
                sites.Add(spSiteColl);
            }
            return isEnabled;
        }

        public bool IsSiteCollectionProcessable(galsaRio.Logic.SPSiteContainer sc, string sUser, out string sTitle, out bool isEnabled)
        {
            // The container must be an SPSiteContainerClient; any other type makes this cast throw
            // InvalidCastException.
            SPSiteContainerClient spSiteColl = (SPSiteContainerClient)sc;
            galsaRio.Logic.CPLock siteLock = galsaRio.Logic.CPLock.no_scLock;
            nav.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - processing " + spSiteColl.URL);

          // A user who is not site collection admin is rejected at once, with an empty title and
          // isEnabled false.
          if (!SPAccessClient.IsUserSCAdmin(spSiteColl.guid, spSiteColl.URL, sUser, false))
            {
                sTitle = "";
                isEnabled = false;
                return false;
            }

          var spSite = CommonWS.GetWebObject(spSiteColl.guid, spSiteColl.URL, false);

           sTitle = spSiteColl.SiteName;


            // siteLock is never changed from no_scLock, so notlocked is true in this method.
            var notlocked = siteLock != galsaRio.Logic.CPLock.scStorePlusDataLock && siteLock != galsaRio.Logic.CPLock.scStorePlusNoDataLock;
            

            isEnabled = false;


            // A non-BA is enabled by client OM or ShowAsEnabled, called without a node so no
            // attribute is written. A BA is enabled only when the site is in BAAccessibleSC.
            if (!this.nav.oUser.isUserBusinessAdministrator)
            {
                isEnabled = SPAccessC.isClientOM || (notlocked && ShowAsEnabled(spSite, sUser, null));
            }

            else
            {
                if (notlocked)
                {
                    isEnabled = this.nav.BAAccessibleSC.Contains(spSiteColl.guid);
                }
            }
            // Processable when a non-BA is searching, when the site is enabled, or for a farm
            // administrator in NAVIGATION mode, or in SITE mode when the site is not locked.
            // Example: a BA that is not farm admin, with a site outside BAAccessibleSC, gets
            // false.
            var allLocsUnaccessable = (this.nav.isSearch && !this.nav.oUser.isUserBusinessAdministrator) || isEnabled || ((this.nav.oUser.isUserFarmAdministrator && this.nav.Mode == "NAVIGATION") ||
                                                   ((notlocked && this.nav.oUser.isUserFarmAdministrator) &&
                                                    (this.nav.Mode == "SITE")));

            nav.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - processing " + spSiteColl.URL + " returns: " + allLocsUnaccessable.ToString());

            return allLocsUnaccessable;
        }
        
        
        public List<galsaRio.Logic.SPSiteContainer> FilterSiteColletionByFolderName(string folderName, string sUser, object cacheData)
        {
            var sites = new List<galsaRio.Logic.SPSiteContainer>();
            if (cacheData == null)
            {
                // Without cached data, the list is fetched fresh with PostponeTrim false, so sites
                // where the user is not site collection admin are dropped.
                sites = GetSortedSCList();

            }
            else
            {
                // The as cast yields null if the cached object is not a list of site containers.
                sites = cacheData as List<galsaRio.Logic.SPSiteContainer>;
            }
            sites = SPACompatible.FilterSiteCollections(sites, false);
                        
            // FilterList keeps the sites belonging to the named folder.
            var currentSites = Belvovan.Core.Logic.Navigation.Navigation.FilterList<galsaRio.Logic.SPSiteContainer>(sites, folderName);

            
            List<galsaRio.Logic.SPSiteContainer> newSites = new List<galsaRio.Logic.SPSiteContainer>();

            // With site cache preloading on, a non-BA's list is narrowed further by the processing
            // check.
            if (Navigation.PreloadSiteCache() && !this.nav.oUser.isUserBusinessAdministrator)
            {
                foreach (var siteItem in currentSites)
                {
                    AddSiteCollectionToProcessingList(siteItem, newSites, sUser);
                }
                return newSites;
            }
            return currentSites;
        }

        private Dictionary<string, string> PopulateAuxRes(object passedObject, XmlNode parentNode)
        {
            // Three cases. With a null object, the parent's aux is copied. A site container gets
            // fresh FARM, WAP and SITE entries and ignores the parent. A web gets the parent's aux
            // plus a WEB entry. Any other type gives an empty dictionary.
            var hshRsc = new Dictionary<string, string>();
            var site = passedObject as Belvovan.SPAccessCore.ClientOM.SPSiteContainerClient;
            var web = passedObject as Belvovan.SPObjects.IxcCPWeb;
            if (passedObject == null)
            {
                ReadParentAux(parentNode, ref hshRsc);
            }

            else if (site != null)
            {
                var farm = SPAccessC.GetCPFarm();
                NavAccess.SetAux("FARM", farm, hshRsc, farm.Id);
                // wap only known once sitecoll is known
                var wap = SPAccessC.GetCPWap(null);
                NavAccess.SetAux("WAP", wap, hshRsc, wap.Id);
                NavAccess.SetAux("SITE", site, hshRsc, site.guid);
            }
            else if (web != null)
            {
                ReadParentAux(parentNode, ref hshRsc);
                NavAccess.SetAux("WEB", web, hshRsc, web.ID);
            }
            return hshRsc;
        }

        private void ReadParentAux(XmlNode parentNode, ref Dictionary<string, string> auxRes)
        {
            ////aux was populated from the parent node so copy it into new hash array
            var parentData = nav.getNodeInfo(parentNode);

            // Copies the parent's aux, so edits to the child dictionary do not reach the parent's.
            // With no parent aux, the fresh empty dictionary is left as it is.
            if (parentData.auxRsc != null)
                auxRes = new Dictionary<string, string>(parentData.auxRsc);
            
        }
        /// <summary>
        /// Entry point: copies the contract onto nav, builds the full tree from a FARM top with
        /// empty patterns, and returns the XML as a string. Any failure is rethrown wrapped, with
        /// the original as inner exception.
        /// </summary>
        public string BuildXmlTreeInt(NavigationDataContract contract)
        {
            try
            {
                Initialize(contract);

                return this.BuildXmlTree(true, "FARM", "a", "", "", "", false, contract.User).OuterXml;
            }
            catch (Exception ex)
            {
                throw new ControlPointException("Exception in BuildXmlTree Client", ex);
            }

        }

        public string GetCentralAdminURL()
        {
            return nav.GetCentralAdminURL();
        }

        /// <summary>
        /// Copies request values onto the shared Navigation before BuildXmlTree runs, which reads
        /// Mode, user and report flags from it. The account doubles as the current user, and the
        /// zone is fixed to Default.
        /// </summary>
        private void Initialize(NavigationDataContract contract)
        {
            this.nav.IsReport = contract.IsReport;
            this.nav.FromSearch = contract.FromSearch;
            this.nav.SessionId = contract.SessionId;
            this.nav.Mode = contract.Mode;
            this.nav.AddCount = contract.AddCount;
            this.nav.Account = contract.Account;
            this.nav.sCurrentUser = contract.Account;
            this.nav.CPZone = SPUrlZone.Default;
            Belvovan.Core.Logic.Navigation.Navigation.LogInRemoteUser(contract);
            this.nav.PopulateTypes(false);
        }

        public XmlDocument BuildXmlTree(bool isMainNav, string topType, string TopGuid, string sNamePattern, string sURLPattern, string sGroupPattern,
                                       bool blnTopNodeOnly, string sUser)
        {
            bool isFullDiscovery;
            XmlDocument xmldoc = new XmlDocument();
            // Sets up patterns and user on nav and reports whether this is full discovery, which
            // chooses the kind of top node.
            this.nav.InitializeTreeBuilding(isMainNav, sNamePattern, sURLPattern, sGroupPattern, sUser, out isFullDiscovery);
            XmlNode topSNTorenode = null;
            int iTopNodeId = -1;
            

            // Only a FARM top type or CHILD mode builds anything; otherwise an empty document is
            // returned.
            if (topType == "FARM" || this.nav.Mode == "CHILD")
            {
                Guid guidFarm = Belvovan.SPAccessCore.SPAccessC.GetFarmId();

                var hshRsc = populateAuxRes(null);

                if (isFullDiscovery)
                {
                    // Full discovery uses a USER node named after sUser as the root instead of the
                    // farm.
                    topSNTorenode = nav.createXMLNode(xmldoc, false, sUser, "@user", "USER", guidFarm, -1, "", null, ref iTopNodeId);
                }
                else
                {
                    var PTFarm = galsaRio.Logic.Common.getFarmObject();
                    topSNTorenode = nav.createXMLNode(xmldoc, false, PTFarm.sName, galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCENTRALURL"), "FARM", guidFarm, -1, "", hshRsc, ref iTopNodeId);
                }

                xmldoc.AppendChild(topSNTorenode);
                var topnd = nav.getNodeInfo(topSNTorenode);

                // The accessible site collection set for a BA is computed before population,
                // because AddSiteCollections and IsSiteCollectionProcessable read BAAccessibleSC.
                if (this.nav.oUser.isUserBusinessAdministrator && this.nav.isMode4BAs())
                {
                    this.nav.BAAccessibleSC = this.nav.getBASiteCollections(this.nav.BAAccessibleWAP);
                }

                this.nav.PopulateWAPNode("", topSNTorenode, topnd);

                // When INCLUDEONEDRIVEHIERARCHY is "true", a ONEDRIVEFOLDER node with a fixed GUID
                // and empty aux is added under the top node and populated. Under it,
                // AddSiteCollections keeps only personal URLs and lifts the cap.
                if (galsaRio.Logic.CoreCommon.getAppSettings("INCLUDEONEDRIVEHIERARCHY").ToLower() == "true")
                {
                    var odNode = nav.createXMLNode(xmldoc, false, Belvovan.CommonCore.xcAdminResources.OneDriveSiteCollections, galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCENTRALURL"), "ONEDRIVEFOLDER", new Guid("E9C7F9F7-5F77-4B1D-B004-A447DC3E7B59"), -1, "", new Dictionary<string, string>(), ref iTopNodeId);
                    topSNTorenode.AppendChild(odNode);

                    var odNodeInfo = nav.getNodeInfo(odNode);

                    this.nav.PopulateWAPNode("", odNode, odNodeInfo);
                }
            }
            return xmldoc;
        }



        public static Dictionary<string, string> populateAuxRes(object passedObject)
        {
            // Starts from NavAccess's aux and sets FARMNAME, replacing any existing entry; a
            // missing farm or empty name gives the literal "Cloud Farm".
            Dictionary<string, string> hshRsc = NavAccess.populateAuxRes(passedObject);



            var farm = galsaRio.Logic.Common.getFarmObject();
            if (farm != null && !string.IsNullOrEmpty(farm.sName))
            {
                hshRsc["FARMNAME"] = farm.sName;
            }
            else
            {
                hshRsc["FARMNAME"] = "Cloud Farm";
            }
            return hshRsc;
        }



        public List<galsaRio.Logic.SPSiteContainer> GetSortedSiteCollectionList(SPWebApplication WAP)
        {
            // Delegates to GetSortedSCList, applying postponed trimming as configured on nav.
            return(GetSortedSCList(nav.PostponeSecuritytrim)); 
        }

        



        static public List<galsaRio.Logic.SPSiteContainer> GetSortedSCList(bool PostponeTrim = false)
        {
            var spSortedColl = new List<galsaRio.Logic.SPSiteContainer>();

            SPSiteContainerClient spSite;

            try
            {
                List<CPCACommon.SiteCollectionDetails> availableSCs = SPAccessClientC.GetAvailableSCs();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Available Site collections found {0}", availableSCs.Count), galsaRio.Logic.CoreCommon.NavigationSwitch);

                String primSiteUrl = galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCONFIGURL").ToLower().TrimEnd(new[] { '/' });
                primSiteUrl = primSiteUrl.Replace("/cpconfig", string.Empty);

                

                if (availableSCs != null && availableSCs.Count > 0)
                {
                    foreach (CPCACommon.SiteCollectionDetails tempSC in availableSCs)
                    {
                        // The shared hosted registry is updated under a lock, and the first URL
                        // seen for a GUID is kept.
                        lock (SPAccessCore.SPAccessC.HostedSiteCollections)
                        {
                            if (!SPAccessCore.SPAccessC.HostedSiteCollections.ContainsKey(tempSC.SiteGuid))
                            {
                                SPAccessCore.SPAccessC.HostedSiteCollections.Add(tempSC.SiteGuid, tempSC.SiteUrl.ToLower());
                            }
                        }

                        Guid refference = tempSC.SiteGuid;
                        // Duplicate GUIDs in the source list are added only once.
                        if (!spSortedColl.Exists(site => ((SPSiteContainerClient)site).guid == refference))
                        {
                            spSite = new SPSiteContainerClient();
                            spSite.URL = tempSC.SiteUrl.ToLower();  
                            spSite.guid = tempSC.SiteGuid;
                            spSite.SiteName = tempSC.SiteName;

                            // The primary site's name gets the Primary resource text appended.
                            if (spSite.URL.ToLower().TrimEnd(new[] { '/' }) == primSiteUrl) {
                                spSite.SiteName = spSite.SiteName + " " + xcAdminResources.Primary;
                            }

                            var User = SPAccessCore.SPAccessC.GetUserName();

                            try
                            {
                                // Unless trimming is postponed, sites where the current user is
                                // not site collection admin are skipped. A failing admin check
                                // also skips the site instead of aborting the list.
                                if (!PostponeTrim && !SPAccessClient.IsUserSCAdmin(spSite.guid, spSite.URL, User, true))
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Security - User {0} is unable to access site collection {1}", User, spSite.URL), Navigation.NavigationTimingSwitch);
                                    continue;
                                }
                               
                            }
                            catch (Exception e)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Info, String.Format("User {0} is unable to access site collection {1} : {2}", User, spSite.URL, e.ToString()), Navigation.NavigationTimingSwitch);
                                continue;
                            }

                            if (!SPAccessCore.SPAccessC.HostedSiteCollections.ContainsKey(spSite.guid))
                            {
                                SPAccessCore.SPAccessC.HostedSiteCollections.Add(spSite.guid, spSite.URL);
                            }

                            spSortedColl.Add(spSite);
                        }
                    }
                }

                // Sorts with the container's comparer, then moves the primary site to the front.
                // An index of 0 needs no move, and -1 means no primary site was found.
                spSortedColl.Sort(galsaRio.Logic.SPSiteContainer.Compare);
                //bring the primary site to the top of the list

                int iMTFRoot = spSortedColl.FindIndex(s => ((SPSiteContainerClient)s).URL.ToLower().TrimEnd(new[] { '/' }) == primSiteUrl);
                if (iMTFRoot > 0)
                {
                    galsaRio.Logic.SPSiteContainer ptSiteWithFocus = spSortedColl[iMTFRoot];
                    spSortedColl.RemoveAt(iMTFRoot);
                    spSortedColl.Insert(0, ptSiteWithFocus);
                }
            }

            catch (Exception e)
            {
                // On failure the partly built list is still returned, and the count is traced
                // below.
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetSortedSiteCollectionsList-Client " + e.ToString(), galsaRio.Logic.CoreCommon.NavigationSwitch);
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, String.Format("Returning {0} Site collections", spSortedColl.Count), galsaRio.Logic.CoreCommon.NavigationSwitch);
        
            return spSortedColl;
        }
        #endregion Client methods
    }

    #endregion Client Navigation Class
}
