/*
 * Deserializes a clean-up job's parameters and, for each web and each login in its user-to-group
 * map, runs the user manager once to put that login into the listed groups of that web, with
 * direct permissions removed and changes carried down to lists and items. After the loops finish,
 * it writes one task record naming every processed login. The task writer therefore runs only
 * after the whole map has been handled.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Xml.Serialization;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Scheduling;

using Belvovan.Datalayer;

using galsaRio.Logic;
using Belvovan.Core.Logic.Operations.Actions;

namespace Belvovan.Core.Logic.Operations
{
    public class AddUsersToGroupCleanUp : PermissionsOperationBase
    {
        public AddUsersToGroupCleanUp()
        {
        }
        
        public override void ProcessJob(string taskID, xcJobDataContract job, List<galsaRio.Logic.PTTreeNode> selection, galsaRio.Logic.PTTreeNode common)
        {
            // UserToGroupPerms maps a web id string to a map from login to the int group ids
            // handed to the action.
            CleanUpPermissionsData cleandata = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<CleanUpPermissionsData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, cleandata);
            List<string> usernames = new List<string>();
            foreach (var usergroups in cleandata.UserToGroupPerms)
            {
                // new Guid throws FormatException on a key that is not a GUID string, which stops
                // the job with earlier logins already processed.
                Guid webguid = new Guid(usergroups.Key);
                SerializableDictionary<string, List<int>> UserGroupPerms = usergroups.Value;
                foreach (var usergroup in UserGroupPerms)
                {
                    // A login listed under several webs is added once per web, so it can repeat in
                    // the USERS list written at the end.
                    usernames.Add(usergroup.Key);
                    UsrMgrData data = new UsrMgrData();
                    data.blnDelMySites = false;
                    data.blnDeleteProfile = false;
                    data.blnReplicate = false;
                    data.blnDeleteAlerts = false;
                    data.bDeleteBeforeDup = false;
                    data.bBackupFirst = false;
                    data.bSingleWildcard = false;
                    data.bLeaveGroupPerms = false;
                    data.blnFullScope = false;
                    data.bRemoveDirectPerms = true;
                    data.blnPropagate2Items = true;
                    data.blnPropagate2Lists = true;
                    // The same login is both source and target, so the action works on that one
                    // user rather than copying between users.
                    List<string> usersfrom = new List<string>() { usergroup.Key };
                    data.usersfrom.AddRange(usersfrom);
                    CPUserEntity user = new CPUserEntity();
                    user.Login = usergroup.Key;
                    data.usersto.Add(user);
                    // groups holds only this web, so each call touches one web's groups.
                    data.groups = new SerializableDictionary<Guid, List<int>>();
                    data.groups.Add(webguid, usergroup.Value);
                    data.webguids.Add(webguid);
                    data.spGroups = usergroup.Value;
                    data.selection = selection;
                    data.blnRun = true;
                    data.TaskName = "AddUser2Group";
                    // A new ActionManager for each login keeps one call's action data out of the
                    // next.
                    ActionManager am = new ActionManager();
                    am.ManageUsers("AddUser2GroupClean", taskID, usersfrom.ToString(), common.guid.ToString(), common.type, SPAccessCore.SPAccessC.GetUserName(), data);
                    job.sStatus = am.TraverseObj.ActionData.sWarnings;
                }

            } 

            // Logins are joined with semicolons, TYPE is fixed to SITE and GUID is left empty.
            string CacheParms = "<UserData><TopInfo><USERS>" + String.Join(";", usernames.ToArray()) + "</USERS><TYPE>SITE</TYPE><GUID></GUID><COPYTO /><WARNINGS /></TopInfo></UserData>";
            OperationBase.TaskWriter.WriteTaskInfo(taskID, CacheParms, SPAccessCore.SPAccessC.GetUserName(), "AddUser2GroupClean");

        }

    }
}
