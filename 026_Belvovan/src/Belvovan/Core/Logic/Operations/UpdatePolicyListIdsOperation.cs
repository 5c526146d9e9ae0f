using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Points the library and list scope rows of the ControlPoint policies (xcNodes of type LIB or
    /// LIST) at the id the list has now. PolicyOperation stores a list row with the list's id and its
    /// default view URL; a list made again at the same URL gets a new id, which the policy checks
    /// would no longer find. Each row's list is looked up by that URL in the row's web.
    /// </summary>
    public class UpdatePolicyListIdsOperation
    {
        private const string ConnName = "POLICY_CONNECTION";
        private readonly Action<string> setStatus;

        public UpdatePolicyListIdsOperation(Action<string> setStatus)
        {
            this.setStatus = setStatus;
        }

        public void ExecuteOperation()
        {
            int updated = 0;
            WebDataManager dbMan = null;
            try
            {
                dbMan = CommonC.OpenAdminConnection(ConnName);
                List<Dictionary<string, object>> nodes = new List<Dictionary<string, object>>();
                CPSqlDataReader dr = dbMan.GetDatareaderWParms(ConnName, dbMan.getSQL("SQL", "GET_POLICY_LIST_NODES"), new Dictionary<string, object>());
                try
                {
                    while (dr.Read())
                    {
                        nodes.Add(new Dictionary<string, object>() { { "NodeId", dr["NodeId"] }, { "SITEGUID", dr["SITEGUID"] },
                            { "WEBGUID", dr["WEBGUID"] }, { "LISTGUID", dr["LISTGUID"] }, { "URL", dr["URL"] } });
                    }
                }
                finally
                {
                    dr.Close();
                }

                foreach (Dictionary<string, object> node in nodes)
                {
                    string url = CoreCommon.xc2string(node["URL"]);
                    try
                    {
                        Guid listId = Guid.Empty;
                        xcSecurity.RunWithElevatedPrivileges(delegate
                        {
                            using (SPSite site = new SPSite((Guid)node["SITEGUID"]))
                            using (SPWeb web = site.OpenWeb((Guid)node["WEBGUID"]))
                            {
                                listId = web.GetList(url).ID;
                            }
                        });
                        if (listId != (Guid)node["LISTGUID"])
                        {
                            dbMan.ExecuteSQLWParams(ConnName, dbMan.getSQL("SQL", "UPDATE_POLICY_NODE_LIST_ID"),
                                new Dictionary<string, object>() { { "@LISTGUID", listId }, { "@NodeId", node["NodeId"] } });
                            updated++;
                            setStatus("List id updated: " + url);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Updating the policy list id of " + url + " failed: " + ex.ToString(), PolicyActions.PolicyTraceSwitch);
                        setStatus("List not found: " + url);
                    }
                }
                setStatus(String.Format("Process is completed. {0} list ids updated.", updated));
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Updating the policy list ids failed: " + ex.ToString(), PolicyActions.PolicyTraceSwitch);
                setStatus("Process is failed: " + ex.Message);
            }
            finally
            {
                if (dbMan != null)
                    dbMan.CloseConnection(ConnName);
            }
        }
    }
}
