/*
 * Builds the web application policies report. ProcessAuxilliary takes a semicolon-separated,
 * lowercased user list from argument 0 together with a web GUID and a profile property filter, and
 * loads AD groups for that list when users and groups are to be initialised.
 * ProcessWebApplicationOperation hands trv.lstAux to AddUsers2WAP and always returns false.
 * isRowValuable drops rows with no USER and rows for excluded users who are not named in
 * trv.lstAux. ProcessCachedReportData gives an empty result a single placeholder row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Utilities;
using System.Diagnostics;
using Belvovan.CommonCore;
using galsaRio.Logic;
using galsaRio.Reports;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Belvovan.Core.Logic.Operations
{
    public class WAPPoliciesOperation :
        PermissionsOperationBase
    {

        #region Constructors
        public WAPPoliciesOperation()
        {
            if (SPAccessC.isClientOM)
                AlwaysProcessSiteCollectionLive = false;
            InitUsersGroups = true;
        }
        #endregion

        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }

        #region ITaskOperation Members
        /// <summary>
        /// The override list is compared against the lowercased raw user, which matches the
        /// lowercasing done in ProcessAuxilliary.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            bool rowValuable = true; 
            if (!string.IsNullOrEmpty(Common.xc2string(workRow["USER"])))
            {
                #region logic to eclude user
                List<string> lstExcludedUsers = Common.GetExcludedUsers(UsersToExclude.Activity);
                string user = Common.xc2string(workRow["USER"]);
                string declaimedUser = CoreSPCompatible.DeClaimName(user).ToLower().Trim();
                if (lstExcludedUsers.Contains(declaimedUser))                
                {                   
                    if (trv.lstAux == null || !(trv.lstAux.Contains(user.ToLower())))
                        return false;
                }
                #endregion
            }
            else
                return false;
                
            return rowValuable;
        }
        public override bool ProcessWebApplicationOperation(SPWebApplication spWA, ref DataRow workRow, SPLevel level)
        {            
            AddUsers2WAP(spWA, ref workRow, trv.lstAux);
            return false;
        }
        public override void ProcessCachedReportData(ref DataTable dt)
        {
            // An empty table gets one "no policy found" row and no farm name prefix.
            if (dt.Rows.Count == 0)
            {
                DataRow drNewRow = dt.NewRow();
                drNewRow["USER"] = xcAdminResources.NoPolicyFound;
                dt.Rows.InsertAt(drNewRow, 0);
                return;
            }
            ReportsCommon.PrependFarmName(ref dt, trv);
            return;
        }
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            if (sAuxilliary.Length > 1) trv.sWebGuid = sAuxilliary[1].ToLower();

            if (sAuxilliary.Length > 2)
            {
                userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[2]);
            }
            if (sAuxilliary.Length > 3)
            {
                userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[3]);
            }


            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                // Returned as a list because trv.lstAux, which other code uses, has the
                // List<string> type. AD groups are loaded here so the settings exist even when no
                // web traversal runs.
                List<string> lstAux = new List<string>();
                lstAux.AddRange(sAuxilliary[0].ToLower().Split(';')); // could be done with string array, but this is needed for trv.lstAux; which is used in lots of places, so not modifying that signature.
                //Make sure settings are loaded when no traverse logic is invoked on web.
                if (InitUsersGroups)
                    trv.LoadUserADGroups(lstAux);
                return lstAux;
            }
            return null;
            
        }
        #endregion ITaskOperation Members
    }
}
