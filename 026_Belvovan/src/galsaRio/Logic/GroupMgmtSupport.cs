namespace galsaRio.Logic
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using Belvovan.CommonCore;
	using Belvovan.CPCommon;
	using Belvovan.Datalayer;
	using Belvovan.Core.Logic.CommonProcessing;
	using Belvovan.Core.Logic.Operations;
	using Belvovan.Core.Logic.Selection;
	using Belvovan.Lib;
	using Belvovan.SPAccessAdmin;
	using Belvovan.SPAccessCore;
	using Microsoft.SharePoint;
	using quaveRex.Logic.CommonProcessing;
	
	/// <summary>
	/// Methods used by xcGroupManagement.aspx.cs
	/// </summary>
	public static class GroupMgmtSupport
	{	
        /// public trace switch
        public static TraceSwitch SPGroupManagementSwitch = new TraceSwitch("SPGroupManagementSwitch", "Show SP Group Management switch");
		
        public const bool EXCEPTION_STACK_TRACE_FLAG = true;
		
		/// <summary>
        /// Name of the group management database connection.
        /// </summary>
        public const string GROUPMGMTCONN = "GROUPMANAGEMENT";
		
		/// <summary>
        /// Maximum length for groupname
        /// </summary>
        public const int COL_GROUPNAME_MAXLEN = 255;

		/// <summary>
        /// Maximum length for groupdescription
        /// </summary>
        public const int COL_GROUPDESCRIPTION_MAXLEN = 512;

		/// <summary>
        /// Maximum length for assocname
        /// </summary>
        public const int COL_ASSOCNAME_MAXLEN = 255;

		/// <summary>
        /// Maximum length for webname
        /// </summary>
        public const int COL_WEBNAME_MAXLEN = 255;

		/// <summary>
        /// Maximum length for weburl
        /// </summary>
        public const int COL_WEBURL_MAXLEN = 4000;

		/// <summary>
        /// Maximum length for permissioninfo
        /// </summary>
        public const int COL_PERMISSIONINFO_MAXLEN = 4000;
		
		/// <summary>
        /// Sharepoint GROUPMGMTID display name.
        /// </summary>
        public const string COL_GROUPMGMTID_NAME = "GROUPMGMTID";

		/// <summary>
        /// Sharepoint FARMGUID display name.
        /// </summary>
        public const string COL_FARMGUID_NAME = "FARMGUID";

		/// <summary>
        /// Sharepoint SITEGUID display name.
        /// </summary>
        public const string COL_SITEGUID_NAME = "SITEGUID";

        /// <summary>
        /// Sharepoint WEBGUID display name.
        /// </summary>
        public const string COL_WEBGUID_NAME = "WEBGUID";

        /// <summary>
        /// Sharepoint GROUPID display name.
        /// </summary>
        public const string COL_GROUPID_NAME = "GROUPID";

        /// <summary>
        /// Sharepoint MODELGROUPMGMTID display name.
        /// </summary>
        public const string COL_MODELGROUPMGMTID_NAME = "MODELGROUPMGMTID";
		
		/// <summary>
        /// Sharepoint GROUPNAME display name.
        /// </summary>
        public const string COL_GROUPNAME_NAME = "GROUPNAME";

		/// <summary>
        /// Sharepoint GROUPDESCRIPTION display name.
        /// </summary>
        public const string COL_GROUPDESCRIPTION_NAME = "GROUPDESCRIPTION";

		/// <summary>
        /// Sharepoint ASSOCNAME display name.
        /// </summary>
        public const string COL_ASSOCNAME_NAME = "ASSOCNAME";

		/// <summary>
        /// Sharepoint WEBNAME display name.
        /// </summary>
        public const string COL_WEBNAME_NAME = "WEBNAME";

		/// <summary>
        /// Sharepoint WEBURL display name.
        /// </summary>
        public const string COL_WEBURL_NAME = "WEBURL";

		/// <summary>
        /// Sharepoint PERMISSIONINFO display name.
        /// </summary>
        public const string COL_PERMISSIONINFO_NAME = "PERMISSIONINFO";

        /// <summary>
        /// Sharepoint USERNUM display name.
        /// </summary>
        public const string COL_USERNUM_NAME = "USERNUM";
		
		/// <summary>
        /// Sharepoint ADOPTIONDATE display name.
        /// </summary>
        public const string COL_ADOPTIONDATE_NAME = "ADOPTIONDATE";
		
		/// <summary>
        /// Sharepoint SYNCPERMISSIONS display name.
        /// </summary>
        public const string COL_SYNCPERMISSIONS = "SYNCPERMISSIONS";
		
		/// <summary>
        /// Sharepoint SYNCMEMBERSHIPS display name.
        /// </summary>
        public const string COL_SYNCMEMBERSHIPS = "SYNCMEMBERSHIPS";
		
		/// <summary>
        /// Name of table of all associations.
        /// </summary>
        public const string TABLE_NAME_ALL_ASSOC = "AllAssociations";

		/// <summary>
        /// Name of table of all associations.
        /// </summary>
        public const string TABLE_NAME_ALL_ASSOC_DEPENDANTS = "AllAssocDependants";

		/// <summary>
        /// Name of table of all dependent groups.
        /// </summary>
        public const string TABLE_NAME_ASSOC_DATA = "AssocData";

		/// <summary>
        /// String with all zeros in GUID format. 00000000-0000-0000-0000-000000000000
        /// </summary>
        public const string ZERO_GUID = "00000000-0000-0000-0000-000000000000";
		
		#region Logging Methods

        /// <summary>
        /// Log a message using Group Management specific information.
        /// </summary>
        /// <param name="msg">Message to be logged.</param>
        public static void LogMessage(string msg)
        {
            // Writes at Info level through SPGroupManagementSwitch, the same switch
            // LogExceptionInfo uses, so one switch setting governs both ordinary and error trace
            // output from this class.
            LoggingUtil.WriteTrace(TraceLevel.Info, msg, SPGroupManagementSwitch);
        }


        /// <summary>
        /// Log error message using Group Management specific information.
        /// </summary>
        /// <param name="methodName">Name of the method calling this method.</param>
        /// <param name="ex">Exception to be logged.</param>
        public static void LogExceptionInfo(string methodName, Exception ex, bool showStackTrace, string SessionId)
        {
            // The message is built in pieces: methodName " Sync ", showStackTrace false and an
            // exception whose Message is "Denied" give "Manage SharePoint Groups error:  in Sync:
            // Denied", with the doubled spaces kept; an empty method name just leaves out the " in
            // ..." part.
            string msg = "Manage SharePoint Groups error: ";
            msg += string.IsNullOrEmpty(methodName) ? string.Empty : " in " + methodName.Trim();
            msg += ":  ";
            // With showStackTrace true the full ex.ToString() text, which includes the exception
            // type and stack trace, replaces the bare message; ex must not be null on either path.
            msg += showStackTrace ? ex.ToString() : ex.Message;

            // Errors use the DatabaseAlso_SpecialCase option, unlike LogMessage, so they are sent
            // for database logging as well as to the trace.
            LoggingUtil.WriteTrace(TraceLevel.Error, msg, SPGroupManagementSwitch, LoggingUtil.ERROR_LOGGING_OPTION.DatabaseAlso_SpecialCase);
            // A null SessionId keeps the error in the trace only; any other value also hands it to
            // Common.LogError so it reaches the status kept for that session.
            if (SessionId != null)
            {  // In this case, we include the error in the status.
                Common.LogError(ex, SessionId, methodName);
            }
        }

        /// <summary>
        /// Process Task Logging
        /// </summary>
        /// <param name="sMessage"></param>
        public static void ProcessTaskDetail(string sMessage, string SessionId, string TaskID, Traverse trv, object o, Exception ex)
        {
            // A non-null exception turns the entry into an error with the stack trace forced on,
            // and sMessage is passed where LogExceptionInfo expects a method name, so it shows up
            // after " in " in the logged text.
            if (ex != null)
            {
                LogExceptionInfo(sMessage, ex, true, SessionId);
            }
            else
            {
                LogMessage(sMessage);
            }

            // Whether or not there was an exception, the message is written as a task detail
            // against object o using the traverse's database manager, and is then added as a
            // warning on the traverse's action data so the run's caller sees it too.
            OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, o, sMessage, true);
            trv.ActionData.addWarning(sMessage + " ");
        }

        /// <summary>
        /// Get the list of Assoc Selection
        /// </summary>
        /// <param name="GroupMgmntId"></param>
        /// <param name="blnIncludeModel"></param>
        /// <returns></returns>
        public static List<PTTreeNode> GetAssocSelection(string GroupMgmntId, bool blnIncludeModel, List<string> SelectedIds)
        {
            // Turns every stored record returned by GetDependentGroups into a GROUP tree node
            // carrying the farm, site, web, web application and group ids, so that a delete
            // traverse can locate each group again.
            List<PTTreeNode> selList = new List<PTTreeNode>();
            Guid webGuid;
            PTTreeNode nd;

            // With a non-empty SelectedIds the query returns only those records and
            // blnIncludeModel has no effect; with null or an empty list, blnIncludeModel decides
            // whether the model's own record is included.
            foreach (DataRow dr in GetDependentGroups(GroupMgmntId, blnIncludeModel,SelectedIds).Rows)
            {
                // new Guid throws a FormatException when a stored guid column is empty or
                // malformed, which aborts the whole call rather than skipping that row.
                webGuid = new Guid(dr[GroupMgmtSupport.COL_WEBGUID_NAME].ToString());
                // The node's own guid is the web guid and its name is the stored group name; the
                // remaining constructor arguments are passed as constants.
                nd = new PTTreeNode(-1, webGuid, "GROUP", dr[COL_GROUPNAME_NAME].ToString(), "", -1);
                nd.WEBGUID = webGuid;
                nd.SITEGUID = new Guid(dr[GroupMgmtSupport.COL_SITEGUID_NAME].ToString());
                nd.FARMGUID = new Guid(dr[GroupMgmtSupport.COL_FARMGUID_NAME].ToString());
                // The web application guid is read by the literal column name "WAPGUID", which has
                // no constant in this class.
                nd.WAPGUID = new Guid(dr["WAPGUID"].ToString());
                nd.WEBNAME = dr[COL_WEBNAME_NAME].ToString();
                // The group id arrives as a long from Common.xc2long and is narrowed to int for
                // PTTreeNode.GroupId.
                nd.GroupId = (int)Common.xc2long(dr[GroupMgmtSupport.COL_GROUPID_NAME]);
                selList.Add(nd);
            }

            return selList;
        }

         /// <summary>
        /// Get the list of Assoc Selection
        /// </summary>
        /// <param name="GroupMgmntId"></param>
        /// <param name="blnIncludeModel"></param>
        /// <param name="blnIncludeMembers"></param>
        /// <returns></returns>
        public static List<PTTreeNode> GetAssocSelection(string GroupMgmntId, bool blnIncludeModel, bool blnIncludeMembers)
        {
            // Unlike the other overload, this one filters rows by their MODELGROUPMGMTID value: 0
            // marks the model's own record and any positive value marks a member record.
            List<PTTreeNode> selList = new List<PTTreeNode>();
            DataTable dt = new DataTable();
            Guid webGuid;
            PTTreeNode nd;
            int tmpModelGroupMgmtId;
            bool AddRow = false;

            // The query includes the model's record only when blnIncludeModel is true, so a
            // request for members alone never sees a model row that would need filtering out.
            foreach (DataRow dr in GetDependentGroups(GroupMgmntId, blnIncludeModel, null).Rows)
            {
                tmpModelGroupMgmtId = (int)Common.xc2long(dr[GroupMgmtSupport.COL_MODELGROUPMGMTID_NAME]);

                AddRow = false;
                // Worked cases: (true, false) keeps only rows with model id 0, (false, true) keeps
                // only rows with a positive model id, (true, true) keeps both, and (false, false)
                // returns an empty list; a negative model id is never kept.
                if (blnIncludeModel && tmpModelGroupMgmtId == 0)  // model group only
                {
                    AddRow = true;
                }
                if (blnIncludeMembers && tmpModelGroupMgmtId > 0) //  member group only
                {
                    AddRow = true;
                }
                if (AddRow == true)
                {
                    webGuid = new Guid(dr[GroupMgmtSupport.COL_WEBGUID_NAME].ToString());
                    nd = new PTTreeNode(-1, webGuid, "GROUP", dr[COL_GROUPNAME_NAME].ToString(), "", -1);
                    nd.WEBGUID = webGuid;
                    nd.SITEGUID = new Guid(dr[GroupMgmtSupport.COL_SITEGUID_NAME].ToString());
                    nd.FARMGUID = new Guid(dr[GroupMgmtSupport.COL_FARMGUID_NAME].ToString());
                    nd.WAPGUID = new Guid(dr["WAPGUID"].ToString());
                    nd.WEBNAME = dr[COL_WEBNAME_NAME].ToString();
                    nd.GroupId = (int)Common.xc2long(dr[GroupMgmtSupport.COL_GROUPID_NAME]);
                    selList.Add(nd);
                }
            }

            return selList;
        }
		
		
		/// <summary>
        /// Determines if any of the possible group selections are already participating
        /// in another association.
        /// </summary>
        /// <param name="wrkList"></param>
        /// <param name="conflictGroupCount"></param>
        /// <param name="groupUsageList"></param>
        /// <returns></returns>
        public static bool AreGroupsUsedInOtherAssoc(List<PTTreeNode> wrkList, ref int conflictGroupCount, ref string groupUsageList)
        {
            // Checks each GROUP node against the stored records. It reports how many nodes already
            // belong to an association, along with a readable list naming the association each one
            // belongs to.
            bool retVal = false;
            string groupMgmtId = null;
            string modelGroupMgmtId = null;
            string modelGroupAssocName = null;
            string selectedNodeName = null;
            string usageInfo = null;
            DataTable dt = null;
            GroupData d = new GroupData();
            string adoptionDate = null;

            // Both ref outputs are reset first, so callers get 0 and an empty string when the list
            // is null or empty or when nothing matches.
            conflictGroupCount = 0;
            groupUsageList = string.Empty;

            if (wrkList != null && wrkList.Count > 0)
            {
                foreach (PTTreeNode nd in wrkList)
                {
                    if (nd.type == "GROUP")
                    {
                        selectedNodeName = nd.name;
                        // One database lookup is made per GROUP node; "-1" is what GetGroupMgmtId
                        // returns when no record matches the farm, site, web and group id.
                        groupMgmtId = GetGroupMgmtId(nd.FARMGUID.ToString(), nd.SITEGUID.ToString(), nd.WEBGUID.ToString(), nd.GroupId.ToString());
                        if (groupMgmtId != "-1")
                        {
                            // The node counts as a conflict as soon as any record exists, even
                            // when no association name can be found for it below.
                            conflictGroupCount++;

                            dt = GetGroupData(groupMgmtId);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // A member record carries its model's id; an empty value or "-1"
                                // means the record has no model, so it adds to the count but not
                                // to the text.
                                modelGroupMgmtId = GetRowColValueAsString(dt.Rows[0], GroupMgmtSupport.COL_MODELGROUPMGMTID_NAME);
                                if (!string.IsNullOrEmpty(modelGroupMgmtId) && modelGroupMgmtId.Trim() != "-1")
                                {
                                    // The same GroupData instance is reused for every node, and
                                    // GetGroupProperties calls Clear on it before filling it from
                                    // the model's record.
                                    GetGroupProperties(modelGroupMgmtId, d, ref adoptionDate);
                                    modelGroupAssocName = d.AssocName;
                                    if (modelGroupAssocName.Trim() != string.Empty)
                                    {
                                        // Each entry reads "node name -> association name", for
                                        // example "Project Members -> Regional Teams"; entries are
                                        // joined with "; ".
                                        usageInfo = selectedNodeName + " -> " + modelGroupAssocName;
                                        if (groupUsageList.Trim() != string.Empty)
                                        {
                                            groupUsageList += "; ";
                                        }
                                        groupUsageList += usageInfo.Trim();
                                    }
                                }
                            }
                        }
                    }
                }
                // The return value mirrors the count, so true means at least one GROUP node is
                // already stored in some association.
                retVal = (conflictGroupCount > 0);
            }
            return retVal;
        }
		
		/// <summary>
        /// Validates the selection.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <returns>True if valid</returns>
        public static bool IsValidSelection(List<PTTreeNode> selection)
        {
            // A selection is valid when it holds at least one WEB or GROUP node; other node types
            // are ignored, an empty list returns false, and a null list throws when enumerated.
            int validCount = 0;
            foreach (PTTreeNode nd in selection)
            {
                if (nd.type == "WEB")
                {
                    validCount++;
                }
                else if (nd.type == "GROUP")
                {
                    validCount++;
                }
            }

            return validCount > 0;
        }

        /// <summary>
        /// Determines if a selected web is in the same 
        /// Site Collection as the Model Group
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <returns>True if a web in same site coll</returns>
        public static bool IsModelSiteCollUsed(List<PTTreeNode> selection, string selectedModelGroupMgmtId, ref string msg)
        {
            bool retVal = true;
            GroupData d = new GroupData();
            string adoptionDate = string.Empty;
            List<string> wholeMsg = new List<string>();
            string eachMsg = null;
            StringBuilder oSB = new StringBuilder();

            // The model's record is loaded from the database by id, and only its site guid and
            // group name are used; new Guid throws if the stored site guid text is not a valid
            // guid.
            GetGroupProperties(selectedModelGroupMgmtId, d, ref adoptionDate);
            Guid modelSiteGuid = new Guid(d.SiteGuid);

            foreach (PTTreeNode nd in selection)
            {
                // A selected web in the model's own site collection produces a message formatted
                // with the web's name; Guid.CompareTo returning 0 means the two guids are equal.
                if (nd.type == "WEB" && modelSiteGuid.CompareTo(nd.SITEGUID) == 0)
                {
                    eachMsg = string.Format(xcAdminResources.GrpMgr_SiteInSameSiteColl, nd.name);
                    wholeMsg.Add(eachMsg);
                }
                else if (nd.type == "GROUP" && modelSiteGuid.CompareTo(nd.SITEGUID) == 0 && d.GroupName.ToLower() != nd.name.ToLower() && !retVal)
                {
                    eachMsg = string.Format(xcAdminResources.GrpMgr_GroupInSameSiteColl, nd.name);
                    wholeMsg.Add(eachMsg);
                }
            }

            // Messages are sorted so their order does not depend on the order of the selection,
            // and are then joined with a blank line between each pair.
            wholeMsg.Sort();
            foreach (string s in wholeMsg)
            {
                if (oSB.Length > 0)
                {
                    oSB.Append("\r\n\r\n");
                }
                oSB.Append(s);
            }
            msg = oSB.ToString();

            // The result is true whenever at least one message was produced; otherwise msg is an
            // empty string.
            return wholeMsg.Count > 0;
        }


        /// <summary>
        /// Runs the same check as the overload that takes an id, but for a model whose GroupData is
        /// already loaded, so no database lookup is made; only SiteGuid and GroupName of
        /// modelGroupData are read.
        /// </summary>
        public static bool IsModelSiteCollUsed(List<PTTreeNode> selection, GroupData modelGroupData, ref string msg)
        {
            bool retVal = true;
            string adoptionDate = string.Empty;
            List<string> wholeMsg = new List<string>();
            string eachMsg = null;
            StringBuilder oSB = new StringBuilder();

            // modelGroupData.SiteGuid must be valid guid text, or the constructor throws before
            // any node is examined.
            Guid modelSiteGuid = new Guid(modelGroupData.SiteGuid);

            foreach (PTTreeNode nd in selection)
            {
                switch (nd.type)
                {
                    case "WEB":
                        if (modelSiteGuid.CompareTo(nd.SITEGUID) == 0)
                        {
                            eachMsg = string.Format(xcAdminResources.GrpMgr_SiteInSameSiteColl, nd.name);
                            wholeMsg.Add(eachMsg);
                        }
                        break;

                    case "GROUP":
                        if (modelSiteGuid.CompareTo(nd.SITEGUID) == 0 && modelGroupData.GroupName.ToLower() != nd.name.ToLower() && !retVal)
                        {
                            eachMsg = string.Format(xcAdminResources.GrpMgr_GroupInSameSiteColl, nd.name);
                            wholeMsg.Add(eachMsg);
                        }
                        break;
                }
            }

            wholeMsg.Sort();
            foreach (string s in wholeMsg)
            {
                if (oSB.Length > 0)
                {
                    oSB.Append("\r\n\r\n");
                }
                oSB.Append(s);
            }
            msg = oSB.ToString();

            return wholeMsg.Count > 0;
        }

        /// <summary>
        /// Returns the selection without the nodes whose web already holds a group of this
        /// association and without GROUP nodes already stored in any association. One message is
        /// appended to messages for each node dropped.
        /// </summary>
        public static List<PTTreeNode> GetAdjustedDependentSelectionList(List<PTTreeNode> selection, List<string> DependentWebGuidList, List<string> messages)
        {
            List<PTTreeNode> wrkList = null;
            string nodeWebGuid = ZERO_GUID;

            // With no dependent webs the original list object is returned unchanged: nodes are not
            // cloned, no messages are added, and GROUP nodes are not checked against other
            // associations.
            if (DependentWebGuidList == null || DependentWebGuidList.Count == 0)
            {
                wrkList = selection;
            }
            else
            {
                wrkList = new List<PTTreeNode>();
                foreach (PTTreeNode nd in selection)
                {
                    // WEB nodes carry their web guid as the node guid and GROUP nodes carry it in
                    // WEBGUID; any other type gets ZERO_GUID and is dropped without a message.
                    if (nd.type == "WEB")
                    {
                        nodeWebGuid = nd.guid.ToString();
                    }
                    else if (nd.type == "GROUP")
                    {
                        nodeWebGuid = nd.WEBGUID.ToString();
                    }
                    else
                    {
                        nodeWebGuid = ZERO_GUID;
                    }
                    if (nodeWebGuid != ZERO_GUID)
                    {
                        // The lookup is an exact string match against the guid strings from
                        // GetDependentWebGuidList, so both sides must use the same format and
                        // case.
                        if (DependentWebGuidList.IndexOf(nodeWebGuid) < 0)
                        {
                            bool AddNode = true;
                            // isGroupInOtherAssociations returns a non-empty id for any stored
                            // record, so a group that is already the model or a member of any
                            // association is refused here.
                            if (nd.type == "GROUP" && (isGroupInOtherAssociations(nd) != ""))
                            {
                                messages.Add(string.Format(xcAdminResources.GrpMgr_AlreadyInAnotherAssoc, nd.WEBNAME, nd.name));
                                AddNode = false;
                            }

                            if (AddNode)
                            {
                                // Kept nodes are added as clones, so later changes to the returned
                                // list's nodes do not touch the caller's selection.
                                wrkList.Add(nd.clone());
                            }
                        }
                        else
                        {
                            // A web already in this association is reported by web name once per
                            // node, whatever the node's type.
                            messages.Add(string.Format(xcAdminResources.GrpMgr_AlreadyInThisAssoc, nd.WEBNAME));
                        }
                    }
                }
            }

            return wrkList;
        }


        /// <summary>
        /// Determines if group is in another association.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string isGroupInOtherAssociations(PTTreeNode node)
        {
            // Maps GetGroupMgmtId's "-1" result to an empty string and otherwise returns the
            // record id, so callers test for "" rather than "-1". The check covers every stored
            // association, including the one being edited.
            string groupMgmtId = GetGroupMgmtId(node.FARMGUID.ToString(), node.SITEGUID.ToString(), node.WEBGUID.ToString(), node.GroupId.ToString());
            if (groupMgmtId != "-1")
            {
                return groupMgmtId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines if the selection is already in this association.
        /// </summary>
        /// <param name="modelGroupMgmtId"></param>
        /// <param name="webGuid"></param>
        /// <returns></returns>
        private static bool IsWebInAssoc(string modelGroupMgmtId, string webGuid)
        {
            // Reports whether any group of the association, the model included, sits on the given
            // web.
            bool retVal = false;
            DataTable dt = GetAllAssocGroups(modelGroupMgmtId);
            // The comparison uses Guid values, so differences in case or formatting between the
            // stored text and webGuid do not matter; a malformed webGuid throws, but only after
            // the query has run.
            Guid compareGuid = new Guid(webGuid);
            if (dt != null && dt.Rows.Count > 0)
            {
                Guid testWebGuid;
                foreach (DataRow dr in dt.Rows)
                {
                    testWebGuid = new Guid(GetRowColValueAsString(dr, COL_WEBGUID_NAME));
                    if (compareGuid == testWebGuid)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }
		
		#endregion
		
		#region Page Methods
		
		/// <summary>
        /// Synchronize a selected set of SP Groups
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <returns>string of results.</returns>
        public static string SynchronizeSelection(string TaskID, GroupData modelGroupData, List<PTTreeNode> selection, string SessionId, bool isInserting, bool isFromScheduler)
        {
            StringBuilder sb = new StringBuilder();
            SPGroup modelGroup = null;
            SPRoleAssignment roles = null;
            // The model's record id and association name are read before the traverse starts; the
            // association name is later written into the task information.
            string modelGroupMgmtId = modelGroupData.GroupMgmtId;

            string assocName = modelGroupData.AssocName;
            // The current user name is captured before the elevated block, and this is the name
            // InsertTaskInfo records for the task.
            string sCurrentUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            // InitializeTraverse makes modelGroupData the traverse's action data, so the fields
            // set on it below are what SynchronizeObject reads for each node; the using block
            // disposes the traverse when the run ends.
            using (Traverse trv = InitializeTraverse(TaskID, modelGroupData, selection, isFromScheduler))
            {
                // Opens the task-log connection on the traverse's database manager, which every
                // WriteTaskDetail call in this run and in SynchronizeObject uses.
                CommonC.OpenAdminConnection("TASKLOG", trv.DBManager);
                // Everything below runs inside xcSecurity.RunWithElevatedPrivileges, so SharePoint
                // objects are opened through that helper's elevated context rather than the page
                // user's.
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    // The model's site collection is opened in the traverse's zone, using the
                    // guids stored in the model's record.
                    using (SPSite site = new SPSite(new Guid(modelGroupData.SiteGuid), trv.CPZone))
                    {
                        if (site != null)
                        {
                            using (SPWeb rootWeb = site.OpenWeb(new Guid(modelGroupData.WebGuid)))
                            {
                                if (rootWeb != null)
                                {
                                    try
                                    {
                                        int groupId = -1;
                                        // A non-numeric stored group id leaves modelGroup null,
                                        // which skips the traverse. The dependent list then stays
                                        // empty, and UpdateModelGroup throws, which the later
                                        // catch records as a task detail.
                                        if (int.TryParse(modelGroupData.GroupId, out groupId))
                                        {
                                            // GetByID throws when no group has that id; the catch
                                            // records the failure against the root web as a task
                                            // detail and a warning, and modelGroup stays null.
                                            modelGroup = rootWeb.SiteGroups.GetByID(groupId);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        ProcessTaskDetail(string.Format(xcAdminResources.GrpMgr_CouldNotFindModel, modelGroupData.GroupName, modelGroupData.WebName) + " - " + e.Message, SessionId, TaskID, trv, rootWeb, e);
                                    }

                                    if (modelGroup != null)
                                    {
                                        // These live SharePoint objects are stored on
                                        // modelGroupData because SynchronizeObject takes the
                                        // owner, default user, web, site and model group from it;
                                        // they must be set before the traverse starts.
                                        modelGroupData.owner = modelGroup.Owner;
                                        modelGroupData.DefaultUser = trv.sCurrentUser;
                                        modelGroupData.web = rootWeb;
                                        modelGroupData.site = site;
                                        modelGroupData.modelGroup = modelGroup;

                                        try
                                        {
                                            // A model group with no role assignment on the root
                                            // web throws here; the exception is swallowed and
                                            // roles stays null, so the model's stored permission
                                            // text ends up empty.
                                            roles = rootWeb.RoleAssignments.GetAssignmentByPrincipal(modelGroup);
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        // Column names the traverse is asked to supply for each
                                        // web; DissolveAssoc passes the same list plus the group
                                        // id column.
                                        string[] sNodes = new string[9] { "FARM", "SERVER", "WAP", "SITE", "WEB", "SITEURL", GroupMgmtSupport.COL_SITEGUID_NAME, GroupMgmtSupport.COL_WEBGUID_NAME, GroupMgmtSupport.COL_WEBURL_NAME };

                                        // The traverse starts at the selection's common scope and
                                        // works at web level under the SYNCHRONIZEGROUPS operation
                                        // code; the GroupData entries it gathers end up in
                                        // trv.DependentGroupList.
                                        trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "SYNCHRONIZEGROUPS", sNodes, "", SelectionCommon.getCommonScope(selection).guid.ToString(), SelectionCommon.getCommonScope(selection).type, false);

                                    }
                                }

                                // FILL SOME DATATABLES
                                try
                                {
                                    // The current user's values decide below whether each
                                    // collected group may be recorded.
                                    CPUserValues CPUser = RelaxedS.GetCPUserValues(trv.sCurrentUser, true);

                                    // write the groups as they were collected in traverse
                                    List<GroupData> realGroupList = new List<GroupData>();

                                    // Ordinary users keep every collected group. A business
                                    // administrator keeps a group only when they administer its
                                    // site collection or DoesUserHaveMemberEditPerms grants them
                                    // member-edit rights on it.
                                    foreach (GroupData d in trv.DependentGroupList)
                                    {
                                        bool allow = true;
                                        if (CPUser.isUserBusinessAdministrator)
                                        {
                                            allow = PermissionsCommon.isUserSCAdmin(d.SiteGuid, trv.sCurrentUser) || DoesUserHaveMemberEditPerms(d, trv.sCurrentUser);
                                        }

                                        if (allow)
                                        {
                                            realGroupList.Add(d);
                                        }
                                    }

                                    // Dependent records are written first; if that throws, the
                                    // model's record is not updated and the catch below records
                                    // the wrapped exception as a task detail.
                                    WriteDependentGroups(modelGroupMgmtId, realGroupList, isInserting);

                                    // now the master group
                                    UpdateModelGroup(modelGroupMgmtId, modelGroup, roles);

                                }
                                catch (Exception e)
                                {
                                    // The model group is passed as the object the detail refers
                                    // to, and it is null when it was never loaded.
                                    ProcessTaskDetail(e.Message, SessionId, TaskID, trv, modelGroup, e);
                                }

                                // insert the info for the txt file
                                InsertTaskInfo(assocName, isInserting, TaskID, sCurrentUser, trv);
                            }
                        }
                    }

                });

                return sb.ToString();
            }
        }
		
		/// <summary>
        /// Initializes the traverse.
        /// </summary>
        /// <param name="TaskID">The task ID.</param>
        /// <param name="selection">The selection.</param>
        /// <param name="isFromScheduler"></param>
        /// <returns>Instance of a traverse.</returns>
        private static Traverse InitializeTraverse(string TaskID, ActionDataHolder data, List<PTTreeNode> selection, bool isFromScheduler)
        {
            // The traverse is created for a scheduled or interactive run; the task id, action data
            // and selection it needs are attached right after.
            Traverse trv = new Traverse(isFromScheduler, null);
            trv.taskID = TaskID;
            trv.ActionData = data;
            trv.selection = selection;

            // A fresh list per run, filled by SynchronizeObject and read back by
            // SynchronizeSelection once the traverse finishes.
            trv.DependentGroupList = new List<GroupData>();
            trv.isAction = true;

            // Scheduled runs act as the user stored with the action data, provided one was stored;
            // otherwise sCurrentUser keeps the value set by the Traverse constructor.
            if (isFromScheduler && data.sScheduledCurrentUser != "")
            {
                trv.sCurrentUser = data.sScheduledCurrentUser;
            }

            return trv;
        }

        /// <summary>
        /// Ensure that a user name is in the correct claim format 
        /// for the target site or is NOT claimed as appropriate
        /// </summary>
        /// <param name="spweb">target web</param>
        /// <param name="spuser">user</param>
        /// <returns>a name that is valid for target site</returns>
        public static string NormalizeUserForTargetSite(SPWeb spweb, SPUser spuser)
        {
            // id records whether the login name was in claim form, which
            // GetNormalizedNameFromClaim signals by returning a non-null name.
            bool id = true;
            string normalName = CoreSPCompatible.GetNormalizedNameFromClaim(spuser.LoginName);

            // A plain login has no normalized form, so the raw login name is used.
            if (normalName == null)
            {
                id = false;
                normalName = spuser.LoginName;
            }

            // Outcomes: on a claims web application, a plain login is promoted to a claim and a
            // claim login is returned as its original LoginName; on a classic web application, a
            // claim login comes back de-claimed and a plain login comes back unchanged.
            if (VersionCompatible.IsClaimsEnabled(spweb.Site.WebApplication))
            {
                if (!id)
                {
                    normalName = PromoteToClaims(spweb, spuser);
                } 
                else 
                {
                    normalName = spuser.LoginName;
                }
            }

            return normalName;
        }

        /// <summary>
        /// Builds a claim-form login for a user whose login is plain, leaving built-in and local
        /// machine accounts untouched.
        /// </summary>
        public static string PromoteToClaims(SPWeb spweb, SPUser spuser)
        {
            string claimed;
            string logonName;

            claimed = spuser.LoginName;
            // The trimmed upper-case copy is used only for the prefix tests; the returned value
            // always starts from the login's original text.
            logonName = spuser.LoginName.Trim().ToUpper();
            // Built-in system principals and accounts of the local machine, such as a login that
            // starts with the machine name and a backslash, are returned unchanged.
            if (logonName.StartsWith("NT AUTHORITY") ||
                logonName.StartsWith("BUILTIN") ||
                logonName.StartsWith("ALL AUTHENTICATED") ||
                logonName.StartsWith("SHAREPOINT\\SYSTEM") ||
                logonName.StartsWith(Environment.MachineName.ToUpper() + "\\"))
            {
                return claimed;
            }
            else if (spuser.IsDomainGroup)
            {
                // Domain groups are identified by their security identifier, formatted into the
                // group claim pattern.
                claimed = string.Format("c:0+.w|{0}", spuser.Sid);
            }
            else if (claimed.Contains(":"))
            {
                string[] pipes;

                // A login containing a colon is split on it: "prov:user1" gives pipes[0] "prov"
                // and pipes[1] "user1", both inserted into the claim pattern, and any text after a
                // second colon is dropped.
                pipes = claimed.Split(':');
                claimed = string.Format("i:0#.f|{0}|{1}", pipes[0], pipes[1]);
            }
            else
            {
                // Any other login is encoded by VersionCompatible.GetEncodedClaimUser.
                claimed = VersionCompatible.GetEncodedClaimUser(claimed);
            }

            return claimed;
        }


        /// <summary>
        /// The model group name will contain web name and underscore as a suffix
        /// We are eliminating the suffix (_) to show a user friendly name
        /// </summary>
        /// <param name="GroupName"></param>
        /// <param name="SiteName"></param>
        /// <returns>group name without web URL</returns>
        public static string ExtractGroupName(string GroupName, string SiteName)
        {
            // NewGroupName stays the full name when SiteName does not occur in it.
            string NewGroupName = GroupName;
            
            if (GroupName.Contains(SiteName))
            {
                // Skips the site name plus one separator character after it: "Team Site_Members"
                // with "Team Site" gives pos 0 + 9 + 1 = 10 and returns "Members", and any text
                // before the site name is dropped as well. A name that ends exactly with the site
                // name makes pos exceed its length, and Substring throws.
                int pos = GroupName.IndexOf(SiteName) + SiteName.Length + 1;
                NewGroupName = GroupName.Substring(pos);
            }
            return NewGroupName;
        }
		
		/// <summary>
        /// Synchronizes the object.
        /// </summary>
        /// <param name="trv">The trv.</param>
        /// <param name="nd">The nd.</param>
        /// <returns>True if successful</returns>
        public static bool SynchronizeObject(Traverse trv, PTTreeNode nd)
        {
            string dependentGroupId;
            // trv.ActionData must be the GroupData that SynchronizeSelection prepared; any other
            // type makes the cast null, and the next line throws.
            GroupData modelGroupData = trv.ActionData as GroupData;
            SPMember modelGroupOwner = modelGroupData.owner;
            string modelGroupDefaultUser = modelGroupData.DefaultUser;
            SPGroup modelGroup = modelGroupData.modelGroup;
            string TaskID = trv.taskID;
            SPSite site = modelGroupData.site;
            SPWeb web = modelGroupData.web;
            string modelGroupMgmtId = modelGroupData.GroupMgmtId;
            string assocName = modelGroupData.AssocName;
            // SessionId stays null, so failures in this method go to the trace and the task log
            // but never to Common.LogError.
            string SessionId = null;
            // This is the traverse's shared list; each node that reaches the end successfully
            // appends one GroupData to it.
            List<GroupData> DependentGroupList = trv.DependentGroupList;


            // Bindings with this name are never copied from the model to a dependent group.
            List<string> ExcludePermissionList = new List<string>();
            ExcludePermissionList.Add("Limited Access");
            SPGroup dependentGroup = null;
            // A fresh GroupData is built for this node, and its fields are filled as the steps
            // below succeed.
            GroupData dgd = new GroupData();
            bool bSyncMemberships = false;
            bool bSyncPermissions = false;
            bool isNewGroup = false;
            CPUserValues CPUser = RelaxedS.GetCPUserValues(trv.sCurrentUser, true);

            // Nodes of any other type are ignored, and the method returns false.
            if (nd.type == "WEB" || nd.type == "GROUP")
            {
                xcSecurity.RunWithElevatedPrivileges(
                    delegate
                    {
                        bool allow = true; 

                        // When an existing association is being updated, the node's stored record
                        // decides both whether the current user may touch the node and which sync
                        // flags apply. When inserting, both flags stay false here, and new records
                        // get them set to true further down.
                        if (!modelGroupData.isInserting)
                        {
                            // "-1" means the group is not stored yet, so access stays allowed and
                            // both flags stay false.
                            string groupMgmtId = GetGroupMgmtId(nd.FARMGUID.ToString(), nd.SITEGUID.ToString(), nd.WEBGUID.ToString(), nd.GroupId.ToString());

                            if (groupMgmtId != "-1")
                            { 
                                // A business administrator must administer the node's site
                                // collection or hold member-edit rights on the node's group;
                                // GetGroupDataValues builds that group's data from SharePoint for
                                // the check.
                                if (CPUser.isUserBusinessAdministrator)
                                {
                                    bool isSCAdmin = PermissionsCommon.isUserSCAdmin(nd.SITEGUID.ToString(), trv.sCurrentUser);
                                    GroupData nodeGroupData = GetGroupDataValues(nd);
                                    allow = isSCAdmin || DoesUserHaveMemberEditPerms(nodeGroupData, trv.sCurrentUser);
                                }

                                if (allow)
                                {
                                    DataTable dt = GetGroupData(groupMgmtId);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        // The flags are stored as text, and only "1" counts as on.
                                        bSyncPermissions = (GetRowColValueAsString(dt.Rows[0], COL_SYNCPERMISSIONS) == "1") ? true : false;
                                        bSyncMemberships = (GetRowColValueAsString(dt.Rows[0], COL_SYNCMEMBERSHIPS) == "1") ? true : false;
                                    }
                                }
                            }
                        }
                        
                        // A refused node is skipped without a task detail and without an entry in
                        // the dependent list.
                        if (allow)
                        {
                            dgd.FarmGuid = nd.FARMGUID.ToString();
                            dgd.SiteGuid = nd.SITEGUID.ToString();
                            // WEB nodes carry their web guid as the node guid and GROUP nodes
                            // carry it in WEBGUID.
                            if (nd.type == "WEB")
                            {
                                dgd.WebGuid = nd.guid.ToString();
                            }
                            else
                            {
                                dgd.WebGuid = nd.WEBGUID.ToString();
                            }

                            dgd.WebName = nd.WEBNAME;

                            // "-1" is what gets stored as the group id when no dependent group is
                            // found; UpdateGroupRec falls back to records stored with that id.
                            dependentGroupId = "-1";
                            SPWeb tmpWeb = null;

                            // Any exception from opening the dependent site through adding the
                            // list entry is caught below and logged as a task detail and a
                            // warning, and the node is skipped.
                            try
                            {
                                // Open the dependent site.

                                using (SPSite dependentSite = new SPSite(nd.SITEGUID))
                                {
                                    if (dependentSite != null)
                                    {
                                        using (SPWeb dependentWeb = dependentSite.OpenWeb(nd.WEBGUID))
                                        {
                                            // A web that inherits its permissions is left alone:
                                            // only a task detail is written, and nothing is added
                                            // to the dependent list.
                                            if (dependentWeb != null && !dependentWeb.HasUniqueRoleAssignments)
                                            {
                                                OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentWeb, xcAdminResources.GrpMgr_InheritedSitePerm, false);
                                            }
                                            else if (dependentWeb != null)
                                            {
                                                //  Pre-reconcile with the permissions included

                                                bool preCheck = false;
                                                // The model group's permission levels on its parent
                                                // web are split into custom levels (role type None)
                                                // and standard ones, and handed to the pre-check
                                                // along with both webs.
                                                PermDTListsAndGroups permList = new PermDTListsAndGroups();
                                                SPWeb masterWeb = modelGroup.ParentWeb;
                                                if (masterWeb != null)
                                                {
                                                    foreach (SPRoleAssignment masterRole in masterWeb.RoleAssignments)
                                                    {
                                                        // Only assignments whose member is a group with the
                                                        // model group's ID contribute levels.
                                                        if (masterRole.Member is SPGroup && ((SPGroup)masterRole.Member).ID == modelGroup.ID)
                                                        {
                                                            foreach (SPRoleDefinition rd in masterRole.RoleDefinitionBindings)
                                                            {
                                                                if (rd.Type == SPRoleType.None)
                                                                {
                                                                    permList.customPermissionLevels.Add(rd.Name);
                                                                }
                                                                else
                                                                {
                                                                    permList.standardPermissionLevels.Add(rd.Name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                try
                                                {
                                                    // A pre-check that throws is logged through the
                                                    // traverse timing switch and treated as failed,
                                                    // which leads to the no-activity task detail further
                                                    // down.
                                                    preCheck = PermissionsCommon.PreCheckPermissionsWithCopy(trv, modelGroup.ParentWeb, dependentWeb,  permList, true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LoggingUtil.WriteTrace(TraceLevel.Error, " Exception while reconciling permissions with the dependent site: \n" + ex.ToString(), Traverse.TraverseTimingSwitch, LoggingUtil.ERROR_LOGGING_OPTION.DatabaseAlso_SpecialCaseTraverse);

                                                }

                                                if (preCheck)
                                                {
                                                    // tmpWeb lets the outer catch name this web as the
                                                    // object of the failure detail.
                                                    tmpWeb = dependentWeb;

                                                    // Set AllowUnsafeUpdates.

                                                    dependentWeb.AllowUnsafeUpdates = true;

                                                    // Get the group in the dependent site (got to have it to add people).

                                                    try
                                                    {
                                                        // Try using the GroupId from group management first
                                                        if (nd.type == "GROUP")
                                                        {
                                                            // For a GROUP node the stored group id is tried
                                                            // first and the node's name second; each failed
                                                            // lookup throws and is caught, leaving
                                                            // dependentGroup null.
                                                            try
                                                            {
                                                                dependentGroup = dependentWeb.SiteGroups.GetByID(nd.GroupId);
                                                            }
                                                            catch
                                                            {
                                                                // Fallback to using the group name
                                                                try
                                                                {
                                                                    dependentGroup = dependentWeb.SiteGroups[nd.name];
                                                                }
                                                                catch
                                                                {
                                                                    // this is an unexpected case - masked below
                                                                }
                                                            }
                                                        }

                                                        // WEB nodes, and GROUP nodes whose group was not
                                                        // found, look for a group named after the model.
                                                        // When the model's name contains its web's name,
                                                        // that part is replaced by this web's title: "Team
                                                        // Site Members" on "Team Site" reduces to "Members"
                                                        // and becomes "Project Members" on a web titled
                                                        // "Project".
                                                        if (dependentGroup == null)
                                                        {
                                                            string groupName = modelGroupData.GroupName;
                                                            if (modelGroupData.GroupName.Contains(modelGroupData.WebName))
                                                            {
                                                                // remove the begin with
                                                                string newGroupName = GroupMgmtSupport.ExtractGroupName(modelGroupData.GroupName, modelGroupData.WebName);
                                                                // insert the desired web name
                                                                groupName = dependentWeb.Title + " " + newGroupName;
                                                            }
                                                            // The SiteGroups indexer throws when no group has
                                                            // that name; the catch below turns that into a null
                                                            // dependentGroup.
                                                            dependentGroup = dependentWeb.SiteGroups[groupName];
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        dependentGroup = null;
                                                    }

                                                    // A missing group is created only when an existing
                                                    // association is being updated; during insertion a
                                                    // missing group simply leaves dependentGroup null.
                                                    if (dependentGroup == null && !modelGroupData.isInserting)
                                                    {	// Disable digests
                                                        // DisableWebAppDigest returns the previous digest
                                                        // setting, which RestoreWAPDigest puts back after
                                                        // the group has been created.
                                                        bool DigestEnabled = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(dependentSite);

                                                        string groupName = modelGroupData.GroupName;
                                                        if (modelGroupData.GroupName.Contains(modelGroupData.WebName))
                                                        {
                                                            // remove the begin with
                                                            string newGroupName = GroupMgmtSupport.ExtractGroupName(modelGroupData.GroupName, modelGroupData.WebName);

                                                            // insert the desired web name
                                                            groupName = dependentWeb.Title + " " + newGroupName;
                                                        }
                                                        // The new group gets the model's description, owner
                                                        // and default user, and its name is derived the same
                                                        // way as in the lookup above.
                                                        SPAccess.createGroup(dependentWeb, groupName, SPRoleType.None, modelGroupData.GroupDescription, modelGroupOwner, modelGroupDefaultUser);
                                                        OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentWeb, string.Format(xcAdminResources.GrpMgr_GroupAdded, groupName), false, trv, SPAuditEventType.WebGroupCreated);

                                                        // write changes to server
                                                        System.Threading.Thread.Sleep(Common.GetCacheDuration());
                                                        Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(dependentSite, DigestEnabled);
                                                        // A newly created group skips membership and
                                                        // permission syncing and is not added to the
                                                        // dependent list in this pass; the method then
                                                        // returns true.
                                                        isNewGroup = true;
                                                    }

                                                    else if (bSyncMemberships == true)
                                                    {
                                                        // Membership sync runs only for an existing group
                                                        // whose stored record has the membership flag on.
                                                        // Every model user missing from the dependent group
                                                        // is added with the model user's email, display name
                                                        // and notes.
                                                        foreach (SPUser user in modelGroup.Users)
                                                        {
                                                            // Login names are normalized for the dependent web's
                                                            // claims mode, so lookups and adds use the form that
                                                            // web expects.
                                                            string userName = NormalizeUserForTargetSite(dependentWeb, user);

                                                            // missing the user, or has a bad user
                                                            SPUser tempUser = null;
                                                            try
                                                            {
                                                                // The Users indexer throws for a name that is not
                                                                // present; the empty catch lets finally treat that
                                                                // as missing and add the user.
                                                                tempUser = dependentGroup.Users[userName];
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }
                                                            finally
                                                            {
                                                                if (tempUser == null)
                                                                {
                                                                    dependentGroup.AddUser(userName, user.Email, user.Name, user.Notes);
                                                                    OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentWeb, string.Format(xcAdminResources.GrpMgr_UserAdded, userName, dependentGroup.Name) + ".", false, trv, Microsoft.SharePoint.SPAuditEventType.WebGroupMemberAdded);
                                                                }
                                                            }
                                                        }

                                                        // Remove Members that don't exist in the model.
                                                        List<SPUser> modelGroupRemovedUsers = new List<SPUser>();

                                                        // Users are first collected and then removed in a
                                                        // separate loop, because removing from
                                                        // dependentGroup.Users while enumerating it would
                                                        // change the collection being iterated.
                                                        foreach (SPUser user in dependentGroup.Users)
                                                        {
                                                            // Here the name is normalized for the model's web,
                                                            // because the lookup is made in the model group.
                                                            string userName = NormalizeUserForTargetSite(web, user);
                                                            SPUser tempUser = null;
                                                            try
                                                            {
                                                                tempUser = modelGroup.Users[userName];
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }
                                                            finally
                                                            {
                                                                if (tempUser == null)
                                                                {
                                                                    modelGroupRemovedUsers.Add(user);
                                                                }
                                                            }
                                                        }

                                                        foreach (SPUser user in modelGroupRemovedUsers)
                                                        {
                                                            dependentGroup.RemoveUser(user);
                                                            OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentWeb, string.Format(xcAdminResources.GrpMgr_UserRemoved, user.Name, dependentGroup.Name) + ".", false, trv, Microsoft.SharePoint.SPAuditEventType.WebGroupMemberDeleted);
                                                        }
                                                    }

                                                    // The rest runs for existing groups, including the
                                                    // inserting case where dependentGroup may still be
                                                    // null.
                                                    if (!isNewGroup)
                                                    {

                                                        if (dependentGroup != null)
                                                        {
                                                            // When no group was found, the stored id stays "-1".
                                                            dependentGroupId = dependentGroup.ID.ToString();
                                                        }

                                                        // Permission sync first empties the bindings of this
                                                        // group's assignments that belong directly to the
                                                        // dependent web, then gives the group a new
                                                        // assignment with the model's levels.
                                                        if (bSyncPermissions == true)
                                                        {
                                                            List<SPRoleAssignment> removeRoles = dependentWeb.RoleAssignments.Cast<SPRoleAssignment>().Where(ras => ras.Parent == dependentWeb && (ras.Member is SPGroup && ((SPGroup)ras.Member).ID == dependentGroup.ID)).ToList();
                                                            if (removeRoles != null)
                                                            {
                                                                foreach (SPRoleAssignment ra in removeRoles)
                                                                {
                                                                    // Bindings are removed and the assignment is
                                                                    // updated, which keeps the assignment but leaves it
                                                                    // with no permission levels until the copy below.
                                                                    ra.RoleDefinitionBindings.RemoveAll();
                                                                    ra.Update();
                                                                }
                                                            }
                                                            try
                                                            {
                                                                // The model's assignment is read on the model's web;
                                                                // any exception here is swallowed, and the bindings
                                                                // removed above stay removed.
                                                                SPRoleAssignment modelGroupRoleAssignment = web.RoleAssignments.GetAssignmentByPrincipal(modelGroup);
                                                                if (modelGroupRoleAssignment != null)
                                                                {
                                                                    SPRoleAssignment newDependentRoleAssignment = new SPRoleAssignment(dependentGroup);
                                                                    foreach (SPRoleDefinition rd in modelGroupRoleAssignment.RoleDefinitionBindings)
                                                                    {
                                                                        // Each model level is matched on the dependent web
                                                                        // by type and name; a level that has no match, or
                                                                        // that is the excluded "Limited Access" level, is
                                                                        // skipped.
                                                                        SPRoleDefinition tempRoleDefinition = SPAccess.PermissionExists(dependentWeb, rd.Type, rd.Name, trv, dependentWeb);
                                                                        if (tempRoleDefinition != null && !ExcludePermissionList.Contains(tempRoleDefinition.Name))
                                                                        {
                                                                            newDependentRoleAssignment.RoleDefinitionBindings.Add(tempRoleDefinition);
                                                                        }
                                                                    }
                                                                    // The assignment is added only when at least one
                                                                    // level matched.
                                                                    if (newDependentRoleAssignment.RoleDefinitionBindings.Count > 0)
                                                                    {
                                                                        dependentWeb.RoleAssignments.Add(newDependentRoleAssignment);
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }
                                                        }

                                                        // For an existing association, the group's view,
                                                        // join/leave and edit-membership settings are copied
                                                        // from the model and saved, and the group's current
                                                        // name and description are recorded in upper case.
                                                        if (!modelGroupData.isInserting)
                                                        {
                                                            dependentGroup.OnlyAllowMembersViewMembership = modelGroup.OnlyAllowMembersViewMembership;
                                                            dependentGroup.RequestToJoinLeaveEmailSetting = modelGroup.RequestToJoinLeaveEmailSetting;
                                                            dependentGroup.AllowMembersEditMembership = modelGroup.AllowMembersEditMembership;

                                                            dependentGroup.AllowRequestToJoinLeave = modelGroup.AllowRequestToJoinLeave;
                                                            dependentGroup.AutoAcceptRequestToJoinLeave = modelGroup.AutoAcceptRequestToJoinLeave;

                                                            dependentGroup.Update();
                                                            dependentWeb.Update();
                                                            OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentGroup, string.Format(xcAdminResources.GrpMgr_GroupSynchronized, dependentGroup.Name), false);

                                                            // PrepareStrParam trims and upper-cases, so "
                                                            // Project Members" is stored as "PROJECT MEMBERS".
                                                            dgd.GroupName = PrepareStrParam(dependentGroup.Name);
                                                            dgd.GroupDescription = PrepareStrParam(dependentGroup.Description);

                                                        }
                                                        else
                                                        {
                                                            // When inserting, the found group's name and
                                                            // description are recorded; with no group, the
                                                            // model's description and a name derived from this
                                                            // web's title are used, as in the lookup above.
                                                            string groupName = (dependentGroup != null) ? dependentGroup.Name : modelGroupData.GroupName;
                                                            string groupDescription = (dependentGroup != null) ? dependentGroup.Description : modelGroupData.GroupDescription;

                                                            if (dependentGroup == null && modelGroupData.GroupName.Contains(modelGroupData.WebName))
                                                            {
                                                                // remove the begin with
                                                                string newGroupName = GroupMgmtSupport.ExtractGroupName(modelGroupData.GroupName, modelGroupData.WebName);

                                                                // insert the desired web name
                                                                groupName = dependentWeb.Title + " " + newGroupName;
                                                            }

                                                            dgd.GroupName = PrepareStrParam(groupName);
                                                            dgd.GroupDescription = PrepareStrParam(groupDescription);

                                                        }
                                                        // AllowUnsafeUpdates, switched on before the writes
                                                        // to this web, is turned back off here.
                                                        dependentWeb.AllowUnsafeUpdates = false;
                                                        dgd.GroupId = dependentGroupId;
                                                        // The record takes the web's display name and URL
                                                        // from the live web rather than from the node.
                                                        dgd.WebName = Common.GetDisplayName(dependentWeb, false);
                                                        dgd.WebUrl = dependentWeb.Url;
                                                        // The permission text and user count come from the
                                                        // model's record, not from the dependent group.
                                                        dgd.PermissionInfo = PrepareStrParam(modelGroupData.PermissionInfo);

                                                        dgd.UserNum = PrepareStrParam(modelGroupData.UserNum);


                                                        if (!modelGroupData.isInserting)
                                                        {
                                                            // if User renamed a site, then update list
                                                            if ((dgd.GroupName.ToUpper() != nd.name.ToUpper()) || (dgd.GroupId != nd.GroupId.ToString()))
                                                            {
                                                                dgd.FarmGuid = nd.FARMGUID.ToString();
                                                                dgd.WebGuid = nd.WEBGUID.ToString();
                                                                dgd.SiteGuid = nd.SITEGUID.ToString();
                                                            }
                                                        }

                                                        // Newly inserted records get both sync flags on;
                                                        // updated records keep the flags read from their
                                                        // stored record.
                                                        if (modelGroupData.isInserting)
                                                        {
                                                            dgd.SyncMemberships = true;
                                                            dgd.SyncPermissions = true;
                                                        }
                                                        else
                                                        {
                                                            dgd.SyncMemberships = bSyncMemberships;
                                                            dgd.SyncPermissions = bSyncPermissions;
                                                        }
                                                        // The entry joins the traverse's shared list, which
                                                        // SynchronizeSelection filters and writes after the
                                                        // traverse.
                                                        DependentGroupList.Add(dgd);

                                                    }

                                                }
                                                else
                                                {
                                                    // A failed pre-check writes a task detail for this
                                                    // web and adds nothing to the list.
                                                    OperationBase.TaskWriter.WriteTaskDetail(TaskID, trv.DBManager, dependentWeb, xcAdminResources.GrpMgr_NoDependentGroupActivity, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Sync failure - log the error and return a warning
                                ProcessTaskDetail("AdoptDependentSelection: " + string.Format(xcAdminResources.GrpMgr_GroupSyncFailed, nd.name) + " - " + ex.Message, SessionId, TaskID, trv, (tmpWeb ?? web), ex);

                                if (tmpWeb != null)
                                {
                                    tmpWeb.Dispose();
                                }
                            }
                        }
                    });
            }

            // True only when this call created a new dependent group.
            return isNewGroup;
        }
		
		/// <summary>
        /// Inserts the task info within the group management task file.
        /// </summary>
        /// <param name="assocName">Name of the assoc.</param>
        /// <param name="isInserting">if set to <c>true</c> [inserting].</param>
        /// <param name="TaskID">The task ID.</param>
        /// <param name="sCurrentUser">The s current user.</param>
        /// <param name="trv">The trv.</param>
        private static void InsertTaskInfo(string assocName, bool isInserting, string TaskID, string sCurrentUser, Traverse trv)
        {
            // Builds the one-row TopInfo table that ProtoActions.SetTaskInfo stores for the task;
            // its columns depend on whether the traverse ran as DELETEGROUPS.
            DataTable infoTable = new DataTable("TopInfo");

            string[] cols;
            string sAction = "SynchronizeGroups";
            // Delete runs record only the operation name; any other code records the association
            // name and whether groups were being inserted.
            if (trv.sGOperationCode == "DELETEGROUPS")
            {
                cols = new string[] { "Operation" };
            }
            else
            {
                cols = new string[] { "AssociationName", "CreateNewGroupIfNecessary" };
            }
            galsaRio.Reports.ReportsCommon.createColumns(cols, infoTable);
            DataRow dr = infoTable.NewRow();
            if (trv.sGOperationCode == "DELETEGROUPS")
            {
                dr["Operation"] = "DeleteGroup";
                sAction = "DeleteGroup";
            }
            else
            {
                dr["AssociationName"] = assocName;
                // Stored through bool.ToString, so the value is "True" or "False".
                dr["CreateNewGroupIfNecessary"] = isInserting.ToString();
            }
            ProtoActions.SetTaskInfo(TaskID, sCurrentUser, infoTable, dr, sAction, trv);
        }

        /// <summary>
        /// Gets the web URL from it's GUID
        /// </summary>
        /// <param name="siteCollGuid"></param>
        /// <param name="webGuid"></param>
        /// <returns></returns>
        private static string GetWebUrl(Guid siteCollGuid, Guid webGuid)
        {
            // Returns an empty string when the web's URL is empty; failures while opening the site
            // or web are not caught here.
            string ret = string.Empty;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(siteCollGuid))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb(webGuid))
                        {
                            if (web != null)
                            {
                                ret = string.IsNullOrEmpty(web.Url) ? string.Empty : web.Url;
                            }
                        }
                    }
                }
            });
            return ret;
        }

        /// <summary>
        /// Returns group id from name
        /// </summary>
        /// <param name="siteCollGuid"></param>
        /// <param name="webGuid"></param>
        /// <returns></returns>
        public static SPGroup GetSPGroupByName(Guid siteCollGuid, Guid webGuid, string groupName)
        {
            // Looks the name up in web.Groups, the groups of that web, rather than in the site
            // collection's SiteGroups; a missing name throws inside and leaves the result null.
            SPGroup ret = null;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(siteCollGuid))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb(webGuid))
                        {
                            if (web != null)
                            {
                                try
                                {
                                    ret = web.Groups[groupName];
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            });
            return ret;
        }

        /// <summary>
        /// Gets SPGroup Object by Group ID
        /// </summary>
        /// <param name="siteCollGuid"></param>
        /// <param name="webGuid"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public static SPGroup GetSPGroupById(Guid siteCollGuid, Guid webGuid, string groupId)
        {
            SPGroup ret = null;
            int GroupId = -1;
            // A non-numeric id returns null without opening the site; a missing id makes GetByID
            // throw, which is swallowed and also gives null.
            if (int.TryParse(groupId, out GroupId))
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (SPSite site = new SPSite(siteCollGuid))
                    {
                        if (site != null)
                        {
                            using (SPWeb web = site.OpenWeb(webGuid))
                            {
                                if (web != null)
                                {
                                    try
                                    {
                                        ret = web.SiteGroups.GetByID(GroupId);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// Builds a GroupData for every group in the node's web.Groups, reading description and
        /// permission text from the web and the member count from each group.
        /// </summary>
        public static List<GroupData> GetSiteGroupDataValues(PTTreeNode nd)
        {
            string GroupName = null;

            List<GroupData> gd = new List<GroupData>();
            List<int> itemIds = new List<int>();

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(nd.SITEGUID))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb(nd.WEBGUID))
                        {
                            if (web != null)
                            {
                                try
                                {
                                    // Any exception while reading stops the loop and is swallowed,
                                    // so the caller gets the groups gathered up to that point.
                                    foreach (SPGroup g in web.Groups)
                                    {
                                        GroupName = null;
                                        GroupData d = new GroupData();
                                        d.FarmGuid = nd.FARMGUID.ToString();
                                        d.SiteGuid = site.ID.ToString();
                                        d.WebGuid = web.ID.ToString();
                                        d.GroupId = g.ID.ToString();
                                        GroupName = g.Name;
                                        // A bracketed suffix is cut from the display name, so
                                        // "Members [old]" becomes "Members"; a name that starts
                                        // with "[" is kept whole because the index must be above
                                        // 0.
                                        if (GroupName.IndexOf("[") > 0)
                                        {
                                            GroupName = GroupName.Substring(0, GroupName.IndexOf("[")).Trim();
                                        }
                                        d.GroupName = GroupName;
                                        d.WebName = web.Title;
                                        d.WebUrl = string.IsNullOrEmpty(web.Url) ? string.Empty : web.Url;

                                        // The full name, not the trimmed one, is used to match
                                        // role assignments.
                                        Dictionary<string, string> result = GetGroupProperties(web, g.ID, g.Name);

                                        d.GroupDescription = string.Empty;
                                        if (result.ContainsKey("GroupDescription"))
                                        {
                                            d.GroupDescription = result["GroupDescription"].ToString();
                                        }
                                        d.PermissionInfo = string.Empty;
                                        if (result.ContainsKey("PermissionInfo"))
                                        {
                                            d.PermissionInfo = result["PermissionInfo"].ToString();
                                        }

                                        // UserNum holds the group's direct member count as text.
                                        d.UserNum = g.Users.Count.ToString();
                                        gd.Add(d);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            });
            return gd;
        }





        /// <summary>
        /// Returns the GroupData for a tree node
        /// </summary>
        /// <param name="nd">The node.</param>
        /// <returns></returns>
        public static GroupData GetGroupDataValues(PTTreeNode nd)
        {
            // Builds a GroupData for a GROUP node from the node's ids, the web's live URL and the
            // group's current properties.
            string GroupName = null;

            GroupData d = new GroupData();
            d.FarmGuid = nd.FARMGUID.ToString();
            d.SiteGuid = nd.SITEGUID.ToString();
            d.WebGuid = nd.WEBGUID.ToString();
            d.GroupId = nd.GroupId.ToString();

            GroupName = nd.name;
            if (GroupName.IndexOf("[") > 0)
            {
                GroupName = GroupName.Substring(0, GroupName.IndexOf("[")).Trim();
            }
            d.GroupName = GroupName;
            d.WebName = nd.WEBNAME;
            d.WebUrl = GetWebUrl(nd.SITEGUID, nd.WEBGUID);

            // Properties are looked up by the trimmed name, so when no group of the web has
            // exactly that name, the description, permission text and user count all come back
            // empty.
            Dictionary<string, string> result = GetNewModelGroupProperties(nd.SITEGUID, nd.WEBGUID, d.GroupName);

            d.GroupDescription = string.Empty;
            if (result.ContainsKey("GroupDescription"))
            {
                d.GroupDescription = result["GroupDescription"].ToString();
            }

            d.PermissionInfo = string.Empty;
            if (result.ContainsKey("PermissionInfo"))
            {
                d.PermissionInfo = result["PermissionInfo"].ToString();
            }

            d.UserNum = string.Empty;
            if (result.ContainsKey("UserNum"))
            {
                d.UserNum = result["UserNum"].ToString();
            }

            return d;
        }

        /// <summary>
        /// Fills d from the GROUP nodes of the selection and overwrites it for each one, so with
        /// several GROUP nodes the last one wins, and with none d is left cleared.
        /// </summary>
        public static void GetNewModelGroupParams(List<PTTreeNode> selection, GroupData d)
        {
            string GroupName = null;
            d.Clear();

            // datarow is null, search results then possible
            foreach (PTTreeNode nd in selection)
            {
                if (nd.type == "GROUP")
                {
                    d.FarmGuid = nd.FARMGUID.ToString();
                    d.SiteGuid = nd.SITEGUID.ToString();
                    d.WebGuid = nd.WEBGUID.ToString();
                    d.GroupId = nd.GroupId.ToString();

                    GroupName = nd.name;
                    if (GroupName.IndexOf("[") > 0)
                    {
                        GroupName = GroupName.Substring(0, GroupName.IndexOf("[")).Trim();
                    }
                    d.GroupName = GroupName;
                    d.WebName = nd.WEBNAME;
                    d.WebUrl = GetWebUrl(nd.SITEGUID, nd.WEBGUID);

                    Dictionary<string, string> result = GetNewModelGroupProperties(nd.SITEGUID, nd.WEBGUID, d.GroupName);

                    d.GroupDescription = string.Empty;
                    if (result.ContainsKey("GroupDescription"))
                    {
                        d.GroupDescription = result["GroupDescription"].ToString();
                    }
                    d.PermissionInfo = string.Empty;
                    if (result.ContainsKey("PermissionInfo"))
                    {
                        d.PermissionInfo = result["PermissionInfo"].ToString();
                    }

                    d.UserNum = string.Empty;
                    if (result.ContainsKey("UserNum"))
                    {
                        d.UserNum = result["UserNum"].ToString();
                    }
                }
            }
        }



         /// <summary>
         /// Always returns the keys GroupDescription, PermissionInfo and UserNum, each empty when
         /// the web has no group with the given name.
         /// </summary>
         public static Dictionary<string, string> GetNewModelGroupProperties(Guid siteCollGuid, Guid webGuid, string groupName)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            string sGroupDescription = string.Empty;
            string sPermissionInfo = string.Empty;
            string sUserNum = string.Empty;
            SPGroup newModelGroup = null;

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(siteCollGuid))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb(webGuid))
                        {
                            if (web != null)
                            {
                                try
                                {
                                    // The web.Groups indexer throws for an unknown name; the
                                    // exception is swallowed and newModelGroup stays null.
                                    newModelGroup = web.Groups[groupName];
                                }
                                catch
                                {
                                }
                                if (newModelGroup != null)
                                {
                                    // An exception from GetGroupProperties, such as one from a
                                    // missing user information item, is not caught here and leaves
                                    // the elevated block.
                                    Dictionary<string, string> result = GetGroupProperties(web, newModelGroup.ID, newModelGroup.Name);
                                    sUserNum = newModelGroup.Users.Count.ToString();
                                    if (result.ContainsKey("GroupDescription"))
                                    {
                                        sGroupDescription = result["GroupDescription"].ToString();
                                    }
                                    if (result.ContainsKey("PermissionInfo"))
                                    {
                                        sPermissionInfo = result["PermissionInfo"].ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            });
            ret.Add("GroupDescription", sGroupDescription);
            ret.Add("PermissionInfo", sPermissionInfo);
            ret.Add("UserNum", sUserNum);
            return ret;
        }

        /// <summary>
        /// Gets the description and permissions of a group.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="GroupId">The GroupId.</param>
        /// <param name="GroupName">The GroupName.</param>
        /// <returns></returns>
        private static Dictionary<string, string> GetGroupProperties(SPWeb web, int GroupId, string GroupName)
        {
            // Reads a group's description and its permission levels on the given web.
            Dictionary<string, string> ret = new Dictionary<string, string>();

            String GroupDescription = string.Empty;
            String PermissionInfo = string.Empty;

            // Group descriptions are kept in the Notes field of the site's user information list,
            // whose item id equals the group id.
            SPFieldMultiLineText fieldObj = (SPFieldMultiLineText)web.SiteUserInfoList.Fields[SPBuiltInFieldId.Notes];
            // GetItemById throws when no item has that id; HTML tags are stripped from the note
            // text in the next step.
            GroupDescription = (String)web.SiteUserInfoList.GetItemById(GroupId)[fieldObj.InternalName];
            GroupDescription = Common.RemoveHTMLTags(GroupDescription);

            SPRoleAssignmentCollection rac = web.RoleAssignments;
            PermissionInfo = string.Empty;

            // Only the first assignment whose member is a group with exactly this name is read,
            // and its level names are joined with "; ", for example "Read; Contribute".
            foreach (SPRoleAssignment r in rac)
            {
                if (r.Member is SPGroup && ((SPGroup)r.Member).Name == GroupName)
                {
                    foreach (SPRoleDefinition role in r.RoleDefinitionBindings)
                    {
                        if (PermissionInfo.Trim().Length > 0)
                        {
                            PermissionInfo += "; ";
                        }
                        PermissionInfo += role.Name;
                    }
                    break;
                }
            }

            ret.Add("GroupDescription", GroupDescription);
            ret.Add("PermissionInfo", PermissionInfo);

            return ret;
        }


        /// <summary>
        /// Determines if the user has permissions to edit group membership.
        /// </summary>
        /// <param name="g">The group data.</param>
        /// <param name="UserName">Name of user to check.</param>
        /// <returns>True if user has permissions</returns>
        public static bool DoesUserHaveMemberEditPerms(GroupData g, string UserName)
        {
            // Both guids must be valid text, or the constructors throw before any lookup.
            Guid siteGuid = new Guid(g.SiteGuid);
            Guid webGuid = new Guid(g.WebGuid);

            // A group that cannot be found grants access, so callers treat a missing group as
            // editable.
            SPGroup dependentGroup = GetSPGroupById(siteGuid, webGuid, g.GroupId);
            // No group found
            if (dependentGroup == null)
            {
                return true;
            }

            bool retVal = false;

            // The de-claimed form of the name is used for Active Directory membership checks,
            // while login comparisons use the name as given.
            string searchName = CoreSPCompatible.DeClaimName(UserName);

            // When the owner is a group, the user qualifies if any of its direct users has the
            // same login or is a domain group the user belongs to.
            if (dependentGroup.Owner is SPGroup)
            {
                foreach (SPUser user in ((SPGroup)dependentGroup.Owner).Users)
                {
                    if (user.IsDomainGroup)
                    {
                        if (ActDirGroupUser.IsUserInADGroup(user.Name, searchName))
                        {
                            retVal = true;
                            break;
                        }
                    }
                    else
                    {
                        if (VersionCompatible.AreUsersEqual(user.LoginName, UserName))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }

            // Members qualify only when the group lets members edit membership; each member is
            // compared by login first and then, for domain groups, by directory membership.
            if (!retVal && dependentGroup.AllowMembersEditMembership)
            {
                foreach (SPUser user in dependentGroup.Users)
                {
                    if (VersionCompatible.AreUsersEqual(user.LoginName, UserName))
                    {
                        retVal = true;
                        break;
                    }
                    if (user.IsDomainGroup)
                    {
                        if (ActDirGroupUser.IsUserInADGroup(user.Name, searchName))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }

            // Finally, a single-user owner qualifies when its login matches.
            if (!retVal && dependentGroup.Owner is SPUser && VersionCompatible.AreUsersEqual(((SPUser)dependentGroup.Owner).LoginName, UserName))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Finds an existing association.
        /// </summary>
        /// <param name="sFarmGuid">The s farm GUID.</param>
        /// <param name="sSiteGuid">The s site GUID.</param>
        /// <param name="sWebGuid">The s web GUID.</param>
        /// <param name="sGroupId">The s group ID.</param>
        /// <param name="dt">The datatable.  Can be null.</param>
        /// <returns>True if an association exists.</returns>
        public static bool IsExistingAssociation(string sFarmGuid, string sSiteGuid, string sWebGuid, string sGroupId, DataTable dt)
        {
            // Looks for a stored association record that matches all four of farm, site, web and
            // group id.
            bool retVal = false;
            Guid farmGuid;
            Guid siteGuid;
            Guid webGuid;
            int groupId = -1;
            DataTable checkTable = null;

            Guid compareFarmGuid = new Guid(sFarmGuid);
            Guid compareSiteGuid = new Guid(sSiteGuid);
            Guid compareWebGuid = new Guid(sWebGuid);
            // int.TryParse always assigns its out argument, so a non-numeric sGroupId compares as
            // 0, and a non-numeric stored id is read as 0 as well.
            int compareGroupId = -2;
            int.TryParse(sGroupId, out compareGroupId);

            if (dt != null)
            {
                checkTable = dt;
            }
            else
            {
                // Without a table, the current farm's associations are queried.
                checkTable = GetAllAssociations();
            }

            if (checkTable != null && checkTable.Rows.Count > 0)
            {
                foreach (DataRow dr in checkTable.Rows)
                {
                    // A malformed stored guid throws and ends the search.
                    farmGuid = new Guid(GetRowColValueAsString(dr, GroupMgmtSupport.COL_FARMGUID_NAME));
                    siteGuid = new Guid(GetRowColValueAsString(dr, GroupMgmtSupport.COL_SITEGUID_NAME));
                    webGuid = new Guid(GetRowColValueAsString(dr, GroupMgmtSupport.COL_WEBGUID_NAME));
                    int.TryParse(GetRowColValueAsString(dr, GroupMgmtSupport.COL_GROUPID_NAME), out groupId);

                    if (compareFarmGuid == farmGuid && compareSiteGuid == siteGuid && compareWebGuid == webGuid && compareGroupId == groupId)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }
		
		/// <summary>
        /// Determines if group exists.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <param name="name">The name.</param>
        /// <returns>True if the group exists</returns>
        public static bool GroupExists(SPGroupCollection groups, string name)
        {
            // A name that is empty or longer than the stored column allows returns false, as does
            // a null or empty collection, without querying SharePoint.
            if (string.IsNullOrEmpty(name) || name.Length > COL_GROUPNAME_MAXLEN || groups == null || groups.Count == 0)
            {
                return false;
            }
            return groups.GetCollection(new string[] { name }).Count > 0;
        }

        /// <summary>
        /// Determines if group exists.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <param name="id">The id.</param>
        /// <returns>True if the group exists</returns>
        public static bool GroupExists(SPGroupCollection groups, int id)
        {
            // Negative ids and null or empty collections return false without querying SharePoint.
            if (id < 0 || groups == null || groups.Count == 0)
            {
                return false;
            }
            return groups.GetCollection(new int[] { id }).Count > 0;
        }

        /// <summary>
        /// Actual *write* of data to the database table with group data.
        /// </summary>
        /// <param name="dbman">Dbmenager.</param>
        /// <param name="modelGroupMgmtId">The model's group management ID.</param>
        /// <param name="d">The group data.</param>
        /// <returns></returns>
        private static bool InsertGroupRec(WebDataManager dbman, string modelGroupMgmtId, GroupData d)
        {
            // Writes one group record; an empty modelGroupMgmtId marks the record as a model, and
            // any other value marks it as a member of that model.
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = null;
            bool isInserting = string.IsNullOrEmpty(modelGroupMgmtId);
            try
            {
                // A caller's manager is used as is, so the insert joins its open connection and
                // transaction; without one, a manager is created, opened and closed here.
                if (dbman == null)
                {
                    dbm = new WebDataManager();
                }
                else
                {
                    dbm = dbman;
                }

                dict.Add("@FARMGUID", d.FarmGuid);
                dict.Add("@SITEGUID", d.SiteGuid);
                dict.Add("@WEBGUID", d.WebGuid);
                dict.Add("@GROUPID", d.GroupId);

                // Model records get a marker string instead of a model id; it is the same marker
                // this file passes wherever a value is absent.
                string value = isInserting ? "@@NULL@@" : modelGroupMgmtId;
                dict.Add("@MODELGROUPMGMTID", value);

                dict.Add("@SYNCPERMISSIONS", (d.SyncPermissions ? "1" : "0"));
                dict.Add("@SYNCMEMBERSHIPS", (d.SyncMemberships ? "1" : "0"));

                // Text fields are trimmed, cut to their column length, trimmed again and have each
                // single quote doubled: a 300-character name keeps its first 255 characters, and
                // "Owner's Team" becomes "Owner''s Team".
                value = string.IsNullOrEmpty(d.GroupName) ? string.Empty : d.GroupName.Trim();
                if (value.Length > COL_GROUPNAME_MAXLEN)
                {
                    value = value.Substring(0, COL_GROUPNAME_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@GROUPNAME", value);

                value = string.IsNullOrEmpty(d.GroupDescription) ? string.Empty : d.GroupDescription.Trim();
                if (value.Length > COL_GROUPDESCRIPTION_MAXLEN)
                {
                    value = value.Substring(0, COL_GROUPDESCRIPTION_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");

                dict.Add("@GROUPDESCRIPTION", value);

                // A model record takes its association name from its group name; member records
                // get the marker instead.
                if (isInserting)
                {
                    value = string.IsNullOrEmpty(d.GroupName) ? string.Empty : d.GroupName.Trim();
                    if (value.Length > COL_ASSOCNAME_MAXLEN)
                    {
                        value = value.Substring(0, COL_ASSOCNAME_MAXLEN).Trim();
                    }
                    value = value.Replace("'", "''");
                }
                else
                {
                    value = "@@NULL@@";
                }
                dict.Add("@ASSOCNAME", value);

                value = string.IsNullOrEmpty(d.WebName) ? string.Empty : d.WebName.Trim();
                if (value.Length > COL_WEBNAME_MAXLEN)
                {
                    value = value.Substring(0, COL_WEBNAME_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@WEBNAME", value);

                value = string.IsNullOrEmpty(d.WebUrl) ? string.Empty : d.WebUrl.Trim();
                if (value.Length > COL_WEBURL_MAXLEN)
                {
                    value = value.Substring(0, COL_WEBURL_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@WEBURL", value);

                // Empty permission text also becomes the marker rather than an empty string.
                if (string.IsNullOrEmpty(d.PermissionInfo))
                {
                    value = "@@NULL@@";
                }
                else
                {
                    value = d.PermissionInfo.Trim();
                    if (value.Length > COL_PERMISSIONINFO_MAXLEN)
                    {
                        value = value.Substring(0, COL_PERMISSIONINFO_MAXLEN).Trim();
                    }
                    value = value.Replace("'", "''");
                }
                dict.Add("@PERMISSIONINFO", value);

                value = string.IsNullOrEmpty(d.UserNum) ? "@@NULL@@" : d.UserNum;
                dict.Add("@USERNUM", value);

                // Member records get the text "GetDate()" as their adoption date value, and model
                // records get the marker.
                value = isInserting ? "@@NULL@@" : "GetDate()";
                dict.Add("@ADOPTIONDATE", value);

                if (dbman == null)
                {
                    CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                }
                dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "INSERT_GROUP", dict);
                retVal = true;
            }
            finally
            {
                // Only a connection opened by this method is closed here; a caller's manager stays
                // open for the rest of its transaction.
                if (dbman == null && dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Actual *write* of data to the database table with group data.
        /// </summary>
        /// <param name="dbman">Dbmenager.</param>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <param name="d">The group data.</param>
        /// <returns></returns>
        private static bool UpdateGroupRec(WebDataManager dbman, string modelGroupMgmtId, GroupData d)
        {
            // Finds the record to update by farm, site, web and group id. It falls back to a
            // record stored for the same web with group id "-1", which is what SynchronizeObject
            // stores when no dependent group was found.
            string GroupMgmtId = GetGroupMgmtId(d.FarmGuid, d.SiteGuid, d.WebGuid, d.GroupId);
            if (GroupMgmtId == "-1")
            {
                // If neither lookup matches, "-1" is passed on as the record id.
                GroupMgmtId = GetGroupMgmtId(d.FarmGuid, d.SiteGuid, d.WebGuid, "-1");
            }
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = null;
            try
            {
                if (dbman == null)
                {
                    dbm = new WebDataManager();
                }
                else
                {
                    dbm = dbman;
                }

                // Unlike an insert, no association name or adoption date is sent; the group id is
                // sent, so a record stored with "-1" picks up the real id.
                dict.Add("@GROUPMGMTID", GroupMgmtId);
                dict.Add("@GROUPID", d.GroupId);
                dict.Add("@MODELGROUPMGMTID", modelGroupMgmtId);

                string value = string.IsNullOrEmpty(d.GroupName) ? string.Empty : d.GroupName.Trim();
                if (value.Length > COL_GROUPNAME_MAXLEN)
                {
                    value = value.Substring(0, COL_GROUPNAME_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@GROUPNAME", value);

                value = string.IsNullOrEmpty(d.GroupDescription) ? string.Empty : d.GroupDescription.Trim();
                if (value.Length > COL_GROUPDESCRIPTION_MAXLEN)
                {
                    value = value.Substring(0, COL_GROUPDESCRIPTION_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@GROUPDESCRIPTION", value);

                value = string.IsNullOrEmpty(d.WebName) ? string.Empty : d.WebName.Trim();
                if (value.Length > COL_WEBNAME_MAXLEN)
                {
                    value = value.Substring(0, COL_WEBNAME_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@WEBNAME", value);

                value = string.IsNullOrEmpty(d.WebUrl) ? string.Empty : d.WebUrl.Trim();
                if (value.Length > COL_WEBURL_MAXLEN)
                {
                    value = value.Substring(0, COL_WEBURL_MAXLEN).Trim();
                }
                value = value.Replace("'", "''");
                dict.Add("@WEBURL", value);

                if (string.IsNullOrEmpty(d.PermissionInfo))
                {
                    value = "@@NULL@@";
                }
                else
                {
                    value = d.PermissionInfo.Trim();
                    if (value.Length > COL_PERMISSIONINFO_MAXLEN)
                    {
                        value = value.Substring(0, COL_PERMISSIONINFO_MAXLEN).Trim();
                    }
                    value = value.Replace("'", "''");
                }
                dict.Add("@PERMISSIONINFO", value);

                value = string.IsNullOrEmpty(d.UserNum) ? "@@NULL@@" : d.UserNum;
                dict.Add("@USERNUM", value);

                dict.Add("@SYNCPERMISSIONS", (d.SyncPermissions ? "1" : "0"));
                dict.Add("@SYNCMEMBERSHIPS", (d.SyncMemberships ? "1" : "0"));

                if (dbman == null)
                {
                    CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                }
                dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "UPDATE_GROUP", dict);
                retVal = true;
            }
            finally
            {
                if (dbman == null && dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }
		
		/// <summary>
        /// Inserts the model group.
        /// </summary>
        /// <param name="d">The group data.</param>
        /// <returns>True if successful.</returns>
        public static bool InsertModelGroup(GroupData d)
        {
            // A null manager makes InsertGroupRec open its own connection, and a null model id
            // makes the record a model record.
            return InsertGroupRec(null, null, d);
        }

        /// <summary>
        /// Writes the dependent groups.
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <param name="DependentGroupList">The dependent group list.</param>
        /// <param name="isInserting">if set to <c>true</c> [is inserting].</param>
        /// <returns>True if successful</returns>
        /// <exception cref="System.Exception">WriteDependentGroup- exception</exception>
        public static bool WriteDependentGroups(string modelGroupMgmtId, List<GroupData> DependentGroupList, bool isInserting)
        {
            // All records are written in one transaction on one manager, so any failure rolls back
            // every record of this call.
            bool retVal = false;
            bool rollback = false;
            WebDataManager dbman = new WebDataManager();

            try
            {
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbman);
                dbman.BeginTransaction(GROUPMGMTCONN);

                foreach (GroupData d in DependentGroupList)
                {
                    // Inserting writes every entry as a new member record; updating skips entries
                    // that have no farm guid.
                    if (isInserting)
                    {
                        InsertGroupRec(dbman, modelGroupMgmtId, d);
                    }
                    else if (!string.IsNullOrEmpty(d.FarmGuid))
                    {
                        UpdateGroupRec(dbman, modelGroupMgmtId, d);
                    }
                }

                if (rollback)
                {
                    dbman.RollbackTransaction(GROUPMGMTCONN);
                }
                else
                {
                    dbman.CommitTransaction(GROUPMGMTCONN);
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                // The rollback runs before the exception is wrapped and rethrown, so callers see
                // either all records written or none.
                dbman.RollbackTransaction(GROUPMGMTCONN);
                throw new Exception("WriteDependentGroup- exception", e);
            }
            finally
            {
                if (dbman != null)
                {
                    dbman.CloseConnection(GROUPMGMTCONN);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Updates the ModelGroup Contact and Notes.
        /// </summary>
        /// <param name="modelGroupMgmtId">ModelGroupMgmtId.</param>
        /// <param name="modelGroup">The ModelGroup.</param>
        /// <returns>True if successful.</returns>
        /// <exception cref="System.Exception">
        /// UpdateModelGroup- Input parameter modelGroupMgmtId is null
        /// or
        /// UpdateModelGroup- Input parameter modelGroup is null
        /// or
        /// Error in GetGroupProperties. mgmtGroup.GroupId is null.
        /// </exception>
        public static bool UpdateModelGroup(string modelGroupMgmtId, SPGroup modelGroup, SPRoleAssignment roles)
        {
            // Both arguments are checked first; a null model group would otherwise fail at the
            // user count below.
            if (modelGroupMgmtId == null)
            {
                throw new Exception("UpdateModelGroup- Input parameter modelGroupMgmtId is null");
            }

            if (modelGroup == null)
            {
                throw new Exception("UpdateModelGroup- Input parameter modelGroup is null");
            }

            WebDataManager dbman = null;

            string strValue = "";
            GroupData mgmtGroup = new GroupData();
            string adoptionDate = string.Empty;

            try
            {
                // The model's record is read from the database to confirm it exists before
                // anything is written.
                GetGroupProperties(modelGroupMgmtId, mgmtGroup, ref adoptionDate);

                // A null GroupId after loading is treated as a missing record.
                if (mgmtGroup.GroupId == null)
                {
                    throw new Exception("Error in GetGroupProperties. mgmtGroup.GroupId is null.");
                }
                else
                {   // GetPermissions
                    string strPermissionInfo = "";

                    if (roles != null)
                    {
                        // Level names are joined with "; " in binding order; a null roles leaves
                        // the text empty, and empty text is then stored as the marker.
                        foreach (SPRoleDefinition role in roles.RoleDefinitionBindings)
                        {
                            if (strPermissionInfo.Length > 0)
                            {
                                strPermissionInfo += "; ";
                            }
                            strPermissionInfo += role.Name;
                        }
                    }

                    mgmtGroup.PermissionInfo = strPermissionInfo;
                    // The user count comes from the live group, not from the stored record.
                    mgmtGroup.UserNum = modelGroup.Users.Count.ToString();
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict.Add("@GROUPMGMTID", modelGroupMgmtId);

                    if (string.IsNullOrEmpty(strPermissionInfo))
                    {
                        strValue = "@@NULL@@";
                    }
                    else
                    {
                        strValue = strPermissionInfo.Trim();
                        if (strValue.Length > COL_PERMISSIONINFO_MAXLEN)
                        {
                            strValue = strValue.Substring(0, COL_PERMISSIONINFO_MAXLEN).Trim();
                        }
                        strValue = strValue.Replace("'", "''");
                    }
                    dict.Add("@PERMISSIONINFO", strValue);

                    strValue = string.IsNullOrEmpty(mgmtGroup.UserNum) ? "@@NULL@@" : mgmtGroup.UserNum;
                    dict.Add("@USERNUM", strValue);

                    // The connection is opened only after the record and the text are ready, so a
                    // failure before this point skips the rollback below.
                    dbman = new WebDataManager();
                    CommonC.OpenAdminConnection(GROUPMGMTCONN, dbman);
                    dbman.BeginTransaction(GROUPMGMTCONN);
                    dbman.ExecuteSQL(GROUPMGMTCONN, "SQL", "UPDATE_MODEL_GROUP", dict);
                    dbman.CommitTransaction(GROUPMGMTCONN);
                }
            }
            catch (Exception e)
            {
                // dbman is null when the failure came before the connection was opened, and then
                // there is nothing to roll back.
                if (dbman != null)
                {
                    dbman.RollbackTransaction(GROUPMGMTCONN);
                }
                throw new Exception("UpdateModelGroup- exception", e);
            }
            finally
            {
                if (dbman != null)
                {
                    dbman.CloseConnection(GROUPMGMTCONN);
                }
            }
            return true;
        }
		
		/// <summary>
        /// Updates the group name.
        /// </summary>
        /// <param name="GroupMgmtId">group mgmt ID.</param>
        /// <param name="newName">New name.</param>
        /// <param name="isAssocName">if set to <c>true</c> [is assoc name].</param>
        /// <returns>True if successful</returns>
        public static bool UpdateGroupName(string GroupMgmtId, string newName, bool isAssocName)
        {
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            string strValue = null;

            // The flag picks both the stored procedure and the length limit; both limits are 255,
            // so "  New Name " is sent as "New Name" either way.
            string proc = isAssocName ? "UPDATE_ASSOC_NAME" : "UPDATE_GROUP_NAME";
            int maxlen = isAssocName ? COL_ASSOCNAME_MAXLEN : COL_GROUPNAME_MAXLEN;
            try
            {
                dict.Add("@GROUPMGMTID", GroupMgmtId);
                strValue = string.IsNullOrEmpty(newName) ? string.Empty : newName.Trim();
                if (strValue.Length > maxlen)
                {
                    strValue = strValue.Substring(0, maxlen).Trim();
                }
                strValue = strValue.Replace("'", "''");
                dict.Add("@NEWNAME", strValue);

                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", proc, dict);
                retVal = true;
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

		/// <summary>
        /// Updates the group options.
        /// </summary>
        /// <param name="GroupMgmtId">group mgmt ID.</param>
        /// <param name="bMemberships">if set to <c>true</c> [b memberships].</param>
        /// <param name="bPermissions">if set to <c>true</c> [b permissions].</param>
        /// <returns>True if successful</returns>
        public static bool UpdateGroupOptions(string GroupMgmtId, bool bMemberships, bool bPermissions)
        {
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();

            try
            {
                dict.Add("@GROUPMGMTID", GroupMgmtId);
                // The flags are sent as the ints 1 and 0, while the record writers send the
                // strings "1" and "0".
                dict.Add("@SYNCMEMBERSHIPS", (bMemberships ? 1 : 0));
                dict.Add("@SYNCPERMISSIONS", (bPermissions ? 1 : 0));

                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "UPDATE_GROUP_OPTIONS", dict);
                retVal = true;
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }
		
		/// <summary>
        /// Determines whether the assoc name exists.
        /// </summary>
        /// <param name="assocName">Name of the assoc.</param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public static bool DoesAssocNameExist(string assocName)
        {
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            CPSqlDataReader dr = null;
            string strValue = null;

            try
            {
                // The name is trimmed, truncated, quote-doubled and upper-cased before the lookup,
                // so "  Sales  " is looked up as "SALES"; any row returned means the name exists.
                strValue = string.IsNullOrEmpty(assocName) ? string.Empty : assocName.Trim();
                if (strValue.Length > COL_ASSOCNAME_MAXLEN)
                {
                    strValue = strValue.Substring(0, COL_ASSOCNAME_MAXLEN).Trim();
                }
                strValue = strValue.Replace("'", "''");
                strValue = strValue.ToUpper();
                dict.Add("@ASSOCNAME", strValue);

                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dr = dbm.GetDatareader(GROUPMGMTCONN, "SQL", "GET_ASSOC_NAME", dict);
                if (dr.Read())
                {
                    retVal = true;
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

		/// <summary>
        /// Deletes the group records.
        /// </summary>
        /// <param name="GroupMgmtIdList">group mgmt IDs.</param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public static bool DeleteGroupRecList(List<string> GroupMgmtIdList)
        {
            bool retVal = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            string sIDs = string.Empty;
            // A null or empty list returns false without touching the database.
            if (GroupMgmtIdList != null && GroupMgmtIdList.Count > 0)
            {
                foreach (string Id in GroupMgmtIdList)
                {
                    if (sIDs != string.Empty)
                    {
                        sIDs += ",";
                    }
                    sIDs += Id;
                }

                // Ids are joined with commas, so ["12", "15"] is sent as "12,15".
                dict.Add("@GROUPMGMTIDCOND", sIDs);

                try
                {
                    CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                    dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "DELETE_GROUP_LIST", dict);
                    retVal = true;
                }
                finally
                {
                    if (dbm != null)
                    {
                        dbm.CloseConnection(GROUPMGMTCONN);
                    }
                }
            }
            return retVal;
        }
		
		/// <summary>
        /// Dissolves the association.
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <param name="blnDelete">if set to <c>true</c> [BLN delete].</param>
        public static bool DissolveAssoc(UsrMgrData data, string modelGroupMgmtId, bool blnDelete, List<string> SelectedIds, string TaskID)
        {
            // Can delete the association's groups from SharePoint through a delete traverse first.
            // It then removes the records, either for the whole association or only for the
            // selected ids.
            bool retVal = true;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            if (blnDelete)
            {
                // With SelectedIds null the selection covers every group including the model, with
                // ids it covers only those records, and with an empty list it covers the
                // dependents without the model.
                List<PTTreeNode> selection = GetAssocSelection(modelGroupMgmtId, SelectedIds == null, SelectedIds);

                // data.groups maps each web guid to the ids of the groups to delete on that web,
                // so a web with two groups gets one entry holding two ids.
                data.blnFullScope = false;
                data.groups = new SerializableDictionary<Guid, List<int>>();

                foreach (PTTreeNode nd in selection)
                {
                    if (!data.groups.ContainsKey(nd.WEBGUID))
                    {
                        data.groups.Add(nd.WEBGUID, new List<int>());
                    }
                    data.groups[nd.WEBGUID].Add(nd.GroupId);
                }

                data.selection = selection;

                using (Traverse trv = InitializeTraverse(TaskID, data, selection, false))
                {
                    string[] sNodes = new string[10] { "FARM", "SERVER", "WAP", "SITE", "WEB", "SITEURL", GroupMgmtSupport.COL_SITEGUID_NAME, GroupMgmtSupport.COL_WEBGUID_NAME, GroupMgmtSupport.COL_WEBURL_NAME, GroupMgmtSupport.COL_GROUPID_NAME };
                    // Runs at group level under the DELETEGROUPS operation code from the
                    // selection's common scope, then records the task information as a delete.
                    trv.TraverseFarmbyTypeGuid(SPLevel.GROUP, "DELETEGROUPS", sNodes, "", SelectionCommon.getCommonScope(selection).guid.ToString(), SelectionCommon.getCommonScope(selection).type, false);
                    InsertTaskInfo("", false, TaskID, Belvovan.SPAccessCore.SPAccessC.GetUserName(), trv);
                }

                // A non-empty sWarnings on the action data after the traversal makes the method
                // return false, but the records below are still removed.
                if (data.sWarnings != "")
                    retVal = false;
            }

            // Without selected ids the whole association is dissolved in the database; with ids
            // only those records are deleted, and an empty list deletes nothing.
            if (SelectedIds == null)
            {
                try
                {
                    dict.Add("@MODELGROUPMGMTID", modelGroupMgmtId);
                    CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                    dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "DISSOLVE_ASSOC", dict);
                }
                finally
                {
                    if (dbm != null)
                    {
                        dbm.CloseConnection(GROUPMGMTCONN);
                    }
                }
            }
            else
            {
                DeleteGroupRecList(SelectedIds);
            }

            return retVal;
        }

        /// <summary>
        /// Dissolves the association.
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <param name="blnDeleteMaster">if set to <c>true</c> the model group is deleted.</param>
        /// <param name="DeleteMembers">if set to <c>true</c> the member groups are deleted.</param>
        public static bool DissolveAssoc(UsrMgrData data, string modelGroupMgmtId, bool blnDeleteMaster, bool DeleteMembers, string TaskID)
        {
            // Deletes the model group, the member groups, or both from SharePoint when either flag
            // is set, and then dissolves the association's records in every case.
            bool retVal = true;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            if (blnDeleteMaster || DeleteMembers)
            {
                // GetAssocSelection keeps rows by their model id, so the two flags choose model
                // only, members only, or both.
                List<PTTreeNode> selection = GetAssocSelection(modelGroupMgmtId, blnDeleteMaster, DeleteMembers);

                data.blnFullScope = false;
                data.groups = new SerializableDictionary<Guid, List<int>>();

                foreach (PTTreeNode nd in selection)
                {
                    if (!data.groups.ContainsKey(nd.WEBGUID))
                    {
                        data.groups.Add(nd.WEBGUID, new List<int>());
                    }
                    data.groups[nd.WEBGUID].Add(nd.GroupId);
                }

                data.selection = selection;

                Traverse trv = InitializeTraverse(TaskID, data, selection, false);

                string[] sNodes = new string[10] { "FARM", "SERVER", "WAP", "SITE", "WEB", "SITEURL", GroupMgmtSupport.COL_SITEGUID_NAME, GroupMgmtSupport.COL_WEBGUID_NAME, GroupMgmtSupport.COL_WEBURL_NAME, GroupMgmtSupport.COL_GROUPID_NAME };
                trv.TraverseFarmbyTypeGuid(SPLevel.GROUP, "DELETEGROUPS", sNodes, "", SelectionCommon.getCommonScope(selection).guid.ToString(), SelectionCommon.getCommonScope(selection).type, false);
                InsertTaskInfo("", false, TaskID, Belvovan.SPAccessCore.SPAccessC.GetUserName(), trv);

                // Delete warnings make the result false, while the dissolve below still runs.
                if (data.sWarnings != "")
                    retVal = false;
            }
            try
            {
                dict.Add("@MODELGROUPMGMTID", modelGroupMgmtId);
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dbm.ExecuteSQL(GROUPMGMTCONN, "SQL", "DISSOLVE_ASSOC", dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }



            return retVal;
        }

        /// <summary>
        /// Determines if UserId is the GroupOwner.
        /// </summary>
        /// <param name="UserId">User Id.</param>
        /// <param name="GroupId">The GroupId.</param>
        /// <param name="SiteGuid">The SiteGuid.</param>
        /// <param name="WebGuid">The WebGuid.</param>
        /// <returns></returns>
        public static bool IsGroupOwner(int UserId, string GroupId, string SiteGuid, string WebGuid)
        {
            // True only when the group's owner is a single user whose ID equals UserId; a group
            // owned by another group always gives false.
            bool IsOwner = false;

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(new Guid(SiteGuid)))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb(new Guid(WebGuid)))
                        {
                            if (web != null)
                            {
                                SPGroup group = null;
                                SPUser owner = null;
                                int tempGroupId = -1;
                                // A non-numeric GroupId leaves group null; a numeric id with no
                                // matching group makes GetByID throw, and that exception is not
                                // caught here.
                                if (int.TryParse(GroupId, out tempGroupId))
                                {
                                    group = web.SiteGroups.GetByID(tempGroupId);
                                }
                                if (group != null && group.Owner is SPUser)
                                {
                                    owner = (SPUser)group.Owner;
                                }
                                if (owner != null && owner.ID == UserId)
                                {
                                    IsOwner = true;
                                }
                            }
                        }
                    }
                }
            });

            return IsOwner;
        }

        /// <summary>
        /// Gets a list of master groups to which the user has access
        /// </summary>
        /// <param name="UserId">user ID</param>
        /// <param name="FarmGuid">FarmGuid</param>
        /// <returns></returns>
        public static DataTable GetAllMasterGroups(int UserId, string FarmGuid, string UserName)
        {
            // Queries the master groups visible to the user on the farm. It then drops rows where
            // the user is only a reader and not an admin, unless the user can edit that group's
            // membership.
            DataTable retVal = null;
            DataTable dtf = null;
            bool add = true;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            try
            {
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dict.Add("@USERID", UserId.ToString());
                dict.Add("@FARMGUID", FarmGuid);

                retVal = dbm.GetDataTable(TABLE_NAME_ALL_ASSOC, GROUPMGMTCONN, "SQL", "GET_ALL_MASTER_GROUPS", dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }

            // Clone copies only the schema, so the filtered rows are added to an empty table of
            // the same shape.
            dtf = retVal.Clone();
            int Rows = retVal.Rows.Count;
            
            foreach (DataRow dr in retVal.Select("", ""))
            {
                DataRow new_row = dtf.NewRow();
                new_row.ItemArray = dr.ItemArray;

                add = true;
                // Reader-only rows have "1" in ISREADER and "0" in ISADMIN; all other rows are
                // kept without a SharePoint lookup.
                if (new_row["ISREADER"].ToString() == "1" && new_row["ISADMIN"].ToString() == "0")
                {
                    add = DoesUserHaveMemberEditPerms(new GroupData() { FarmGuid = FarmGuid, SiteGuid = new_row[COL_SITEGUID_NAME].ToString(), WebGuid = new_row[COL_WEBGUID_NAME].ToString(), GroupId = new_row[COL_GROUPID_NAME].ToString() }, UserName);
                }
                if (add)
                {
                    dtf.Rows.Add(new_row);
                }
            }

            return dtf;
        }

        /// <summary>
        /// Gets a list of all associations
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllAssociations()
        {
            DataTable retVal = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            try
            {
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                // Associations are limited to the farm this code runs in.
                dict.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());
                retVal = dbm.GetDataTable(TABLE_NAME_ALL_ASSOC, GROUPMGMTCONN, "SQL", "GET_ALL_ASSOC", dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prepares the param by null checking a string to return a string.
        /// </summary>
        /// <param name="source">String to null check.</param>
        /// <returns>A string that's not null</returns>
        private static string PrepareStrParam(string source)
        {
            // Null and empty strings are returned as they are; anything else is trimmed and
            // upper-cased.
            string tempVal = source;

            if (!string.IsNullOrEmpty(tempVal))
            {
                tempVal = tempVal.Trim().ToUpper();
            }

            return tempVal;
        }

        /// <summary>
        /// Gets information about all associations groups for a given Model Group Management DataTable will contain the following columns:
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <returns></returns>
        private static DataTable GetAllAssocGroups(string modelGroupMgmtId)
        {
            // Includes the model's own record, unlike GetDependentGroups(string).
            return GetDependentGroups(modelGroupMgmtId, true, null);
        }

        /// <summary>
        /// Gets information about all associations groups for a given Model Group Management ID.  
        /// DataTable will contain the following columns:
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <returns></returns>
        public static DataTable GetDependentGroups(string modelGroupMgmtId)
        {
            // Excludes the model's own record.
            return GetDependentGroups(modelGroupMgmtId, false, null);
        }
        /// <summary>
        /// The query is chosen in order. A non-empty SelectedIds gives GET_SELECTED_GROUPS with the
        /// ids joined by commas, so ["4", "9"] becomes "4,9", whatever blnIncludeModel says;
        /// otherwise blnIncludeModel picks between all groups and dependents only.
        /// </summary>
        public static DataTable GetDependentGroups(string modelGroupMgmtId, bool blnIncludeModel, List<string> SelectedIds)
        {
            DataTable retVal = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            try
            {
                string proc = "GET_DEPENDENT_GROUPS";
                if (blnIncludeModel)
                {
                    proc = "GET_ALL_ASSOC_GROUPS";
                }
                dict.Add("@MODELGROUPMGMTID", modelGroupMgmtId);
                if (SelectedIds != null && SelectedIds.Count > 0)
                {
                    string selected = string.Join(",", SelectedIds.ToArray());
                    dict.Add("@SELECTED", selected);
                    proc = "GET_SELECTED_GROUPS";
                }
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                retVal = dbm.GetDataTable(TABLE_NAME_ALL_ASSOC_DEPENDANTS, GROUPMGMTCONN, "SQL", proc, dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads an association's member groups for a user, optionally limited to selected ids.
        /// Reader-only rows are filtered as in GetAllMasterGroups, but the farm guid comes from
        /// each row.
        /// </summary>
        public static DataTable GetMemberGroups(string modelGroupMgmtId, List<string> SelectedIds, string sUserId, string sUserName)
        {
            DataTable retVal = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            
            DataTable ret;
            try
            {
                
                // When SelectedIds is null or empty, no @SELECTED parameter is sent.
                dict.Add("@MODELGROUPMGMTID", modelGroupMgmtId);
                dict.Add("@USERID", sUserId);
                if (SelectedIds != null && SelectedIds.Count > 0)
                {
                    string selected = string.Join(",", SelectedIds.ToArray());
                    dict.Add("@SELECTED", selected);
                }
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                retVal = dbm.GetDataTable(TABLE_NAME_ALL_ASSOC_DEPENDANTS, GROUPMGMTCONN, "SQL", "GET_MEMBER_GROUPS", dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }

            ret = retVal.Clone();
            int dtf = retVal.Rows.Count;
            DataRow[] dr = retVal.Select("", "");
            int UserId = Convert.ToInt32(sUserId);
            foreach (DataRow sourceRow in dr)
            {
                DataRow new_row = ret.NewRow();
                new_row.ItemArray = sourceRow.ItemArray;

                bool add = true;
                // Rows where the user is a reader but not an admin are kept only when
                // DoesUserHaveMemberEditPerms grants membership editing; a group that no longer
                // exists is kept.
                if (new_row["ISREADER"].ToString() == "1" && new_row["ISADMIN"].ToString() == "0")
                {
                    add = DoesUserHaveMemberEditPerms(new GroupData() { FarmGuid = new_row[COL_FARMGUID_NAME].ToString(), SiteGuid = new_row[COL_SITEGUID_NAME].ToString(), WebGuid = new_row[COL_WEBGUID_NAME].ToString(), GroupId = new_row[COL_GROUPID_NAME].ToString() }, sUserName);
                }
                if (add)
                {
                    ret.Rows.Add(new_row);
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the group management entry for a GroupMgmtId.
        /// </summary>
        /// <param name="GroupMgmtId">The group management ID.</param>
        /// <returns></returns>
        public static DataTable GetGroupData(string GroupMgmtId)
        {
            DataTable retVal = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            try
            {
                dict.Add("@GROUPMGMTID", GroupMgmtId);

                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                // Returns the records whose management id matches; GetGroupProperties fills a
                // GroupData only when exactly one row comes back.
                retVal = dbm.GetDataTable(TABLE_NAME_ASSOC_DATA, GROUPMGMTCONN, "SQL", "GET_GROUP_DATA", dict);
            }
            finally
            {
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets the row's colname value as a string.
        /// </summary>
        /// <param name="dr">DataRow to get.</param>
        /// <param name="colName">colName to get.</param>
        /// <returns></returns>
        private static string GetRowColValueAsString(DataRow dr, string colName)
        {
            // Values are converted with Common.xc2string and trimmed, so padded database text
            // compares cleanly against constants such as "1" and "-1".
            return Common.xc2string(dr[colName]).Trim();
        }

        /// <summary>
        /// Clears d and fills it from the record only when exactly one row matches; zero or several
        /// rows leave d cleared and adoptionDate empty.
        /// </summary>
        public static void GetGroupProperties(string GroupMgmtId, GroupData d, ref string adoptionDate)
        {
            DataTable dt = GetGroupData(GroupMgmtId);
            DataRow dr = null;
            d.Clear();

            adoptionDate = string.Empty;
            if (dt != null && dt.Rows.Count == 1)
            {
                dr = dt.Rows[0];
                d.FarmGuid = GetRowColValueAsString(dr, GroupMgmtSupport.COL_FARMGUID_NAME);
                d.SiteGuid = GetRowColValueAsString(dr, GroupMgmtSupport.COL_SITEGUID_NAME);
                d.WebGuid = GetRowColValueAsString(dr, GroupMgmtSupport.COL_WEBGUID_NAME);
                d.GroupId = GetRowColValueAsString(dr, GroupMgmtSupport.COL_GROUPID_NAME);
                d.GroupName = GetRowColValueAsString(dr, GroupMgmtSupport.COL_GROUPNAME_NAME);
                d.GroupDescription = GetRowColValueAsString(dr, GroupMgmtSupport.COL_GROUPDESCRIPTION_NAME);
                d.WebName = GetRowColValueAsString(dr, GroupMgmtSupport.COL_WEBNAME_NAME);
                d.WebUrl = GetRowColValueAsString(dr, GroupMgmtSupport.COL_WEBURL_NAME);
                d.PermissionInfo = GetRowColValueAsString(dr, GroupMgmtSupport.COL_PERMISSIONINFO_NAME);
                d.UserNum = GetRowColValueAsString(dr, GroupMgmtSupport.COL_USERNUM_NAME);
                d.AssocName = GetRowColValueAsString(dr, GroupMgmtSupport.COL_ASSOCNAME_NAME);
                d.GroupMgmtId = GroupMgmtId;
                d.SyncPermissions = (GetRowColValueAsString(dr, GroupMgmtSupport.COL_SYNCPERMISSIONS) == "1") ? true : false;
                d.SyncMemberships = (GetRowColValueAsString(dr, GroupMgmtSupport.COL_SYNCMEMBERSHIPS) == "1") ? true : false;
                adoptionDate = GetRowColValueAsString(dr, GroupMgmtSupport.COL_ADOPTIONDATE_NAME);
            }
        }


        /// <summary>
        /// Gets the Dependent GUID list.
        /// </summary>
        /// <param name="modelGroupMgmtId">The model group management ID.</param>
        /// <returns>list of guids.</returns>
        public static List<string> GetDependentWebGuidList(string modelGroupMgmtId)
        {
            // Returns one web guid string per dependent record, model excluded, so a web holding
            // several groups of the association appears once per group.
            List<string> retVal = new List<string>();
            string webGuid = ZERO_GUID;
            DataTable nvdWeb = GetDependentGroups(modelGroupMgmtId);

            if (nvdWeb != null && nvdWeb.Rows.Count > 0)
            {
                foreach (DataRow dr in nvdWeb.Rows)
                {
                    webGuid = GetRowColValueAsString(dr, GroupMgmtSupport.COL_WEBGUID_NAME);
                    retVal.Add(webGuid);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets if the selected group is already an assoc group.
        /// </summary>
        /// <param name="farmGuid">The farm GUID.</param>
        /// <param name="siteGuid">The site GUID.</param>
        /// <param name="webGuid">The web GUID.</param>
        /// <param name="groupId">The group ID.</param>
        /// <returns>GroupMgmtId if the group is an assoc group.  -1 if not.</returns>
        public static string GetGroupMgmtId(string farmGuid, string siteGuid, string webGuid, string groupId)
        {
            // Returns the management id of the record matching the four values, or "-1" when none
            // does.
            string sRetVal = "-1";
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbm = new WebDataManager();
            CPSqlDataReader dr = null;
            try
            {
                // The guid strings are upper-cased before the query, and the group id is passed as
                // given.
                dict.Add("@FARMGUID", farmGuid.ToUpper());
                dict.Add("@SITEGUID", siteGuid.ToUpper());
                dict.Add("@WEBGUID", webGuid.ToUpper());
                dict.Add("@GROUPID", groupId);
                CommonC.OpenAdminConnection(GROUPMGMTCONN, dbm);
                dr = dbm.GetDatareader(GROUPMGMTCONN, "SQL", "GET_GROUPMGMTID_BY_GUID", dict);
                // Only the first row read is used.
                if (dr.Read())
                {
                    sRetVal = Common.xc2string(dr[GroupMgmtSupport.COL_GROUPMGMTID_NAME]);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                if (dbm != null)
                {
                    dbm.CloseConnection(GROUPMGMTCONN);
                }
            }

            return sRetVal;
        }
		#endregion
	}
}
