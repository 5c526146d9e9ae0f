/*
 * Builds the task-type lookup list. GetSQL4Cached appends the query text stored under
 * "SQL_Reports" for this operation's OpName. ProcessCachedReportData then puts an "all" row first,
 * fills a friendly-name column from resource strings, and sorts the default view by that name.
 */
using galsaRio.Logic;
using Belvovan.Datalayer;
using System.Text;
using System.Data;
using Belvovan.CommonCore;
using System.Collections.Generic;

namespace Belvovan.Core.Logic.Operations
{
    public class GetTaskTypesOperation : OperationBase
    {
        public override void GetSQL4Cached(System.Text.StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            sb.Append(trv.DBManager.getSQL("SQL_Reports", OpName));
        }

        public override void ProcessCachedReportData(ref System.Data.DataTable dt)
        {
            DataRow aRow = dt.NewRow();
            aRow[0] = xcAdminResources.ALL;
            dt.Rows.InsertAt(aRow, 0);

            if (dt.Columns.Contains("TaskType"))
            {
                if (!dt.Columns.Contains("TaskFrdlyName"))
                {
                    dt.Columns.Add(new DataColumn("TaskFrdlyName"));
                }
                dt.Rows[0]["TaskFrdlyName"] = dt.Rows[0][0];
                for (int x = 0; x < dt.Rows.Count; x++)
                {
                    // The resource key is "TaskType" plus the row's TaskType value, so a value of
                    // 3 looks up "TaskType3". A missing resource gives null, and the row falls
                    // back to its first-column text.
                    var r = xcAdminResources.ResourceManager.GetString("TaskType" + dt.Rows[x]["TaskType"]);
                    dt.Rows[x]["TaskFrdlyName"] = r ?? dt.Rows[x][0];
                }

                dt.DefaultView.Sort = "TaskFrdlyName ASC";
            }
        }
    }
}
