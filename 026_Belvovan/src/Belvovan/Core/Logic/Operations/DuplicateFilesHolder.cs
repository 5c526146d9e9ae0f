using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web;

using Microsoft.SharePoint;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// The copies of one file (a FileKey) that the duplicate files report found in the content
    /// databases. CheckSecurity turns the copies the report user may see into report rows.
    /// </summary>
    public class DuplicateFilesHolder
    {
        private class FileEntry
        {
            public string SiteGuid;
            public string WebGuid;
            public string ListGuid;
            public string DocGuid;
            public int Size;
        }

        private readonly List<FileEntry> _files = new List<FileEntry>();

        public void AddFile(string siteGuid, string webGuid, string listGuid, string docGuid, int fileSize)
        {
            _files.Add(new FileEntry { SiteGuid = siteGuid, WebGuid = webGuid, ListGuid = listGuid, DocGuid = docGuid, Size = fileSize });
        }

        public int GetFileCount()
        {
            return _files.Count;
        }

        public void Clear()
        {
            _files.Clear();
        }

        /// <summary>
        /// Adds one row per copy to dt when the report user may see it: always from the scheduler,
        /// otherwise when the user administers the site collection or may view the list's items.
        /// isAdminStr carries the IsAdmin value of the last copy checked.
        /// </summary>
        public void CheckSecurity(HttpContext context, string currentRptUser, bool isFromScheduler, int fileCount, int size, string fileName, ref string isAdminStr, ref DataTable dt)
        {
            decimal average = _files.Count == 0 ? 0 : (decimal)_files.Sum(f => (long)f.Size) / _files.Count;
            foreach (FileEntry entry in _files)
            {
                try
                {
                    using (SPSite site = new SPSite(new Guid(entry.SiteGuid)))
                    using (SPWeb web = site.OpenWeb(new Guid(entry.WebGuid)))
                    {
                        bool isAdmin = !string.IsNullOrEmpty(currentRptUser) && web.SiteAdministrators.Cast<SPUser>().Any(u => string.Equals(u.LoginName, currentRptUser, StringComparison.OrdinalIgnoreCase));
                        isAdminStr = isAdmin ? "1" : "0";
                        if (!isFromScheduler && !isAdmin && !web.DoesUserHavePermissions(currentRptUser, SPBasePermissions.ViewListItems))
                            continue;

                        SPList list = web.Lists[new Guid(entry.ListGuid)];
                        SPListItem item = list.GetItemByUniqueId(new Guid(entry.DocGuid));
                        SPFile file = item.File;

                        DataRow row = dt.NewRow();
                        row["WAP"] = site.WebApplication.Name;
                        row["IsAdmin"] = isAdminStr;
                        row["SITEGUID"] = site.ID.ToString();
                        row["SITE"] = site.RootWeb.Title;
                        row["SITEURL"] = site.Url;
                        row["CONTENTDB"] = site.ContentDatabase != null ? site.ContentDatabase.Name : string.Empty;
                        row["WEBGUID"] = web.ID.ToString();
                        row["WEB"] = web.Title;
                        row["WEBURL"] = web.Url;
                        row["LISTGUID"] = list.ID.ToString();
                        row["LISTNAME"] = list.Title;
                        row["Title"] = item.Title;
                        row["URL"] = web.Url.TrimEnd('/') + "/" + list.RootFolder.Url;
                        row["BaseType"] = (short)list.BaseType;
                        row["Hidden"] = list.Hidden.ToString();
                        row["ITEMGUID"] = entry.DocGuid;
                        row["ItemURL"] = web.Url.TrimEnd('/') + "/" + item.Url;
                        row["FileName"] = fileName;
                        row["FileSize"] = DuplicateFilesOperation.GetFileSizeMB(size);
                        row["AvgFileSize"] = DuplicateFilesOperation.GetFileSizeMB(average);
                        row["FileLength"] = (long)entry.Size;
                        row["FileSize_Individual"] = DuplicateFilesOperation.GetFileSizeMB(entry.Size).ToString();
                        row["DuplicateNum"] = fileCount;
                        if (file != null)
                        {
                            row["FileUrl"] = web.Url.TrimEnd('/') + "/" + file.Url;
                            row["TimeCreated"] = file.TimeCreated;
                            row["TimeLastModified"] = file.TimeLastModified;
                            SPUser modifier = file.ModifiedBy;
                            if (modifier != null)
                            {
                                row["LastModifiedBy"] = modifier.LoginName;
                                row["LastModifiedBy_Name"] = modifier.Name;
                                row["ModifierUserId"] = modifier.ID;
                            }
                        }
                        dt.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "DuplicateFilesHolder: " + fileName + " " + ex.Message, Traverse.TraverseTimingSwitch);
                }
            }
        }
    }
}
