/*
 * Copies a named permission level (role definition) from a source site collection or web onto each
 * target web. The source definition is looked up once, on the first site-collection or web
 * callback, and cached in roleDef for every later web. For each web, setRoleDef chooses between
 * adding the level, updating its permissions, adding it to the root web, or skipping. The choice
 * depends on whether the level already exists, the Override flag, whether the web inherits its
 * role definitions, whether it is the root web, and the chosen inheritance behavior. Every outcome
 * is written as a task detail.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Belvovan.CPCommon;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class implements Duplicate Perm Levels Operation
    /// </summary>
    public class DuplicatePermLevelsOperation : Belvovan.Core.Logic.Operations.OperationBase
    {
        /// <summary>
        /// Source definition, loaded lazily and then reused for every target; it stays null, and is
        /// looked up again, while the source cannot be found.
        /// </summary>
        private SPRoleDefinition roleDef;

        #region ===== OperationBase Class Methods =====

        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager op = new ActionManager();
            DuplicatePermLevelsData parms = CoreCommon.DeserializeXMLToObject<DuplicatePermLevelsData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, parms);
            // Warnings gathered on the parameters become the job status after the action runs.
            op.DuplicatePermLevelsAction(taskID, parms, common.guid.ToString(), common.type, true);
            job.sStatus = parms.sWarnings;
        }


        /// <param name="spSiteColl">Site collection to process</param>
        /// <param name="blnIncludeChanged">If true, indicates that we are continuing to process a site collection that has already been identified as changed.  Can be used
        /// as hint that certain operations have already been performed.</param>
        /// <returns>Returns a bool indicating whether actions on sub-sites should be continued after the site returned false for set security</returns>
        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            DuplicatePermLevelsData data = (DuplicatePermLevelsData)trv.ActionData;
            if (roleDef == null) roleDef = getRoleDef(data);
            // Only primes the source definition; the return value is always false.
            return false;
        }

        public override void ProcessWebAction(SPWeb webTarget, ref bool continueToNext)
        {
            DuplicatePermLevelsData data = (DuplicatePermLevelsData)trv.ActionData;
            if (roleDef == null) roleDef = getRoleDef(data);
            // Without a source definition nothing can be copied, so the web is skipped with a
            // logged message.
            if (roleDef == null)
            {
                OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, webTarget,
                    "Source Permission Level '" + data.PermissionLevelName + "' was not found. Skipping.", true);
                return;
            }
            setRoleDef(data, webTarget);
        }


        #endregion

        #region ===== Private methods =====
        /// <summary>
        /// Copies only the source's BasePermissions onto the given definition and saves both the
        /// definition and the web.
        /// </summary>
        private void updateRoleDef(SPWeb web, SPRoleDefinition newdef)
        {
            newdef.BasePermissions = roleDef.BasePermissions;
            newdef.Update();
            web.Update();
        }

        private void setRoleDef(DuplicatePermLevelsData data, SPWeb webTarget)
        {
            DuplicatePermLevelsData.LevelBehavior DoNotBreak = DuplicatePermLevelsData.LevelBehavior.DoNotBreakInheritance;
            DuplicatePermLevelsData.LevelBehavior BreakOnlyCurrent = DuplicatePermLevelsData.LevelBehavior.BreakInheritance;
            DuplicatePermLevelsData.LevelBehavior BreakAll = DuplicatePermLevelsData.LevelBehavior.AddToRootSite;
            // The web's AllowUnsafeUpdates value is saved and restored on both exits of this
            // method.
            bool store = webTarget.AllowUnsafeUpdates;
            webTarget.AllowUnsafeUpdates = true;

            bool permLevelExists = PermissionsCommon.PermissionByNameExists(webTarget, data.PermissionLevelName);
            // True when the web inherits role definitions from its parent, so changing them here
            // would mean breaking inheritance or editing the root web.
            bool hasRoleDef = !webTarget.HasUniqueRoleDefinitions;
            string result = string.Empty;

            if (permLevelExists)
            {
                if (data.Override)
                {
                    SPRoleDefinition existingRoleDef = webTarget.RoleDefinitions[data.PermissionLevelName];
                    // Identical permissions mean no update is needed; inheritance is still broken
                    // if that behavior was chosen, and the message is prefixed with the break
                    // text.
                    if (existingRoleDef.BasePermissions == roleDef.BasePermissions)
                    {
                        string ifSameReason = (webTarget.IsRootWeb) ? "source" : "parent";
                        result = "Permission Level '" + data.PermissionLevelName + "' has the same Role Definition as the " + ifSameReason
                            + " Permission Level on target site '" + webTarget.Url.ToString() + "'. Skipping.";

                        result = BreakInheritance(data, webTarget) + result;

                        OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, webTarget, result, true);
                        webTarget.AllowUnsafeUpdates = store;
                        return;
                    }

                    if (hasRoleDef)
                    {
                        if (data.InheritBehavior == DoNotBreak && !webTarget.IsRootWeb)
                        {
                            result = "'Do not break inheritance' was specified, so Permission Level '" + data.PermissionLevelName + "' was not updated"
                                + " on target site '" + webTarget.Url.ToString() + "'. Skipping.";
                        }
                        else if (data.InheritBehavior == BreakOnlyCurrent || (data.InheritBehavior == DoNotBreak && webTarget.IsRootWeb))
                        {
                            //Break for this site only
                            string breakResult = BreakInheritance(data, webTarget);
                            // Read again after breaking inheritance, because the web now has its
                            // own copy of the definitions.
                            existingRoleDef = webTarget.RoleDefinitions[data.PermissionLevelName];
                            if (existingRoleDef.BasePermissions != roleDef.BasePermissions)
                            {
                                updateRoleDef(webTarget, existingRoleDef);
                                result = "Update Permission Level '" + data.PermissionLevelName + "'.";
                            }
                            else
                            {
                                result = "Permission Level '" + data.PermissionLevelName + "' already exists on Root Site '" + webTarget.Site.RootWeb.Url
                                    + "'. Skipping.";
                            }

                            result = breakResult + result;
                        }
                        else if (data.InheritBehavior == BreakAll && !webTarget.IsRootWeb)
                        {
                            // For AddToRootSite the level is added or updated on the root web
                            // rather than on this web.
                            result = AddUpdateInRootSite(data, webTarget);
                        }
                    }
                    else
                    {
                        // The web already has unique definitions, so its own copy is updated
                        // directly.
                        updateRoleDef(webTarget, existingRoleDef);
                        result = "Update Permission Level '" + data.PermissionLevelName + "'.";
                    }
                }
                else
                {
                    result = "The Permission Level '" + data.PermissionLevelName + "' was not changed because it already exists "
                            + "and 'Override Permission Level Definition' was not selected. Skipping.";
                    result = BreakInheritance(data, webTarget) + result;
                }
            }
            else
            {
                if (hasRoleDef)
                {
                    if (data.InheritBehavior == DoNotBreak && !webTarget.IsRootWeb)
                    {
                        result = "Do not break inheritance by adding Permission Level, '" + data.PermissionLevelName + ". Skipping.";
                    }
                    else if (data.InheritBehavior == BreakOnlyCurrent || (data.InheritBehavior == DoNotBreak && webTarget.IsRootWeb))
                    {
                        // Example: a non-root web that inherits, has no such level, and uses
                        // BreakInheritance. The level is added to the root web, then inheritance
                        // is broken, giving "Break Permission Level inheritance. Add Permission
                        // Level, 'X' to Root Site '...'."
                        if (!webTarget.IsRootWeb)
                        {
                            result = AddUpdateInRootSite(data, webTarget);

                            //Break for this site only
                            result = BreakInheritance(data, webTarget) + result;
                        }
                        else
                        {
                            webTarget.RoleDefinitions.Add(roleDef);
                            result = "Add Permission Level, '" + data.PermissionLevelName + "'.";
                        }
                    }
                    else if (data.InheritBehavior == BreakAll && !webTarget.IsRootWeb)
                    {
                        result = AddUpdateInRootSite(data, webTarget);
                    }
                }
                else
                {
                    webTarget.RoleDefinitions.Add(roleDef);
                    webTarget.Update();
                    result = "Add Permission Level, '" + data.PermissionLevelName + "'.";

                    //Break for this site only
                    result = BreakInheritance(data, webTarget) + result;
                }

            }

            // Combinations that match no branch leave result empty, and nothing is logged for
            // them.
            if (!result.IsNullOrEmpty())
            {
                OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, webTarget, result, true);
            }

            webTarget.AllowUnsafeUpdates = store;
        }
        /// <summary>
        /// Acts only for the BreakInheritance behavior on non-root webs, copying the parent's
        /// definitions and keeping role assignments. It returns text to put in front of the
        /// caller's message, or "".
        /// </summary>
        private static string BreakInheritance(DuplicatePermLevelsData data, SPWeb webTarget)
        {
            string result = "";
            if (data.InheritBehavior == DuplicatePermLevelsData.LevelBehavior.BreakInheritance && !webTarget.IsRootWeb)
            {
                webTarget.RoleDefinitions.BreakInheritance(true, true);
                result = "Break Permission Level inheritance. ";
            }
            return result;
        }
        /// <summary>
        /// Adds the level to the site collection's root web, or updates its permissions when they
        /// differ. The root web's AllowUnsafeUpdates is set for the change and restored afterwards.
        /// </summary>
        private string AddUpdateInRootSite(DuplicatePermLevelsData data, SPWeb webTarget)
        {
            bool permLevelExists = PermissionsCommon.PermissionByNameExists(webTarget.Site.RootWeb, data.PermissionLevelName);
            bool store = webTarget.Site.RootWeb.AllowUnsafeUpdates;
            string result = "";
            webTarget.Site.RootWeb.AllowUnsafeUpdates = true;
            if (permLevelExists)
            {
                SPRoleDefinition existingRoleDef = webTarget.Site.RootWeb.RoleDefinitions[data.PermissionLevelName];
                if (existingRoleDef.BasePermissions != roleDef.BasePermissions)
                {
                    updateRoleDef(webTarget, existingRoleDef);
                    result = "Update Permission Level, '" + data.PermissionLevelName + "' to Root Site '" + webTarget.Site.RootWeb.Url + "'.";
                }
                else
                {
                    result = "Permission Level '" + data.PermissionLevelName + "' already exists on Root Site '" + webTarget.Site.RootWeb.Url + "'. Skipping.";
                }
            }
            else
            {
                webTarget.Site.RootWeb.RoleDefinitions.Add(roleDef);
                webTarget.Update();
                result = "Add Permission Level, '" + data.PermissionLevelName + "' to Root Site '" + webTarget.Site.RootWeb.Url + "'.";
            }
            webTarget.Site.RootWeb.AllowUnsafeUpdates = store;
            return result;
        }


        private SPRoleDefinition getRoleDef(DuplicatePermLevelsData data)
        {
            SPWeb spWeb = null;
            SPRoleDefinition sprd = null;

            // "SITE" reads the level from the root web of the site collection SiteGuid; "WEB"
            // opens web WebGuid inside that collection. Any other source type, or a null SiteGuid,
            // gives null.
            if (data.sourceType == "SITE" && data.SiteGuid != null)
            {
                using (SPSite spSiteColl = new SPSite(new Guid(data.SiteGuid)))
                {
                    spWeb = spSiteColl.RootWeb;
                    if (spWeb != null)
                    {
                        sprd = FindRoleDef(spWeb, data.PermissionLevelName);
                    }
                }
            }
            else if (data.sourceType == "WEB" && data.SiteGuid != null)
            {
                using (SPSite spSiteColl = new SPSite(new Guid(data.SiteGuid)))
                {
                    using (spWeb = spSiteColl.OpenWeb(new Guid(data.WebGuid)))
                    {
                        if (spWeb != null)
                        {
                            sprd = FindRoleDef(spWeb, data.PermissionLevelName);
                        }
                    }
                }
            }
            return sprd;
        }

        private SPRoleDefinition FindRoleDef(SPWeb spWeb, string PermissionLevelName)
        {
            try
            {
                // Exact name match; the first match wins, and any exception while enumerating
                // gives null.
                foreach (SPRoleDefinition sprdLoop in spWeb.RoleDefinitions)
                {
                    if (sprdLoop.Name == PermissionLevelName)
                    {
                        return sprdLoop;
                    }
                }

            }
            catch (Exception)
            {
            }
            return null;

        }
        #endregion

    }
}
