/*
 * Helpers for SharePoint Online through the client object model. One runs a keyword search and
 * writes each hit into DataRows, filling the OWNER column from the hit's path with GetNameUser.
 * Another lists a site's external users through the tenant API. IsExternal tests a login name
 * against such a list, which the caller must pass in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ControlPoint;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;
using System.IO;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.SharePoint.Client.Search.Query;
using galsaRio.Logic;


namespace ControlPoint.ThirdPartyWrapper
{
    public class HelperOnline
    {
        /// <summary>
        /// The search is queued and only runs on contextClient.ExecuteQuery, which fills
        /// results.Value. The first hit is written into the row passed in. Each later hit calls
        /// newrowAction with the current row and continues with the row it returns, so workrow ends
        /// as the last row written. With three hits, the caller's row plus two new rows are filled.
        /// With no hits, workrow is left untouched.
        /// </summary>
        public static void ExecuteQuery(ref ClientContext contextClient, string querySearch, string[] arrayProps, Func<DataRow,DataRow> newrowAction, string loginName, string userName, ref DataRow workrow)
        {
            KeywordQuery keywordQuery = new KeywordQuery(contextClient);
            
            keywordQuery.QueryText = querySearch;
            foreach (string prop in arrayProps)
            {
                keywordQuery.SelectProperties.Add(prop);
            }

            SearchExecutor searchExecutor = new SearchExecutor(contextClient);
            var results = searchExecutor.ExecuteQuery(keywordQuery);

            try
            {
                // An exception here is ignored and leaves results.Value unset, which the null
                // check below turns into no rows written.
                contextClient.ExecuteQuery();
            }
            catch (Exception)
            {
            }
            bool firstRowUsed = false;
            if (results.Value != null && results.Value.Count > 0)
            {
                foreach (ResultTable resultTable in results.Value)
                {
                    if (resultTable.ResultRows != null)
                    {
                        foreach (var resultRow in resultTable.ResultRows)
                        {
                            if (firstRowUsed)
                            {
                                workrow=newrowAction(workrow);
                            }
                            else
                            {
                                firstRowUsed = true;
                            }
                            workrow["USER"]=loginName;
                            workrow["USERNAME"] = userName;
                            // Missing Title or Path becomes "none". OWNER is derived from Path.
                            workrow["DOCNAME"] = resultRow.ContainsKey("Title") ? resultRow["Title"] : "none";
                            workrow["DOCURL"] = resultRow.ContainsKey("Path") ? resultRow["Path"] : "none";
                            workrow["OWNER"] = resultRow.ContainsKey("Path") ? GetNameUser(resultRow["Path"].ToString()) : "none";
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// A "#ext#" marker counts only at a position after the start, compared case-insensitively.
        /// Failing that, any list entry contained in userName marks the user external, and an empty
        /// entry matches every name.
        /// </summary>
        public static bool IsExternal(string userName, List<string> externalUsers)
        {
            bool external = false;
            if(userName.IndexOf("#ext#", StringComparison.CurrentCultureIgnoreCase) > 0)
            {
                external = true;
            }

            if(!external)
                external = externalUsers.Find(s => userName.Contains(s)) != null;

            return external;
        }

        /// <summary>
        /// The tenant is loaded first, then one page is requested: start position 0, page size 50,
        /// ascending. Only that page is read, so at most 50 names come back. An entry whose
        /// AcceptedAs read throws is skipped.
        /// </summary>
        public static List<string> GetExternalUsersFromSite(ref ClientContext context, string url)
        {
            List<string> lstExternalUsers = new List<string>();
            Office365Tenant tenant = new Office365Tenant(context);
            context.Load(tenant);
            context.ExecuteQuery();
            GetExternalUsersResults results = tenant.GetExternalUsersForSite(url, 0, 50, null, SortOrder.Ascending);
            context.Load(results, i => i.ExternalUserCollection);
            context.ExecuteQuery();

            foreach (ExternalUser eu in results.ExternalUserCollection)
            {
                try
                {
                    lstExternalUsers.Add(eu.AcceptedAs);
                }
                catch (Exception)
                {
                    
                }
            }

            return lstExternalUsers;
        }
        /// <summary>
        /// Only paths whose first segment is "personal" yield a name: the text before the first
        /// underscore of the second segment. For example, /personal/abc_x_com/Documents/f.docx
        /// splits into personal, abc_x_com, and so on, and returns "abc". Any other path returns an
        /// empty string. A relative or malformed url throws in the Uri constructor.
        /// </summary>
        private static string GetNameUser(string url)
        {
            
            string ownerName = string.Empty;                       
            Uri uri = new Uri(url);
            string localPath = uri.LocalPath;
            string sep = "/";
            bool fOk = false;
            if (localPath.Contains(sep))
            {
                string[] paths = localPath.Split(sep.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if ((paths != null) && (paths.Length > 1) && (paths[0] == "personal"))
                {
                    string docPath = paths[1];
                    sep = "_";
                    if (docPath.Contains(sep))
                    {
                        paths = docPath.Split(sep.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if ((paths != null) && (paths.Length != 0))
                        {
                            ownerName = paths[0];
                            fOk = true;
                        }
                    }
                }
            }
            return ownerName;
        }
    }
}
