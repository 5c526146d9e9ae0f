/*
 * Removes the SharePoint groups chosen in the task's UsrMgrData from the site collection that owns
 * a given web. Two overloads follow the same steps, one on SPWeb and one on the IxcCPWeb wrapper.
 * Each gets the group IDs for the web from UsrMgrData.GetGroups, looks each group up, and removes
 * it. It writes a "SecGroupDelete" task detail on success or passes the error to
 * ProtoActions.ProcessActionException on failure. IDs that cannot be found are skipped without any
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Utilities;
using Belvovan.SPObjects;

namespace Belvovan.Core.Logic.Operations
{
    public class DeleteGroupsOperation : PermissionsOperationBase
    {
        [Obsolete()]
        public static void DeleteSPGroups(SPWeb spweb, Traverse trv)
        {
            // Nothing happens unless ActionData is a UsrMgrData with at least one group.
            UsrMgrData usrMgrData = trv.ActionData as UsrMgrData;
            if (usrMgrData != null && usrMgrData.groups != null && usrMgrData.groups.Count > 0)
            {
                List<int> groupsToRemove = usrMgrData.GetGroups(spweb.ID, spweb.Site.ID, spweb.IsRootWeb);
                foreach (int id in groupsToRemove)
                {
                    SPGroup spGroup = null;
                    try
                    {
                        // GetByID failures are swallowed, so an ID missing from the site
                        // collection leaves spGroup null and is skipped.
                        spGroup = spweb.SiteGroups.GetByID(id);
                    }
                    catch { }

                    if (spGroup != null)
                    {
                        // The display name is read before removal so that both the success and the
                        // failure messages can name the group.
                        string groupName = SPAccessC.GetDisplayName(spGroup, false, false, spweb);
                        try
                        {
                            spweb.SiteGroups.RemoveByID(id);
                            string msg = "Group " + groupName +
                                " has been deleted from the parent site collection of the site " + spweb.Url;
                            OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv, spweb, msg, false, "SecGroupDelete");
                        }
                        catch (Exception ex)
                        {
                            string msg = "Group " + groupName +
                                " has not been deleted from the parent site collection of the site " + spweb.Url +
                                Environment.NewLine + ex.Message;
                            // A failure on one group is reported and the loop goes on to the next
                            // ID.
                            ProtoActions.ProcessActionException(trv, msg, msg + Environment.NewLine + ex.StackTrace, spweb);
                        }
                    }
                }
            }
        }

        public static void DeleteSPGroups(IxcCPWeb iWeb, Traverse trv)
        {
            UsrMgrData usrMgrData = trv.ActionData as UsrMgrData;
            if (usrMgrData != null && usrMgrData.groups != null && usrMgrData.groups.Count > 0)
            {
                // The web's ID, its site collection ID and whether it is the root web are what
                // UsrMgrData uses to pick the group IDs for this web.
                List<int> groupsToRemove = usrMgrData.GetGroups(iWeb.ID, iWeb.Site.ID, iWeb.IsRootWeb);
                foreach (int id in groupsToRemove)
                {
                    IxcCPGroup spGroup = null;
                    try
                    {
                        // FirstOrDefault gives null for an unknown ID. The empty catch also covers
                        // a failure while the wrapper enumerates its groups.
                        spGroup = iWeb.SiteGroups.FirstOrDefault(g => g.ID == id);
                    }
                    catch { }

                    if (spGroup != null)
                    {
                        string groupName = SPAccessC.GetDisplayName(spGroup, false, false, iWeb);
                        try
                        {
                            // Removal goes through the wrapper by ID. A throw here is reported
                            // below, and the loop continues.
                            iWeb.SiteGroups.RemoveById(id);
                            string msg = "Group " + groupName +
                                " has been deleted from the parent site collection of the site " + iWeb.Url;
                            // The success detail is tagged "SecGroupDelete" and names the web
                            // whose site collection lost the group.
                            OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv, iWeb, msg, false, "SecGroupDelete");
                        }
                        catch (Exception ex)
                        {
                            string msg = "Group " + groupName +
                                " has not been deleted from the parent site collection of the site " + iWeb.Url +
                                Environment.NewLine + ex.Message;
                            ProtoActions.ProcessActionException(trv, msg, msg + Environment.NewLine + ex.StackTrace, iWeb);
                        }
                    }
                }
            }
        }
    }
}
