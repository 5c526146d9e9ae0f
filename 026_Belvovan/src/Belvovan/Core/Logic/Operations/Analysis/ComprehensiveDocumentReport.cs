/*
 * Builds a per-user document report for each SharePoint web. For every login in the traversal's
 * auxiliary list that resolves in the web, every document library is searched for items the user
 * created, last modified or has checked out. The library's checked-out files are also matched by
 * user ID. Each hit becomes its own row, renewed from the incoming web row and added to that row's
 * table. ProcessAuxilliary must run first, because it fills the user list, the web GUID and the
 * profile filter values that later calls read; PostProcessReportData then cleans the login names
 * in the User column.
 */
namespace Belvovan.Core.Logic.Operations.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.SharePoint;
    using galsaRio.Logic;
    using Belvovan.SPAccessCore;
    using Belvovan.Core.Logic.CommonProcessing;
    using Microsoft.SharePoint.Administration;

    public class ComprehensiveDocumentReport : PermissionsOperationBase
    {
        public ComprehensiveDocumentReport()
        {
            ProcessCommonAux = false;
            InitUsersGroups = true;
            ProcessLists = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            ReqAllowUnsafeUpdates = true;
        }

        /// <summary>
        /// Every web contributes rows only through GetDocsForUser; include and blnContinue are not
        /// read here.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            GetDocsForUser(spweb, ref workRow);
        }

        private void GetDocsForUser(SPWeb spWeb, ref DataRow workRowOrig)
        {
            SPListCollection spLists = spWeb.Lists;

            SPUser user = null;

            // Logins that do not resolve to an SPUser in this web are skipped, so a user absent
            // from the web adds no rows for it.
            foreach (string strUser in this.trv.lstAux)
            {
                user = VersionCompatible.FindSPUserInSPWeb(spWeb, strUser);

                if (user != null)
                {
                    foreach (SPList list in spLists)
                    {
                        // An exact type comparison, so only plain document libraries qualify;
                        // subclasses of SPDocumentLibrary, such as picture libraries, are skipped
                        // along with ordinary lists.
                        if (list.GetType() == typeof(SPDocumentLibrary))
                        {
                            // The value carries the user's ID and display name; GetListItems
                            // matches first on its User and falls back to its LookupValue, the
                            // display name.
                            SPFieldUserValue fieldUserValue = new SPFieldUserValue(spWeb, user.ID, user.Name);

                            // A failure in any of one library's four passes ends that library
                            // only: an error row is added, rows already added stay, and the loop
                            // moves on to the next list.
                            try
                            {
                                #region get ones that were created
                                foreach (SPListItem spItem in GetListItems(SPBuiltInFieldId.Created_x0020_By, list, fieldUserValue))
                                {
                                    // Each matched item gets a fresh row; exactly one of the three
                                    // document-name columns is filled and the other two are
                                    // blanked, so the row shows which pass found it.
                                    DataRow workRow = this.trv.RenewRow(workRowOrig, SPLevel.LIST);
                                    workRow["CREATEDDOCNAME"] = spItem.DisplayName;
                                    workRow["MODIFIEDDOCNAME"] = string.Empty;
                                    workRow["CHECKEDOUTTODOCNAME"] = string.Empty;
                                    workRow["DOCURL"] = string.Format("{0}/{1}", spWeb.Url, spItem.Url);

                                    PopulateDocsForUser(spItem, strUser, list, workRow);
                                }
                                #endregion

                                #region get ones that were modified
                                foreach (SPListItem spItem in GetListItems(SPBuiltInFieldId.Modified_x0020_By, list, fieldUserValue))
                                {
                                    DataRow workRow = this.trv.RenewRow(workRowOrig, SPLevel.LIST);
                                    workRow["MODIFIEDDOCNAME"] = spItem.DisplayName;
                                    workRow["CREATEDDOCNAME"] = string.Empty;
                                    workRow["CHECKEDOUTTODOCNAME"] = string.Empty;
                                    workRow["DOCURL"] = string.Format("{0}/{1}", spWeb.Url, spItem.Url);

                                    PopulateDocsForUser(spItem, strUser, list, workRow);
                                }
                                #endregion

                                #region get ones that are checked out
                                foreach (SPListItem spItem in GetListItems(SPBuiltInFieldId.CheckoutUser, list, fieldUserValue))
                                {
                                    DataRow workRow = this.trv.RenewRow(workRowOrig, SPLevel.LIST);
                                    workRow["CHECKEDOUTTODOCNAME"] = spItem.DisplayName;
                                    workRow["MODIFIEDDOCNAME"] = string.Empty;
                                    workRow["CREATEDDOCNAME"] = string.Empty;
                                    workRow["DOCURL"] = string.Format("{0}/{1}", spWeb.Url, spItem.Url);

                                    PopulateDocsForUser(spItem, strUser, list, workRow);
                                }
                                #endregion

                                #region ones that are checked out

                                // This pass reads the library's CheckedOutFiles collection and
                                // keeps entries whose CheckedOutById equals the user's ID. It
                                // fills URL, USER and LISTNAME itself instead of calling
                                // PopulateDocsForUser.
                                foreach (SPCheckedOutFile file in (list as SPDocumentLibrary).CheckedOutFiles)
                                {
                                    if (file.CheckedOutById == user.ID)
                                    {
                                        DataRow workRow = this.trv.RenewRow(workRowOrig, SPLevel.LIST);
                                        workRow["CHECKEDOUTTODOCNAME"] = "### " + file.LeafName;
                                        workRow["MODIFIEDDOCNAME"] = string.Empty;
                                        workRow["CREATEDDOCNAME"] = string.Empty;

                                        Uri uri = new Uri(spWeb.Url);
                                        // Takes the scheme and host of the web's URL, then appends
                                        // the file URL.
                                        string webCollURL = string.Format("{0}/{1}", uri.GetLeftPart(UriPartial.Authority), file.Url);
                                        workRow["DOCURL"] = webCollURL;

                                        workRow["URL"] = file.Url.Replace(uri.LocalPath.TrimEnd('/') + "/", "/");
                                        workRow["USER"] = strUser;
                                        workRow["LISTNAME"] = list.ToString();

                                        workRow.Table.Rows.Add(workRow);
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // The error row copies the web row and records the full exception
                                // text in ERROR.
                                DataRow errorRow = this.trv.RenewRow(workRowOrig, SPLevel.LIST);
                                errorRow["ERROR"] = ex.ToString();
                                errorRow.Table.Rows.Add(errorRow);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// get the various types of list items based on field name and user value input
        /// </summary>
        private SPListItemCollection GetListItems(Guid fieldRefName, SPList list, SPFieldUserValue fieldUserValue)
        {
            // Runs a CAML Eq query on the given built-in user field, resolved to the list's
            // internal field name, across all folders (Recursive scope) and capped at
            // GetQueryLimit rows. The first query compares against the text of the value's User.
            // Only when it returns nothing is a second query run against LookupValue.
            // SecurityElement.Escape XML-escapes each value so characters like < or & cannot break
            // the query markup.
            SPQuery query = new SPQuery();
            query.RowLimit = CoreSPCompatible.GetQueryLimit();
            query.ViewAttributes = "Scope=\"Recursive\"";

            // for login name
            query.Query = "<Where><Eq><FieldRef Name='" + list.Fields[fieldRefName].InternalName + "'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(Convert.ToString(fieldUserValue.User)) + "</Value></Eq></Where>";
            SPListItemCollection items = list.GetItems(query);

            // if nothing is found, search on display name
            if (items.Count == 0)
            {
                SPQuery displayNameQuery = new SPQuery();
                displayNameQuery.RowLimit = CoreSPCompatible.GetQueryLimit();
                displayNameQuery.ViewAttributes = "Scope=\"Recursive\"";

                // for displayname
                displayNameQuery.Query = "<Where><Eq><FieldRef Name='" + list.Fields[fieldRefName].InternalName + "'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(fieldUserValue.LookupValue) + "</Value></Eq></Where>";
                items = list.GetItems(displayNameQuery);
            }

            return items;
        }

        /// <summary>
        /// Fills the columns shared by the three query passes and adds the row to its table, so it
        /// must be called after the pass-specific columns are set.
        /// </summary>
        private void PopulateDocsForUser(SPListItem item, string user, SPList list, DataRow workRow)
        {
            workRow["URL"] = item.Url;
            workRow["USER"] = user;
            workRow["LISTNAME"] = list.ToString();

            workRow.Table.Rows.Add(workRow);
        }

        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }

        /// <summary>
        /// sAuxilliary[0] holds semicolon-separated logins, lowercased before splitting, e.g.
        /// "DOM\Ann;dom\bob" gives dom\ann and dom\bob. Entry [1] is the web GUID, lowercased, and
        /// [2] and [3] are the profile property name and value. Later entries are read only when
        /// the array is long enough. An empty first entry returns null and skips loading AD groups.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Process
            if (sAuxilliary.Length > 1)
            {
                this.trv.sWebGuid = sAuxilliary[1].ToLower();
            }

            // ApplyProfilePropertiesFilter
            if (sAuxilliary.Length > 2)
            {
                this.userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[2]);
            }

            if (sAuxilliary.Length > 3)
            {
                this.userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[3]);
            }

            // return users
            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                List<string> users = new List<string>();

                users.AddRange(sAuxilliary[0].ToLower().Split(';'));

                // Load User ADGroups only for AD Users
                if (InitUsersGroups)
                {
                    this.trv.LoadUserADGroups(users);
                }

                return users;
            }

            return null;
        }

        /// <summary>
        /// Cleans the login names in the User column of the finished table.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            UserNameCleaner.CleanLoginNames(ref dt, new List<string> { "User" }, false);
        }
    }
}
