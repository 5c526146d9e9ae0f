using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using Microsoft.SharePoint;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// LISTSTORAGE: one row per list of each web in the selection with the list's storage (the
    /// bytes of its files and their versions), item count, versioning and hidden flags. The
    /// auxiliary values are { culture, web guid }: with a web guid only that web's lists are listed.
    /// The report traverses at web level: each web's report goes to AddListsForSite.
    /// </summary>
    public class ListStorageOperation : OperationBase
    {
        private string webGuid = string.Empty;

        public ListStorageOperation()
            : base()
        {
            RenewRowInAddChildSites = true;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            return Common.xc2string(workRow["LIST"]) != "";
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            webGuid = sAuxilliary != null && sAuxilliary.Length > 1 ? CoreCommon.xc2string(sAuxilliary[1]).Trim() : string.Empty;
            return null;
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            SPUser user = null;
            AddListsForSite(spweb, ref workRow, ref user);
        }

        public void AddListsForSite(SPWeb web, ref DataRow workRow, ref SPUser user)
        {
            if (web == null)
                return;
            if (webGuid != string.Empty && !string.Equals(web.ID.ToString(), webGuid.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))
                return;

            foreach (SPList list in web.Lists)
            {
                try
                {
                    workRow = trv.RenewRow(workRow, SPLevel.LIST);
                    workRow["LIST"] = list.Title;
                    workRow["VERSIONING"] = list.EnableVersioning ? xcAdminResources.yes : xcAdminResources.no;
                    workRow["IsHidden"] = list.Hidden ? xcAdminResources.yes : xcAdminResources.no;
                    SetValue(workRow, "LISTGUID", list.ID.ToString());
                    SetValue(workRow, "LISTURL", web.Url.TrimEnd('/') + "/" + list.RootFolder.Url);
                    SetValue(workRow, "ItemCount", list.ItemCount);
                    SetValue(workRow, "Size", GetListSizeMB(list));
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "ListStorageOperation: AddListsForSite " + list.Title + " " + ex, Traverse.TraverseTimingSwitch);
                }
            }
        }

        /// <summary>The list's files with all their versions, in MB rounded to three places.</summary>
        public static decimal GetListSizeMB(SPList list)
        {
            return Math.Round(FolderBytes(list.RootFolder) / 1048576m, 3);
        }

        private static long FolderBytes(SPFolder folder)
        {
            long bytes = 0;
            foreach (SPFile file in folder.Files)
            {
                bytes += file.Length;
                foreach (SPFileVersion version in file.Versions)
                    bytes += version.Size;
            }
            foreach (SPFolder sub in folder.SubFolders)
                bytes += FolderBytes(sub);
            return bytes;
        }

        private static void SetValue(DataRow row, string column, object value)
        {
            if (row.Table.Columns.Contains(column))
                row[column] = value ?? (object)DBNull.Value;
        }
    }
}
