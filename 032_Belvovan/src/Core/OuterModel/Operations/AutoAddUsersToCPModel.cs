/*
 * Prepares and runs an automatic add-users step. LoadCPSecurityGroups lists the current site's
 * groups for a picker. LoadPermissions builds a permission map for the common scope of a tree
 * selection. ExecuteActionSync runs the action through a new ActionManager and returns its
 * ActionData. ExecuteActionSync passes the _data field, not the Data property, so it gets whatever
 * was set or lazily created through Data before the call, or null if neither happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using Belvovan.OuterModel.Operations;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using PermissionLevel = Microsoft.SharePoint.SPRoleType;
using xcAdminResources=Belvovan.CommonCore.xcAdminResources;


namespace Belvovan.Core.OuterModel.Operations
{
    public class AutoAddUsersToCPModel
    {
        private AAUser2CPData _data = null;

        /// <summary>
        /// Creates an empty AAUser2CPData on first read, so callers can fill settings without
        /// assigning one.
        /// </summary>
        public AAUser2CPData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new AAUser2CPData();
                }
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        #region StateVariables
        private List<string> errors;

        public List<string> Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new List<string>();
                }
                return this.errors;
            }
        }
        #endregion

        public List<string> LoadCPSecurityGroups()
        {
            List<string> secGroups = null;

            secGroups = CPCommonA.GetSPGroups(SPAccessA.GetCurrentSite().Url, true);

            List<string> securityGroups = new List<string>();
            foreach (string item in secGroups)
            {
                // Exact, case-sensitive name matches, so a group whose name differs only in case
                // is kept.
                if (item != "ControlPoint Compliance Administrators" && item != "ControlPoint Quarantine Administrators")
                {
                    securityGroups.Add(item);
                }
            }

            // The placeholder is inserted after filtering so that it is always the first entry.
            securityGroups.Insert(0, xcAdminResources.Select);
            return securityGroups;
        }

        public Dictionary<string, string> LoadPermissions(string sessionId, List<PTTreeNode> selection)
        {
            PTTreeNode common = SelectionCommonA.getCommonScope(selection);

            // Returning null here, not an empty map, lets callers tell "no common scope" apart
            // from "no permissions".
            if (common == null)
            {
                return null;
            }

            // Only the first table is read, and its columns are used by position: column 0 becomes
            // the key and column 1 the value.
            DataTable table = CPUserMgr.PopulatePermissions("", common.guid.ToString(), common.type.ToString(), sessionId, true, false, false, selection, false).Tables[0];

            int count = table.Rows.Count;
            // The row count is only an upper bound for the capacity, because guest rows are
            // skipped.
            Dictionary<string, string> permissionDictionary = new Dictionary<string, string>(count);

            for (int i = 0; i < count; i++)
            {
                DataRow row = table.Rows[i];

                // Upper-casing makes the check case-insensitive, so a row whose second column is
                // "guest" or "Guest" is left out.
                if (row[1].ToString().ToUpper() != "GUEST")
                {
                    // Dictionary.Add throws if two kept rows share a first-column value, and the
                    // casts throw if a cell holds DBNull.
                    permissionDictionary.Add((string)row[0], (string)row[1]);
                }
            }

            return permissionDictionary;
        }
        
        public ActionDataHolder ExecuteActionSync(string taskID, string guid, string type, bool isFromScheduler)
        {
            ActionManager actionManager = new ActionManager();

            actionManager.AutoAddUsersToCPAction(taskID, _data, guid, type, isFromScheduler);
            // The result is read from TraverseObj after the action call returns.
            return actionManager.TraverseObj.ActionData;
        }
    }
}
