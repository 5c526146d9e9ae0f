/*
 * Helpers for running jobs: they set up one-time jobs, convert parameter dictionaries to and from
 * a small XML format, build email distribution lists, and pick the operation that runs a job.
 * AddSiteAdminDistribution reads app settings to decide which groups of people to include. It
 * walks the webs in the job's selection and passes each user it finds through
 * UpdateEmailDictionary into a dictionary keyed by email address. It then joins those keys onto
 * the job's existing recipients and may store the result on the job. Both
 * GetEmailDistributionForWeb and UpdateEmailDictionary have one overload for the IxcCP wrapper
 * types and one for SharePoint server SPSite/SPWeb/SPUser objects.
 */
namespace Belvovan.Core.Logic.Scheduling
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using quaveRex.Logic.CommonProcessing;
    using Belvovan.CPCommon;
    using galsaRio.Logic;
    using Belvovan.Core.Logic.Operations;
    using Belvovan.Core.Logic.Selection;
    using Belvovan.SPAccessCore;
    using Belvovan.SPObjects;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Client;
    #endregion
    /// <summary>
    /// Stateless static helpers; the only shared state is the two TraceSwitch fields at the end.
    /// </summary>
    public class SchedulingCommon
    {
        /// <summary>
        /// Initializes the one time job.
        /// </summary>
        /// <param name="job">The job.</param>
        public static void InitializeOneTimeJob(xcJobDataContract job)
        {
            // The user must be set first because sJobName is built from it further down.
            job.sUser = SPAccessC.GetUserName();

            //Timing
            job.dtSchedEnd = DateTime.Now.AddDays(1);
            // DateTime.Now is read twice, end first and then start, so the schedule window is at
            // most one day long.
            job.dtSchedStart = DateTime.Now;
            job.sIntervalType = "";
            job.nInterval = 1;
            job.sJobName = job.sJobCode + ":" + job.sUser;
            job.sScheduleJobText = "";
            job.Active = true;
            job.Recurring = false;
            job.sScheduleStatus = "Pending";
            // The next run equals the start time, so the job is due as soon as it is stored.
            job.dtNextRun = job.dtSchedStart;
        }

        /// <summary>
        /// Turn XML into hashtable by applying a very specific LINQ query to the XML
        /// </summary>
        /// <param name="xmlstring"></param>
        /// <returns></returns>
        public static PropertyDict turnXMLParametersIntoHashtable(string xmlstring)
        {
                // DTD processing is prohibited and no resolver is set, so input containing a DTD
                // throws and no external resources are fetched. A null string throws from
                // StringReader.
                var xe = XDocument.Load(XmlReader.Create(new StringReader(xmlstring), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                PropertyDict parms = new PropertyDict();

                // The expected shape is a root <Parameters> holding <item> elements, each with
                // <key> and <value>. Any other root name yields an empty dictionary. An item
                // missing key or value makes Element return null, so reading .Value throws when
                // the lazy query is enumerated in the loop below.
                var externalDD = from val in xe.Elements("Parameters").Elements("item")
                                 select new xcDDValues
                                 {
                                     sDDLabel = val.Element("key").Value,
                                     sDDValue = val.Element("value").Value
                                 };

                foreach (xcDDValues XDD in externalDD)
                {
                    parms.Add(XDD.sDDLabel, XDD.sDDValue);
                }

                return (parms);
        }

        /// <summary>
        /// Writes the same Parameters/item/key/value shape that turnXMLParametersIntoHashtable
        /// reads, so the two methods round-trip apart from the date normalisation and the null
        /// handling below.
        /// </summary>
        public static string turnParmDictionaryIntoXML(PropertyDict htParmValues)
        {
            string parmkey;
            string parmvalue;

            StringBuilder SB = new StringBuilder();
            // With the declaration omitted, the returned string begins directly with <Parameters>.
            using (XmlWriter XW = XmlWriter.Create(SB, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {

                XW.WriteStartElement("Parameters", "");
                foreach (KeyValuePair<string, object> deList in htParmValues)
                {
                    parmkey = deList.Key.ToString();
                    // Null values are written as empty strings, so they read back as "" rather
                    // than null.
                    if (deList.Value == null)
                    {
                        parmvalue = "";
                    }
                    else
                    {
                        // StartDate and EndDate are always normalised. AsOfDate is normalised only
                        // when it does not start with "LAST" or "NOW", so such relative values
                        // pass through unchanged. Every other key is written with its ToString
                        // text.
                        if (parmkey == "StartDate" || parmkey == "EndDate" || (parmkey == "AsOfDate" && !deList.Value.ToString().StartsWith("LAST") && !deList.Value.ToString().StartsWith("NOW")))
                        {
                            // A date value that cannot be parsed throws here and aborts the whole
                            // conversion.
                            parmvalue = ConvertStringDateToYYYYMMDD(deList.Value.ToString());
                        }
                        else
                        {
                            parmvalue = deList.Value.ToString();
                        }
                    }

                    XW.WriteStartElement("item");
                    XW.WriteElementString("key", parmkey.ToString());
                    XW.WriteElementString("value", parmvalue.ToString());
                    XW.WriteEndElement();
                }
                XW.WriteEndElement();
                // Closing flushes the writer into the StringBuilder; reading SB before that could
                // return incomplete XML.
                XW.Close();
                return SB.ToString();
            }

        }

        public static string ConvertStringDateToYYYYMMDD(string sInDate)
        {
            DateTime dtInDate;

            // DateTime.Parse uses the current culture, so the same text can parse differently on
            // servers with different regional settings. Unparsable text throws FormatException.
            dtInDate = DateTime.Parse(sInDate);
            return ConvertDateToYYYYMMDD(dtInDate);
        }

        public static string ConvertDateToYYYYMMDD(DateTime InDate)
        {
            // This gives a four-digit year, two-digit month and day, and a 24-hour hour and
            // minute. Seconds and fractions are dropped. In a custom format string ':' is replaced
            // by the current culture's time separator.
            return (InDate.ToString("yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Adds the site admin distribution.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns></returns>
        public static string AddSiteAdminDistribution(xcJobDataContract job)
        {
            // Starts from the job's sEmailTo and appends the addresses of the selected people.
            // Owners, holders of a configured permission level and site collection administrators
            // are included according to settings and job flags. Returns the combined
            // comma-separated string.
            string adminPermissionLevel = "";
            List<IxcCPUser> members = null;
            string ownersGroup = String.Empty;
            string loginString = "";
            PropertyDict loginEmail = new PropertyDict();
            bool wantsSiteAdmins = false;
            bool wantsOwners = false;
            bool wantsUsersWithAdminPerms = false;

            List<SiteWebGuids> selectedWebs = new List<SiteWebGuids>();

            // NodeSelection must hold at least one node, because its first entry is read
            // unconditionally below.
            List<PTTreeNode> NodeSelection = SelectionCommon.DeserializeSelection(job.sJobScopeXml);

            string email = job.sEmailTo;

            if (job.distToAdmins)
            {
                // The permission level and criteria settings are read only when admin distribution
                // is requested.
                adminPermissionLevel = CoreCommon.xc2string(CoreCommon.getAppSettings("SiteAdminPermissionLevel"));

                string criteria = CoreCommon.xc2string(CoreCommon.getAppSettings("SiteAdminCriteria"));

                // Criteria are matched by substring: "1" adds owners, "2" adds holders of the
                // permission level, "3" adds site collection administrators. For example, "1,3"
                // turns on owners and site admins but not permission holders.
                if (criteria.Contains("1"))
                {
                    wantsOwners = true;
                }

                if (criteria.Contains("2"))
                {
                    wantsUsersWithAdminPerms = true;
                }

                if (criteria.Contains("3") || job.distToSiteAdmins)
                {
                    wantsSiteAdmins = true;
                }
            }
            // Site administrator distribution turns on by itself, even without distToAdmins, in
            // which case the criteria above were never read.
            if (job.distToSiteAdmins)
                wantsSiteAdmins = true;

            PTTreeNode selectedNode = NodeSelection[0];
            Guid siteGuid = new Guid();
            IxcCPSite iSite = null;
            //we need to distribute the selected sites only from admin distribution or where jobs were scheduled
            //not part of runNow execution
            if (job.parentJobId == 0 || (job.parentJobId > 0 && selectedNode.type == "SITE" && job.distToAdmins))
            {
                // The web list is built for top-level jobs, and for child jobs whose first node is
                // a SITE with admin distribution. Otherwise it stays empty.
                selectedWebs = PermissionsCommon.BuildWebList(job.sUser, NodeSelection);
            }
            if (job.parentJobId == 0)
            {
                foreach (SiteWebGuids siteweb in selectedWebs)
                {
                    // A site is opened only when the site GUID changes from the previous entry,
                    // and the previous site is disposed first. siteGuid starts as Guid.Empty, so
                    // the first entry always opens a site.
                    if (siteGuid != siteweb.guidSite)
                    {
                        if (iSite != null)
                        {
                            iSite.Dispose();
                        }
                        iSite = CoreSPCompatible.GetSite(siteweb.guidSite);
                        siteGuid = siteweb.guidSite;

                    }

                    if (iSite != null)
                    {

                        if (wantsSiteAdmins)
                        {
                            // Site administrators are added again for each web in the same site;
                            // the dictionary keeps only one entry per address.
                            foreach (IxcCPUser singleUser in iSite.RootWeb.SiteAdministrators)
                            {
                                UpdateEmailDictionary(iSite.RootWeb, singleUser, ref loginEmail);
                            }
                        }
                        using (IxcCPWeb iWeb = iSite.OpenWeb(siteweb.guidWeb))
                        {
                            // Webs flagged by IsBadSite contribute nothing.
                            if (!SPAccess.IsBadSite(iWeb))
                            {
                                GetEmailDistributionForWeb(adminPermissionLevel, ref members, ref ownersGroup, ref loginEmail, wantsUsersWithAdminPerms, wantsOwners, iSite, iWeb);
                            }
                        }


                    }
                }
                // Disposes the site left open by the final loop iteration.
                if (iSite != null)
                {
                    iSite.Dispose();
                }
            }
            else if (job.parentJobId > 0)
            {
                // A child job looks only at the site of the first selected node.
                using (iSite = CoreSPCompatible.GetSite(selectedNode.SITEGUID))
                {
                    if (wantsSiteAdmins)
                    {
                        foreach (IxcCPUser singleUser in iSite.RootWeb.SiteAdministrators)
                        {
                            UpdateEmailDictionary(iSite.RootWeb, singleUser, ref loginEmail);
                        }
                    }
                    if (selectedNode.type == "SITE")
                    {
                        if (wantsOwners)
                        {
                            // The owners group is resolved by site URL and then looked up by name
                            // in the root web's groups.
                            ownersGroup = Common.GetSiteCollectionOwnersGroup(iSite.Url);
                            foreach (IxcCPUser smSite in iSite.RootWeb.SiteGroups[ownersGroup].Users)
                            {
                                UpdateEmailDictionary(iSite.RootWeb, smSite, ref loginEmail);
                            }
                        }
                        if (job.distToAdmins)
                        {
                            // selectedWebs is also filled in this branch for a SITE node with
                            // admin distribution, so per-web owners and permission holders of
                            // the selected site are added here.
                            foreach (SiteWebGuids siteweb in selectedWebs)
                            {
                                // Only webs belonging to the selected site are used, even though
                                // the list came from the whole selection.
                                if (siteweb.guidSite == selectedNode.SITEGUID)
                                {
                                    using (IxcCPWeb iWeb = iSite.OpenWeb(siteweb.guidWeb))
                                    {
                                        if (!SPAccess.IsBadSite(iWeb))
                                        {
                                            GetEmailDistributionForWeb(adminPermissionLevel, ref members, ref ownersGroup, ref loginEmail, wantsUsersWithAdminPerms, wantsOwners, iSite, iWeb);
                                        }
                                    }
                                }
                            }
                        }


                    }
                    else if (selectedNode.type == "WEB")
                    {
                        // For a WEB node only that one web is processed, with no IsBadSite check.
                        using (IxcCPWeb iWeb = iSite.OpenWeb(selectedNode.WEBGUID))
                        {
                            GetEmailDistributionForWeb(adminPermissionLevel, ref members, ref ownersGroup, ref loginEmail, wantsUsersWithAdminPerms, wantsOwners, iSite, iWeb);
                        }
                    }

                }
            }

            //add to the email string
            foreach (KeyValuePair<string, object> deAdmin in loginEmail)
            {
                // Keys are email addresses; the user name stored as the value is not used here. A
                // key is skipped when the string already contains it as text. For example,
                // starting from "A" with keys "B" and "A" gives "A,B".
                loginString = deAdmin.Key;
                if (string.IsNullOrEmpty(email))
                {
                    email = loginString;
                }
                else
                {
                    if (!email.Contains(loginString))
                    {
                        email = email + "," + loginString;
                    }
                }
            }
            //We need to update the job email only for the case where we are running a scheduled job as a part of admin distribution
            if (job.parentJobId > 0 || (job.parentJobId == 0 && !job.runByHierarchy))
                CommonC.updateJobEmail(job.nScheduledJobId, email);
            return email;
        }

        /// <summary>
        /// Gets the email distribution for web.
        /// </summary>
        /// <param name="adminPermissionLevel">The admin permission level.</param>
        /// <param name="members">The members.</param>
        /// <param name="ownersGroup">The owners group.</param>
        /// <param name="loginEmail">The login email.</param>
        /// <param name="addUsersWithSpecificRoleAssignment">if set to <c>true</c> [add users with specific role assignment].</param>
        /// <param name="addSiteOwnersGroup">if set to <c>true</c> [add site owners group].</param>
        /// <param name="iSite">The iSite.</param>
        /// <param name="iWeb">The iWeb.</param>
        private static void GetEmailDistributionForWeb(string adminPermissionLevel, ref List<IxcCPUser> members, ref string ownersGroup, ref PropertyDict loginEmail, bool addUsersWithSpecificRoleAssignment, bool addSiteOwnersGroup, IxcCPSite iSite, IxcCPWeb iWeb)
        {
            // Reset on each call, so after a loop of calls ownersGroup reflects only the last web
            // processed.
            ownersGroup = "";
            var targetweb = iWeb;
            // Climbs to the nearest web that has its own role assignments, or to the root. For
            // example, a subweb inheriting from a parent that inherits from the root resolves to
            // the root web.
            if (!(iWeb.HasUniqueRoleAssignments) && !iWeb.IsRootWeb)
            {
                targetweb = iWeb;
                while (!targetweb.IsRootWeb && !(targetweb.HasUniqueRoleAssignments))
                {
                    targetweb = targetweb.ParentWeb;
                }
            }

            // A permission level setting of "None" disables this step even when the criteria ask
            // for it.
            if (addUsersWithSpecificRoleAssignment && adminPermissionLevel != "None")
            {
                // members is overwritten on every call and holds only the latest web's result.
                members = Common.GetMembersWithPermissionLevel(targetweb, adminPermissionLevel, true);
                if (members != null)
                {
                    foreach (IxcCPUser singleUser in members)
                    {
                        UpdateEmailDictionary(targetweb, singleUser, ref loginEmail);
                    }
                }


            }

            if (addSiteOwnersGroup)
            {

                // Owners are taken from the group resolved for the permission-defining web; a null
                // group adds nobody.
                IxcCPGroup ownerGroup = Common.GetSiteCollectionOwnerGroupByWeb(targetweb);
                if (ownerGroup != null)
                {
                    ownersGroup = ownerGroup.Name;
                    foreach (IxcCPUser singleUser in ownerGroup.Users)
                    {
                        UpdateEmailDictionary(targetweb, singleUser, ref loginEmail);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the email distribution for web
        /// </summary>
        /// <param name="adminPermissionLevel">The admin permission level.</param>
        /// <param name="members">The members.</param>
        /// <param name="ownersGroup">The owners group.</param>
        /// <param name="loginEmail">The login email.</param>
        /// <param name="addUsersWithSpecificRoleAssignment">if set to <c>true</c> [add users with specific role assignment].</param>
        /// <param name="addSiteOwnersGroup">if set to <c>true</c> [add site owners group].</param>
        /// <param name="site">The site.</param>
        /// <param name="wb">The WB.</param>
        private static void GetEmailDistributionForWeb(string adminPermissionLevel, ref List<SPUser> members, ref string ownersGroup, ref PropertyDict loginEmail, bool addUsersWithSpecificRoleAssignment, bool addSiteOwnersGroup, SPSite site, SPWeb wb)
        {
            // Mirrors the wrapper-type overload for server objects: ownersGroup is reset, and the
            // web whose permissions apply is found by climbing past webs that inherit.
            ownersGroup = "";
            var targetweb = wb;
            if (!(wb.HasUniqueRoleAssignments) && !wb.IsRootWeb)
            {
                targetweb = wb;
                while (!targetweb.IsRootWeb && !(targetweb.HasUniqueRoleAssignments))
                {
                    targetweb = targetweb.ParentWeb;
                }
            }

            if (addUsersWithSpecificRoleAssignment && adminPermissionLevel != "None")
            {
                // Same permission-level lookup as the wrapper overload, with "None" disabling it.
                members = Common.GetMembersWithPermissionLevel(targetweb, adminPermissionLevel, true);
                if (members != null)
                {
                    foreach (SPUser singleUser in members)
                    {
                        UpdateEmailDictionary(targetweb, singleUser, ref loginEmail);
                    }
                }
            }

            if (addSiteOwnersGroup)
            {
                // Here the helper returns a group name, which is then looked up in the target
                // web's SiteGroups; an empty name skips owners.
                ownersGroup = Common.GetSiteCollectionOwnerGroupByWeb(targetweb);
                if (!string.IsNullOrEmpty(ownersGroup))
                {
                    SPGroup ownerGroup = targetweb.SiteGroups[ownersGroup];
                    if (ownerGroup != null)
                    {
                        foreach (SPUser singleUser in ownerGroup.Users)
                        {
                            UpdateEmailDictionary(targetweb, singleUser, ref loginEmail);
                        }
                    }
                }
            }
        }

        private static void UpdateEmailDictionary(IxcCPWeb iWeb, IxcCPUser iUser, ref PropertyDict loginEmail)
        {
            // The address is the dictionary key and the decoded login name is the value. When an
            // address is seen more than once, the first name stays.
            string lgnEmail = "";
            //decode domain for the claim based accounts
            string sUserName = CoreSPCompatible.DeClaimName(iWeb, iUser);
            lgnEmail = iUser.Email;
            // Both a missing address and an already-present address write the same verbose trace
            // message.
            if (!string.IsNullOrEmpty(lgnEmail) && !loginEmail.ContainsKey(lgnEmail))
            {
                loginEmail.Add(lgnEmail, sUserName);
            }
            else LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("User : {0} has empty or null email prop", sUserName), SchedulingSwitch);
        }

        private static void UpdateEmailDictionary(SPWeb wb, SPUser gUser, ref PropertyDict loginEmail)
        {
            string lgnEmail = "";
            //decode domain for the claim based accounts
            string sUserName = CoreSPCompatible.DeClaimName(wb, gUser);
            // Same logic as the wrapper overload: the first non-empty address wins and every other
            // case is traced.
            lgnEmail = gUser.Email;
            if (!string.IsNullOrEmpty(lgnEmail) && !loginEmail.ContainsKey(lgnEmail))
            {
                loginEmail.Add(lgnEmail, sUserName);
            }
            else LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("User : {0} has empty or null email prop", sUserName), SchedulingSwitch);
        }


        /// <summary>
        /// Updates the action data.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="selection">The selection.</param>
        /// <param name="data">The data.</param>
        public static void UpdateActionData(xcJobDataContract job, List<PTTreeNode> selection, ActionDataHolder data)
        {
            // Overwrites the holder's selection and records the job's user as the scheduled
            // current user.
            data.selection = selection;
            data.sScheduledCurrentUser = job.sUser;
        }


        /// <summary>
        /// Runs the operations.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="selection">The selection.</param>
        /// <param name="isScheduled">if set to <c>true</c> [is scheduled].</param>
        /// <param name="common">The common.</param>
        /// <returns></returns>
        public static bool RunOperations(xcJobDataContract job, List<PTTreeNode> selection, bool isScheduled, PTTreeNode common)
        {
            // Maps the job code to an operation. A known code returns true after processing; an
            // unknown code returns false without doing anything.
            OperationBase operation = null;
            switch (job.sJobCode)
            {
                case "DeleteUser":
                    operation = new DeleteUsersOperation();
                    break;
                // AddUser and AddUser2Group both run the base permissions operation.
                case "AddUser":
                    operation = new PermissionsOperationBase();
                    break;
                case "DuplicateUser":
                    operation = new DuplicateUsersOperation();
                    break;
                // Setting and deleting group permissions share one operation type.
                case ("SetGroupPerm"):
                case ("DeleteGroupPerm"):
                    operation = new ManageSPGroupsPermissionOperation();
                    break;
                case "AddUser2Group":
                    operation = new PermissionsOperationBase();
                    break;
                case "DeleteGroup":
                    operation = new DeleteGroupsOperation();
                    break;
                case "AddUser2GroupClean":
                    operation = new AddUsersToGroupCleanUp();
                    break;
                case "BackupPermissions":
                    // Backup runs directly rather than through ProcessJob and is passed
                    // HttpContext.Current, which is null outside an ASP.NET request.
                    PermissionBackupOperation.BackupPermission(job.TaskID, job.sUser, HttpContext.Current, selection);
                    return true;
                case "RestorePermissions":
                    operation = new RestorePermissionsOperation();
                    break;
                case "DeletePermissionsBackups":
                    operation = new DeletePermissionsBackupsOperation();
                    break;
                case "DuplicateSitePermissions":
                    operation = new DuplicateSitePermissionsOperation();
                    break;
                case "PermissionsInheritance":
                    operation = new PermissionsInheritanceOperation();
                    break;
                case "SetListProperties":
                    operation = new SetListPropertiesOperation();
                    break;
                case "SubmitPII":
                    operation = new PersonallyIdentifiableInfoOperation();
                    break;
                default:
                    break;
            }
            if (operation != null)
            {
                // The job's TaskID, the job, the selection and the common node are passed through
                // unchanged.
                operation.ProcessJob(job.TaskID, job, selection, common);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Configured under the name "Scheduling" and passed to LoggingUtil.WriteTrace by
        /// UpdateEmailDictionary.
        /// </summary>
        public static TraceSwitch SchedulingSwitch = new TraceSwitch("Scheduling", "Scheduling switch");

        /// <summary>
        /// Configured under the name "SiteActions".
        /// </summary>
        public static TraceSwitch SiteActionsSwitch = new TraceSwitch("SiteActions", "Site Actions Timing switch");


    }
}
