/*
 * Lists the recycle bin of each included web as report rows. For every deleted item a fresh
 * item-level row receives its bin stage, title, type, location, who deleted it, the local deletion
 * time and its size in MB. Only rows with a non-empty Title count as worth keeping. A failure
 * while reading a bin is traced and ends that web's listing without stopping the run.
 */
using System;
using System.Data;
using System.Diagnostics;

using Microsoft.SharePoint;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// RECBIN: the recycle bin of each web in the selection, one row per deleted item with who
    /// deleted it, when, and its size.
    /// </summary>
    public class RecycleBinOperation : OperationBase
    {
        public RecycleBinOperation()
            : base()
        {
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // A row whose table has no Title column, or whose Title converts to an empty string,
            // is not kept.
            return workRow.Table.Columns.Contains("Title") && Common.xc2string(workRow["Title"]) != "";
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            if (!include)
                return;
            try
            {
                foreach (SPRecycleBinItem item in spweb.RecycleBin)
                {
                    // RenewRow receives the previous row and returns the row this item fills, so
                    // each deleted item gets its own row.
                    workRow = trv.RenewRow(workRow, SPLevel.ITEM);
                    SetValue(workRow, "BIN", item.ItemState.ToString());
                    SetValue(workRow, "Title", item.Title);
                    SetValue(workRow, "ItemType", item.ItemType.ToString());
                    SetValue(workRow, "Location", item.DirName);
                    SetValue(workRow, "DeletedBy", item.DeletedByName);
                    SetValue(workRow, "Deleted", item.DeletedDate.ToLocalTime());
                    // Size is divided by 1048576 and rounded to three decimals: 1572864 gives 1.5,
                    // and 1000 gives 0.001.
                    SetValue(workRow, "Size", Math.Round(item.Size / 1048576m, 3));
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "RecycleBinOperation: " + spweb.Url + " " + ex, Traverse.TraverseTimingSwitch);
            }
        }

        private static void SetValue(DataRow row, string column, object value)
        {
            // Columns missing from the report table are skipped, and a null value is stored as
            // DBNull.
            if (row.Table.Columns.Contains(column))
                row[column] = value ?? (object)DBNull.Value;
        }
    }
}
