/*
 * Collects SharePoint users who should be added to a CP security group and hands them to
 * ActOnMembers. It runs either as a scheduled job through ActionManager or once for each site
 * collection and web during a traversal. On the first traversal call, the operation seeds a shared
 * SPGroupMemberCollection with the group's current members. Then, for each object, FindMembers
 * runs a FindMembersCommand that makes FindMembersReceiver append site collection administrators,
 * owners-group users and users holding a chosen permission level. The receiver remembers which
 * webs and site collections it has handled, so webs that inherit permissions from an already
 * handled parent add nothing again. The collection is shared by reference and is not emptied after
 * the first seed, so each ActOnMembers call gets every member found so far.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using galsaRio.Logic;
using Belvovan.CPCommon;
using System.Globalization;
using Belvovan.Core.Logic.CommonProcessing;

using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// One instance keeps its member collection and its processed-web list across all traversal
    /// callbacks, so results build up for the whole run.
    /// </summary>
    public class AutoAddUsersToCPOperation : OperationBase
    {
        private FindMembers findMembers;
        private ActOnMembers actOnMembers;

        /// <summary>
        /// Guards the one-time seeding of the member collection with the group's existing members;
        /// nothing resets it, so an instance seeds only once.
        /// </summary>
        private bool _isMembersCollectionInitialized = false;

        public AutoAddUsersToCPOperation()
            : base()
        {
            ReqAllowUnsafeUpdates = true;
            // Both helpers are built once here, so every later callback uses the same FindMembers
            // and therefore the same member collection.
            findMembers = new FindMembers(this);
            actOnMembers = new ActOnMembers(this);
        }

        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager actionManager = new ActionManager();
            // The job's parameter XML carries the options: which sources to include, the
            // permission level and the group name.
            var actData = CoreCommon.DeserializeXMLToObject<AAUser2CPData>(job.sParmXml);

            // Updates the deserialized options from the job and the selection before the action
            // runs.
            SchedulingCommon.UpdateActionData(job, selection, actData);
            actionManager.AutoAddUsersToCPAction(taskID, actData, common.guid.ToString(), common.type, true);
            // Whatever the action data holds in sWarnings after the action becomes the job's
            // status.
            job.sStatus = actData.sWarnings;
        }

        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            // The traversal's ActionData must be an AAUser2CPData, because SetCPGroupMembers casts
            // it directly.
            SetCPGroupMembers(web, trv);
        }

        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            if (proceedWithProcessing(spSiteColl))
            {
                SetCPGroupMembers(spSiteColl, trv);
            }

            // Returns false in every case, whether or not the site collection was processed.
            return false;
        }

        /// <summary>
        /// Shared path for webs and site collections, where o is an SPSite or an SPWeb.
        /// </summary>
        private void SetCPGroupMembers(object o, Traverse trv)
        {
            var d = (AAUser2CPData)trv.ActionData;

            if (!_isMembersCollectionInitialized)
            {
                // The flag is set before seeding, so an exception escaping the seed does not cause
                // another seed on the next callback. Seeding clears the collection and would drop
                // members found for earlier objects.
                _isMembersCollectionInitialized = true;
                // Existing members are read from the root site of the CP configuration, not from
                // the object being traversed.
                AddCurrentControlPointGroupMembers(SPAccessC.GetCPConfigurationRootSite().Site.Url, d.CPSecurityGroup);
            }

            findMembers.Invoke(o, d);
            // ActOnMembers receives the cumulative collection: the seeded members plus those found
            // for this object and all earlier ones.
            actOnMembers.Invoke(findMembers.Members, d);
        }

        /// <summary>
        /// Replaces the collection contents with the users of every group that
        /// GetIncrementalSPGroupsByName returns for groupName. They are tagged MemberAction None
        /// with no SPUrl, unlike found users, whose MemberAction names the FindAction that produced
        /// them.
        /// </summary>
        private void AddCurrentControlPointGroupMembers(string url, string groupName)
        {
            findMembers.Members.Clear();
            List<string> groups = Common.GetIncrementalSPGroupsByName(url, groupName);
            // The groups are read under elevated privileges, and the SPSite is opened and disposed
            // inside the delegate.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = new SPSite(url))
                {
                    SPWeb web = site.RootWeb;
                    // An exception anywhere in the loop, such as from the group lookup, stops the
                    // remaining groups from being read; only its message is logged.
                    try
                    {
                        foreach (string internalGroupName in groups)
                        {
                            SPGroup cpSPGroup = web.SiteGroups[internalGroupName];
                            if (cpSPGroup != null)
                            {
                                foreach (SPUser member in cpSPGroup.Users)
                                {
                                    findMembers.Members.Add(new SPGroupMember
                                    {
                                        LoginName = member.LoginName,
                                        DisplayName = member.Name,
                                        Email = member.Email,
                                        IsGroupMember = true,
                                        MemberAction = FindMembersReceiver.FindAction.None.ToString(),//there would not be any incremental action
                                        SPUrl = null
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string strTrace = string.Format("AutoAddUsersToCPOperation: Error Adding existing groups. \r\n {0}", ex.Message);
                        LoggingUtil.WriteTrace(TraceLevel.Error, strTrace, Traverse.TraverseTimingSwitch, 290);
                    }
                }
            });
        }

    }

    /// <summary>
    /// used to actually find the members and add them to the members collection
    /// </summary>
    internal class FindMembersReceiver
    {
        /// <summary>
        /// Values stored in SPGroupMember.MemberAction. None marks seeded existing members and has
        /// no finder in actionMaps.
        /// </summary>
        public enum FindAction
        {
            None,
            SiteCollectionAdmins,
            OwnersGroup,
            PermissionLevel
        }

        private OperationBase _operation;
        private SPGroupMemberCollection _collection;

        /// <summary>
        /// IDs of webs (SPWeb.ID) and site collections (SPSite.ID) already handled. They are kept
        /// for the receiver's lifetime, so an object is searched once and inheriting children do
        /// not repeat their parent.
        /// </summary>
        private List<Guid> _processedWebs;

        /// <summary>
        /// Maps each selectable source to its finder; Find runs every entry whose option flag in
        /// AAUser2CPData is set.
        /// </summary>
        private readonly Dictionary<FindAction, Action<object, AAUser2CPData>> actionMaps;

        public FindMembersReceiver(SPGroupMemberCollection collection, OperationBase operation)
        {
            // Kept by reference: this is the same instance FindMembers exposes as Members, so
            // additions made here are visible there.
            _collection = collection;
            _operation = operation;
            _processedWebs = new List<Guid>();

            actionMaps = new Dictionary<FindAction, Action<object, AAUser2CPData>>
            {
                { FindAction.SiteCollectionAdmins, (o,d) => FindSiteCollectionAdmins(o, d)},
                { FindAction.OwnersGroup, (o,d) => FindOwnersGroup(o, d)},
                { FindAction.PermissionLevel, (o,d) => FindPermissionLevel(o, d)},
            };
        }

        /// <summary>
        /// Every enabled finder is checked against the processed list before anything is marked, so
        /// all three can run for one object. Example: web A has unique permissions, its child B
        /// inherits, and IsUseParentPermissions is true. Find(A) runs the finders and marks A.
        /// Find(B) resolves to A, which is already processed, so nothing is added, and then B is
        /// marked.
        /// </summary>
        public void Find(object o, AAUser2CPData d)
        {
            foreach (var map in actionMaps)
            {
                if (ProcessThisAction(d, map.Key) && CanProcessWeb(o, d.IsUseParentPermissions))
                {
                    map.Value(o, d);
                }
            }
            CheckIfWebProcessed(o, d);
        }

        /// <summary>
        /// Only the three sources that have option flags can proceed; None yields false.
        /// </summary>
        private bool ProcessThisAction(AAUser2CPData d, FindAction action)
        {
            bool proceed = false;

            switch (action)
            {
                case FindAction.None:
                    proceed = false;
                    break;
                case FindAction.SiteCollectionAdmins:
                    proceed = d.IsSiteCollectionAdminsIncluded;
                    break;
                case FindAction.OwnersGroup:
                    proceed = d.IsOwnersGroupIncluded;
                    break;
                case FindAction.PermissionLevel:
                    proceed = d.IsPermissionLevelIncluded;
                    break;
            }

            return proceed;
        }

        /// <summary>
        /// Returns the object whose permissions apply: an SPSite unchanged, and a web with unique
        /// role assignments unchanged. For an inheriting web it returns the nearest unique ancestor
        /// when useParentWeb is true, or null when it is false. A null o comes back as null.
        /// </summary>
        private object GetFirstParentWithUniquePermissions(object o, bool useParentWeb)
        {
            if (o is SPSite) return o;

            var web = o as SPWeb;
            
            if (web != null && !web.HasUniqueRoleAssignments)
            {
                return useParentWeb ? Common.GetFirstUniqueParentWeb(o) : null;
            }

            return o;
        }

        /// <summary>
        /// True only if neither o nor its permission-bearing object is already processed. An
        /// inheriting web without IsUseParentPermissions resolves to null, which blocks every
        /// finder for it.
        /// </summary>
        private bool CanProcessWeb(object o, bool useParentWeb)
        {
            var id = Guid.Empty;

            if (TryGetWebId(o, ref id))
            {
                if(_processedWebs.Contains(id))
                {
                    return false;
                }
            }

            object firstUniqueWeb = GetFirstParentWithUniquePermissions(o, useParentWeb);

            if (firstUniqueWeb == null)
            {
                return false;
            }

            // Also false when the resolved object yields no usable ID.
            return TryGetWebId(firstUniqueWeb, ref id) && !_processedWebs.Contains(id);
        }

        /// <summary>
        /// Marks o as processed and then its permission-bearing object. If o was already marked, it
        /// returns early without touching the parent.
        /// </summary>
        private void CheckIfWebProcessed(object o, AAUser2CPData data)
        {
            var id = Guid.Empty;

            if (TryGetWebId(o, ref id))
            {
                if (!_processedWebs.Contains(id)) _processedWebs.Add(id);
                else return;
            }

            var first = GetFirstParentWithUniquePermissions(o, data.IsUseParentPermissions);

            if (TryGetWebId(first, ref id))
            {
                if (!_processedWebs.Contains(id)) _processedWebs.Add(id);
            }
        }

        /// <summary>
        /// Any non-null argument must be an SPSite or an SPWeb, otherwise w.ID dereferences null.
        /// Returns false for a null object or an empty GUID.
        /// </summary>
        private bool TryGetWebId(object o, ref Guid id)
        {
            if (o == null)
            {
                id = Guid.Empty;
                return false;
            }

            var w = o as SPWeb;
            var s = o as SPSite;

            id = s != null ? s.ID : w.ID;

            if (id == Guid.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the name listed for a permission level in the culture and the selection's common
        /// scope. It returns column 0 of the first row whose column 1 equals permLevel, ignoring
        /// case, and skips rows whose column 1 is any casing of GUEST, so asking for "guest"
        /// returns empty. An empty result means no match or a failure.
        /// </summary>
        public static string GetPermissionLevelByCultureAndSelection(string permLevel, CultureInfo culture, List<PTTreeNode> selection)
        {
            try
            {

                PTTreeNode common = Selection.SelectionCommon.getCommonScope(selection);
                DataTable permissions = galsaRio.Reports.ReportsCommon.PopulatePermissions(culture.ToString(), common.guid.ToString(), common.type.ToString(), string.Empty,
                    false, false, false, selection, false).Tables[0];

                int count = permissions.Rows.Count;
                string retResult = string.Empty;

                for (int iRow = 0; iRow < count; iRow++)
                {
                    var row = permissions.Rows[iRow];

                    if ((row[1]).ToString().ToUpper() != "GUEST")
                    {
                        if (((string)row[1]).ToLower() == permLevel.ToLower())
                        {
                            retResult = (string)row[0];
                            break;
                        }
                    }
                }
                return retResult;
            }
            catch
            {
                //any error comes out here
                CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("Could not fetch localized Permission level, using {0} instead.", permLevel), Traverse.TraverseTimingSwitch, 298);
                // Every exception is logged with the requested name and becomes an empty result.
                return String.Empty;
            }
        }

        /// <summary>
        /// Admins are taken for a site collection, or for a web only when IsUseParentPermissions is
        /// set, in which case the web's whole site collection is used. Claims-format logins are
        /// skipped, and each admin is recorded with the site collection URL.
        /// </summary>
        private void FindSiteCollectionAdmins(object o, AAUser2CPData data)
        {
            SPSite site = null;
            var siteO = o as SPSite;
            var webO = o as SPWeb;

            if (webO != null)
            {
                if(!data.IsUseParentPermissions)
                {
                    return;
                }
                site = webO.Site;
            }

            if (siteO != null)
            {
                site = siteO;
            }

            if (site == null) return;

            foreach (SPUser admin in site.RootWeb.SiteAdministrators)
            {
                if(!VersionCompatible.IsUserAClaim(admin.LoginName))
                {
                    _collection.Add(new SPGroupMember
                    {
                        LoginName = admin.LoginName,
                        DisplayName = admin.Name,
                        Email = admin.Email,
                        MemberAction = FindAction.SiteCollectionAdmins.ToString(),
                        SPUrl = site.Url
                    }); 
                }
            }
        }

        /// <summary>
        /// Resolves to the permission-bearing object and gets the group name from
        /// Common.GetSiteCollectionOwnersGroup for its URL. It looks that group up among the root
        /// web's site groups and adds its non-claim users with the root web URL.
        /// </summary>
        private void FindOwnersGroup(object o, AAUser2CPData data)
        {
            o = GetFirstParentWithUniquePermissions(o, data.IsUseParentPermissions);
            if (o == null) return;

            SPGroup owners;

            string css = string.Empty;
            string webUrl = string.Empty;
            SPWeb web = o as SPWeb, rootWeb;
            SPSite site = o as SPSite;

            if (web != null)
            {
                webUrl = web.Url;
                // Site groups are read from the root web, so a subweb uses its site's RootWeb.
                rootWeb = web.IsRootWeb ? web : web.Site.RootWeb;
            }
            else if (site != null)
            {
                webUrl = site.Url;
                rootWeb = site.RootWeb;
            }
            else return;

            if (String.IsNullOrEmpty(webUrl) || rootWeb == null) return;

            css = Common.GetSiteCollectionOwnersGroup(webUrl);
            
            try
            {
                owners = rootWeb.SiteGroups[css];
                if (owners != null)
                {
                    foreach (SPUser owner in owners.Users)
                    {
                        if (!VersionCompatible.IsUserAClaim(owner.LoginName))
                        {
                            _collection.Add(new SPGroupMember
                            {
                                LoginName = owner.LoginName,
                                DisplayName = owner.Name,
                                Email = owner.Email,
                                MemberAction = FindAction.OwnersGroup.ToString(),
                                SPUrl = rootWeb.Url
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string strTrace = string.Format("AutoAddUsersToCPOperation: Error processing Owners group. \r\n {0}", ex.Message, 291);
                // Errors are only logged; users added before the failure stay in the collection.
                LoggingUtil.WriteTrace(TraceLevel.Error, strTrace, Traverse.TraverseTimingSwitch, 292);
            }
        }

        /// <summary>
        /// Uses the same resolution as the owners finder, then calls
        /// Common.GetMembersWithPermissionLevel on the web or on the site's root web. The level
        /// name is first looked up with that web's Locale.
        /// </summary>
        private void FindPermissionLevel(object o, AAUser2CPData data)
        {
            o = GetFirstParentWithUniquePermissions(o, data.IsUseParentPermissions);
            if (o == null) return;

            string webUrl = string.Empty;
            List<SPUser> users = null;
            SPWeb web = o as SPWeb;
            SPSite site = o as SPSite;

            if (web != null)
            {
                //localized permission comparision
                string permissionLevel = GetPermissionLevelByCultureAndSelection(data.PermissionLevel, web.Locale, data.selection);
                // Example: if no row matches data.PermissionLevel, the lookup returns empty and
                // data.PermissionValue is passed on unchanged.
                permissionLevel = string.IsNullOrEmpty(permissionLevel) ? data.PermissionValue : permissionLevel;

                users = Common.GetMembersWithPermissionLevel(web, permissionLevel, true);
                webUrl = web.Url;
            }
            else if (site != null)
            {
                //localized permission comparision
                string permissionLevel = GetPermissionLevelByCultureAndSelection(data.PermissionLevel, site.RootWeb.Locale, data.selection);
                permissionLevel = string.IsNullOrEmpty(permissionLevel) ? data.PermissionValue : permissionLevel;

                users = Common.GetMembersWithPermissionLevel(site.RootWeb, permissionLevel, true);
                // Found members record the site URL for a site collection and the web URL for a
                // web.
                webUrl = site.Url;
            }
            // users stays null when o is neither an SPWeb nor an SPSite, and nothing is added.
            if (users != null && users.Count() > 0)
            {
                foreach (SPUser u in users)
                {
                    if (!VersionCompatible.IsUserAClaim(u.LoginName))
                    {
                        _collection.Add(new SPGroupMember
                        {
                            LoginName = u.LoginName,
                            DisplayName = u.Name,
                            Email = u.Email,
                            MemberAction = FindAction.PermissionLevel.ToString(),
                            SPUrl = webUrl
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// find the members
    /// </summary>
    internal class FindMembers
    {
        public SPGroupMemberCollection Members
        {
            get { return _collection; }
            // Replaces only this field; the receiver keeps the instance it got at construction, so
            // a new collection assigned here would not receive finds.
            set { _collection = value; }
        }
        private SPGroupMemberCollection _collection = new SPGroupMemberCollection();

        private readonly FindMembersReceiver _findMembersReceiver;

        public FindMembers(OperationBase operation)
        {
            // The field initializer has already run, so the receiver gets the same instance that
            // Members returns.
            _findMembersReceiver = new FindMembersReceiver(_collection, operation);
        }

        public void Invoke(object o, AAUser2CPData d)
        {
            // A new command is built on every call; the processed-web state lives in the shared
            // receiver, not in the command.
            new FindMembersCommand(_findMembersReceiver, o, d).Execute();
        }
    }

    /// <summary>
    /// find the members
    /// </summary>
    internal class FindMembersCommand : Command
    {
        private FindMembersReceiver _finder;
        private object _spObject;
        private AAUser2CPData _data;

        /// <summary>
        /// Captures everything Execute needs; Execute takes no other input.
        /// </summary>
        public FindMembersCommand(FindMembersReceiver finder, object o, AAUser2CPData data)
        {
            _finder = finder;
            _spObject = o;
            _data = data;
        }

        public override void Execute()
        {
            _finder.Find(_spObject, _data);
        }
    }
}
