/*
 * Fills a dropdown with permission level names for a site or web tree node. LoadCustomLevels opens
 * the node's site root web or its web. AddListPermLevels appends each role definition name except
 * Full Control and Limited Access, and the combined list is sorted before it is returned. Data and
 * Errors create their backing objects on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using Belvovan.CommonCore;
using galsaRio.Logic;
using System.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.AdminBridge.Logic.Operations
{
    public class CPDuplicatePermLevelsModel
    {
        private galsaRio.Logic.DuplicatePermLevelsData _data;
        public galsaRio.Logic.DuplicatePermLevelsData Data
        {
            get
            {
                if (_data == null)
                    _data = new galsaRio.Logic.DuplicatePermLevelsData();
                return _data;
            }
            set { _data = value; }
        }
        private List<string> errors;
        public List<String> Errors
        {
            get
            {
                if (errors == null)
                    errors = new List<String>();
                return errors;
            }
        }

        /// <summary>
        /// Read custom permission levels from SharePoint and add them in the dropdown list of Permission Levels Control
        /// </summary>
        public List<string> LoadCustomLevels(PTTreeNode nd)
        {
            List<string> dropdownList = new List<string>();
            
            string farmGUID = string.Empty;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Only SITE and WEB nodes are read, and any other type returns an empty list. A
                // WEB node's own guid is used as the web ID.
                if (nd.type == "SITE")
                {
                    Guid siteGUID = nd.SITEGUID;
                    using (SPSite spSite = new SPSite(nd.SITEGUID))
                    {
                        AddListPermLevels(spSite.RootWeb, dropdownList);
                    }
                }
                else if (nd.type == "WEB")
                {
                    Guid webGUID = nd.guid;
                    using (SPSite spSite = new SPSite(nd.SITEGUID))
                    {
                        using (SPWeb web = spSite.OpenWeb(nd.guid))
                        {
                            AddListPermLevels(web, dropdownList);
                        }
                    }
                }
            });
            // Sorting happens after all names are added, since AddListPermLevels appends them in
            // role definition order.
            dropdownList.Sort();
            return dropdownList;
        }
        /// <summary>
        /// Appends to the list passed in without clearing it. The SortedList serves only to skip
        /// names already seen in this call.
        /// </summary>
        public void AddListPermLevels(SPWeb web, List<string> dropdownList)
        {
            try
            {
                var roleDefCollection = web.RoleDefinitions;

                SortedList<string, SPRoleDefinition> roleDefList = new SortedList<string, SPRoleDefinition>();
                string RoleName = string.Empty;
                foreach (SPRoleDefinition roleDef in roleDefCollection)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Iterating over RoleDef, RoleName is:" + roleDef.Name, SPAccess.SPAccessSwitch);
                    RoleName = roleDef.Name;
                    // The lower-cased comparison drops Full Control and Limited Access in any
                    // letter case.
                    if (!roleDefList.ContainsKey(RoleName) && RoleName.ToLower() != "full control" && RoleName.ToLower() != "limited access")
                    {
                        roleDefList.Add(RoleName, roleDef);
                        dropdownList.Add(RoleName);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception is logged at Verbose level and swallowed. Names added before it
                // stay in the list, and the caller gets no error.
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Exception:" + exception, SPAccess.SPAccessSwitch);
            }
        }
    }
}
