/*
 * Answers Active Directory group-membership questions and manages a database table of per-domain
 * credentials stored encrypted. Membership lookups use either AccountManagement principals or raw
 * LDAP DirectorySearcher queries, and GetUserADGroups can bind with a credentialed context from
 * GetSecurePrincipalContext. Credentials go through GetColValues, which fills one value per entry
 * of the shared colNames list: "Version" holds the encrypted domain, "ServerComment" the encrypted
 * user-and-password text, and every other column random filler. GetCredentialsFromDB finds a row
 * by re-encrypting the domain and comparing it with "Version". The façade methods at the end read,
 * save and delete rows for a grid with elevated privileges.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using galsaRio.Logic;
using xcStandardLib;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using System.Data.Common;
using Belvovan.Datalayer;
using Belvovan.Lib;
using quaveRex.Logic.CommonProcessing;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace Belvovan.Core.Logic
{ 
	/// <summary>
	/// All members are static. The only state they share is colNames, which the static constructor
	/// loads before any member runs.
	/// </summary>
	public static class ActDirGroupUserSupport
	{
        /// <summary>
        /// Column names of the credential table, in the order ADS.FillColNameList returns them.
        /// GetColValues, InsertEncryptedRec and UpdateEncryptedRec pair values with names purely by
        /// index, so this order decides which value lands in which column.
        /// </summary>
        private static List<string> colNames;
        /// <summary>
        /// Reads through to CoreCommon on every access and is not cached. It decides whether
        /// lookups bind with stored or operator credentials and whether GetSecurePrincipalContext
        /// validates them.
        /// </summary>
        public static bool useOperationsAccount
        {
            get
            {
                return CoreCommon.useOperationsAccount;
            }
        }
        /// <summary>
        /// Runs once, before the first static member is used, so colNames is set before
        /// GetColValues or the insert and update methods index into it.
        /// </summary>
        static ActDirGroupUserSupport()
        {
            FillColNameList();
        }
        
        private static void FillColNameList()
        {
            // The null guard means a second call keeps the existing list instead of reloading it.
            if (colNames == null)
            {
                colNames = ADS.FillColNameList();
            }
        }
        
        /// <summary>
        /// Joins the trimmed user name and the untrimmed password with a fixed separator;
        /// ParseCredentials splits on the same literal, so the two must stay identical. Null inputs
        /// become empty, so null and null give the separator alone.
        /// </summary>
        private static string GetSource(string uname, string upass)
        {
            string u = string.IsNullOrEmpty(uname) ? string.Empty : uname.Trim();
            string p = string.IsNullOrEmpty(upass) ? string.Empty : upass;
            string source = u + "%}>[);(=$~@^" + p;
            return source;
        }

        /// <summary>
        /// Splits at the first occurrence of the separator. For user "u1" and password "p1" the
        /// text is "u1", the separator, then "p1": index is 2, uname becomes "u1" and upass "p1".
        /// Both outputs are reset first, so text without the separator gives two empty strings, and
        /// a separator at the very end gives an empty password.
        /// </summary>
        private static void ParseCredentials(string unameANDupass, ref string uname, ref string upass)
        {
            string u = string.IsNullOrEmpty(unameANDupass) ? string.Empty : unameANDupass;
            int index = u.IndexOf("%}>[);(=$~@^");
            uname = string.Empty;
            upass = string.Empty;

            if(index >= 0)
            {
                uname = u.Substring(0, index);
                if(u.Length > (index + "%}>[);(=$~@^".Length))
                {
                    upass = u.Substring(index + "%}>[);(=$~@^".Length);
                }
            }
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter
        /// </summary>
        /// <param name="value">value to place in a filter</param>
        /// <returns>the escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty pass through unchanged. Other values are rewritten one character at a
            // time, so a*(b) becomes a\2a\28b\29 and is matched literally instead of as a wildcard
            // or a filter group.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var builder = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Clears blob first and turns null into empty text. It then encrypts the UTF-8 bytes with
        /// AES as set up by ADS.SetSMT and returns the ciphertext as Base64. GetCredentialsFromDB
        /// finds rows by encrypting the domain again, so that lookup matches only if encrypting the
        /// same text twice gives the same blob.
        /// </summary>
        public static void Encrypt(string source, ref string blob)
        {
            blob = string.Empty;
            string sourceVerified = string.IsNullOrEmpty(source) ? string.Empty : source;
            Byte[] sourceByte = System.Text.Encoding.UTF8.GetBytes(sourceVerified);

            AesManaged aesManaged = new AesManaged();
            // Decrypt sets up its AesManaged through the same call. A blob made here decrypts only
            // if both calls leave the algorithm in the same state.
            ADS.SetSMT(aesManaged);
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt,
                                        aesManaged.CreateEncryptor(),
                                        CryptoStreamMode.Write))
                {
                    csEncrypt.Write(sourceByte, 0, sourceByte.Length);
                    // FlushFinalBlock writes the last, padded block; reading the MemoryStream
                    // before it would give truncated ciphertext.
                    csEncrypt.FlushFinalBlock();
                    csEncrypt.Close();
                    // The bytes are read after the CryptoStream is closed; MemoryStream.ToArray
                    // still returns the buffered data on a closed stream.
                    blob = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt: it Base64-decodes the blob, decrypts it through a write-mode
        /// CryptoStream into a MemoryStream, and reads the result as UTF-8. Unlike Encrypt, it does
        /// not turn null into empty, so blob must be valid Base64. On a malformed blob the call
        /// throws and source stays empty.
        /// </summary>
        public static void Decrypt(string blob, ref string source)
        {
            source = string.Empty;

            Byte[] encryptedMessage = Convert.FromBase64String(blob);
            AesManaged aesManaged = new AesManaged();
            ADS.SetSMT(aesManaged);

            using (MemoryStream msDecrypt = new MemoryStream())
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt,
                                         aesManaged.CreateDecryptor(),
                                         CryptoStreamMode.Write))
                {
                    csDecrypt.Write(encryptedMessage, 0, encryptedMessage.Length);
                    // FlushFinalBlock processes the final block and its padding, so a corrupted or
                    // foreign blob fails here.
                    csDecrypt.FlushFinalBlock();
                    csDecrypt.Close();
                    source = System.Text.Encoding.UTF8.GetString(msDecrypt.ToArray()); ;
                }
            }
        }

        /// <summary>
        /// Returns all groups that a user is part of within the specified windows identity
        /// </summary>
        /// <param name="userName">windows domain\username</param>
        /// <param name="getAllGroupNames">Whether or not to return all unique group values or to filter and strip names based on whether the group is within the user's domain</param>
        /// <returns>List of groups which the user is part of</returns>
        public static List<string> GetAnyGroupsForUser(string userName, bool getAllGroupNames)
        {
            string[] splitGroup = null;
            System.Collections.Generic.List<string> lstGroups = null;
            userName = CoreSPCompatible.DeClaimName(userName);
            // When getAllGroupNames is true, no Windows identity is fetched, so the AD branch
            // below is always taken. Only the filtered mode can use the identity's groups.
            var windowsIdentity = getAllGroupNames ? null : CoreCommon.getWindowsIdentity(userName);
            if(windowsIdentity == null) // clearly this user is not in OCS site collection
            {
                // hack for AD users in Claims site - switch to AD from user name
                splitGroup = userName.Split('\\');
                
                if(splitGroup.Length == 2)
                {
                    lstGroups = GetUserADGroups(splitGroup[1], splitGroup[0], getAllGroupNames);
                }
                else
                {
                    // not a trusted domain user?
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("GetAnyGroupsForUser - User not in two parts, missing domain?"), Traverse.TraverseTimingSwitch);
                }
            }
            else
            {
                // Groups come from the Windows identity through CoreCommon. This branch only runs
                // when getAllGroupNames is false.
                lstGroups = CoreCommon.GetWindowsGroups(windowsIdentity);
            }

            // Can be null when the name did not split into exactly two parts, so callers must
            // check.
            return lstGroups;
        }
        /// <summary>
        /// Checks all the AD groups for a user
        /// </summary>
        /// <param name="username">The username to look for</param>
        /// <returns>all the groups the user has access to</returns>
        public static List<string> GetUserADGroups(string username, string domain,bool getAllGroupNames)
        {
            List<string> groups = new List<string>();
            // Built-in account domains get an empty list before any directory call. The check is
            // by prefix and ignores case.
            if (domain.ToLower().StartsWith("nt authority") || domain.ToLower().StartsWith("sharepoint"))
            {
                return groups;
            }
            // The ByPassWindowsIdentity setting sends the request to the plain LDAP search
            // instead, which ignores getAllGroupNames.
            if (SNames.IsTrue("ByPassWindowsIdentity"))
                return GetUserADGroupsProduceNoLogonEvents(username, domain);
            
            // The lookup runs in an elevated delegate that fills the captured groups list. A
            // return inside it only leaves the delegate, so the method still returns whatever was
            // collected, possibly nothing.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                List<GroupPrincipal> adUserGroups = new List<GroupPrincipal>();
                PrincipalContext adDomain = null;
				try
				{
					// skip domains that contain white space
					if (!domain.Any(char.IsWhiteSpace))
					{
						// A domain containing whitespace, or one whose context cannot be created,
						// leaves adDomain null. The check just below then ends the delegate with
						// an empty result.
						adDomain = new PrincipalContext(ContextType.Domain, domain);
					}
				}
				catch (Exception exc)
				{
					//the domain must be no where
					var err = exc.Message;
					var message = "Domain: " + domain + ":" + exc.Message;
					LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, message, Traverse.TraverseTimingSwitch);
				}
                if (adDomain == null) { return; }

                // if we are using the operations account to query, change the principal context passed to GetSecurePrincipalContext
                PrincipalContext userDomain = null;
                // In operations mode the plain context is disposed and replaced by one bound with
                // stored or operator credentials. Otherwise the plain context is used itself and
                // disposed at the end.
                if (useOperationsAccount)
                {
                    userDomain = GetSecurePrincipalContext(domain);
                    adDomain.Dispose();
                }
                else
                {
                    userDomain = adDomain;
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetUserADGroups userDomain object - name: " + userDomain.Name.ToString()), Traverse.TraverseTimingSwitch);
                UserPrincipal userPrincipal = null;
                try
                {
                    // A failed lookup is logged and treated like a user not found: no groups are
                    // added.
                    userPrincipal = UserPrincipal.FindByIdentity(userDomain, IdentityType.SamAccountName, username);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("GetUserADGroups FindByIdentity failed for {0} ", username) + ex.ToString(), Traverse.TraverseTimingSwitch);
                }
                string processGroup = "";
                if (userPrincipal != null)
                {
                    // GetAuthorizationGroups returns security groups, nested ones included.
                    foreach (var principal in userPrincipal.GetAuthorizationGroups())
                    {
                        processGroup = "";
                        // Only a NoMatchingPrincipalException raised while reading one group's
                        // names is caught and logged, so the remaining groups are still processed;
                        // other exceptions leave the delegate.
                        try
                        {
                            /*
                             * Previously in SPAccess we weren't concerned with permission to manage Profile properties, only AD Groups.
                             * ".SAMAccountName" is unique across the directory even for subfolders / OU's. ".Name" is not.
                             * ".SamAccountName" is limited to 256 chars and will not accept '/' '\' so will have to strip those.
                             * If necessary, we could add logic to append Domain:password, etc. Fortunately this is so far unneeded.
                             */
                            if (!getAllGroupNames)
                            {
                                // Filtered mode adds one name per group: the display name, or else
                                // the domain and Name joined by a backslash. With domain "corp"
                                // and a group Readers that has no display name, "corp\Readers" is
                                // added. The same text can be added twice if two groups resolve to
                                // it.
                                if (!string.IsNullOrEmpty(principal.DisplayName))
                                {
                                    processGroup = principal.DisplayName;
                                }
                                else if (!string.IsNullOrEmpty(principal.Name))
                                {
                                    processGroup = domain + @"\" + principal.Name;
                                }
                                if (!string.IsNullOrEmpty(processGroup))
                                {
                                    groups.Add(processGroup);
                                }
                            }
                            else
                            {
                                // All-names mode can add up to three entries per group: the
                                // display name, the Name prefixed with the domain, and the
                                // sAMAccountName. Display and account names are skipped when the
                                // list already holds them.
                                if (!string.IsNullOrEmpty(principal.DisplayName) && !groups.Contains(principal.DisplayName))
                                {
                                    groups.Add(principal.DisplayName);
                                }
                                if (!string.IsNullOrEmpty(principal.Name) && !groups.Contains(principal.Name))
                                {
                                    groups.Add(domain + @"\" + principal.Name);
                                }
                                if (!string.IsNullOrEmpty(principal.SamAccountName) && !groups.Contains(principal.SamAccountName))
                                {
                                    groups.Add(principal.SamAccountName);
                                }
                            }
                        }
                        catch (NoMatchingPrincipalException e)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("GetUserADGroups:2: Getting a group for a user failed for {0} ", username) + e.ToString(), Traverse.TraverseTimingSwitch);
                        }
                    }
                    userPrincipal.Dispose();
                }
                // userDomain is either the operations context or adDomain itself, so this disposes
                // whichever context was used.
                userDomain.Dispose();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("GetUserADGroups at end " + groups.Count.ToString() + " groups found for user " + username), Traverse.TraverseTimingSwitch);
            });
            return groups;
        }

        public static List<string> GetUserADGroupsProduceNoLogonEvents(string username, string domain)
        {
            /*
             * To say nothing...
             * We don't have the patience to keep track of all the AD Security configurations that could be set and can't afford slow performance.
             * The AM way (used previously in SPAccess) produces a LOT of logon events (Type 3, 4624)
             * ...and so far the more direct AD association using the 'memberOf' property remains unimplemented and doesn't supply nested groups.
             */
            List<string> properGroupListForUser = new List<string>();
            // Any failure, such as an unreachable domain, is logged at Info level and returns
            // whatever was collected, usually an empty list.
            try
            {
                DirectoryEntry groupResult = null;
                // Binds to the domain root with the process's own credentials; nothing from the
                // stored credential table is used here.
                DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + domain);
                var groupSearch = new DirectorySearcher(directoryEntry);
                // could add user search as well, but just go for groups for now 
                groupSearch.Filter = "(&(objectClass=group)" + "(sAMAccountName=" + EscapeLdapFilterValue(username) + "))"; // filtering by sAMAccountName hopefully guards against odd group names like '#ExchangeEnterpriceServers'
                // Subtree scope searches everything below the domain root. The filter matches
                // group objects whose sAMAccountName equals the escaped name passed in.
                groupSearch.SearchScope = SearchScope.Subtree;

                using (var results = groupSearch.FindAll())
                {
                    if (results.Count != 0)
                    {
                        foreach (var searchResult in results)
                        {
                            groupResult = ((SearchResult)searchResult).GetDirectoryEntry();
                            // Each hit is added as its directory entry's Name, lowercased.
                            properGroupListForUser.Add(groupResult.Name.ToLower());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Unable to get groups for domain '" + domain + "' " + e.Message, Traverse.TraverseTimingSwitch);
            }
            return properGroupListForUser;
        }


        /// <summary>
        /// Given a windows domainname and say username, get all the groups this user is a member of (nested hierarchy of groups), so as to find the parent windows group
        /// </summary>
        /// <param name="domain">Windows domain (active directory domin name)</param>
        /// <param name="userName">Windows user name (users AD username)</param>
        /// <returns>List<string></returns>
        public static List<string> GetAllADGroupsForUser(string domain, string userName)
        {
            // Returns the user's direct groups and every group above them, found by walking
            // memberOf upward from each direct group.
            List<string> groups = new List<string>();

            // A domain containing whitespace skips all queries and returns an empty list.
            if (!domain.Any(char.IsWhiteSpace))
            {
                using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain, domain))
                using (UserPrincipal up = UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, userName))
                using (DirectoryEntry root = new DirectoryEntry(string.Format("LDAP://{0}", domain)))
                {
                    // An unknown user returns an empty list; the using blocks still dispose the
                    // context and the root entry.
                    if (up == null)
                        return groups;
                    DirectorySearcher dSearcher = new DirectorySearcher(root);
                    // Direct groups are found by matching the user's escaped DN against each
                    // group's member attribute. cn, samaccountname and memberOf are loaded because
                    // GetUserGroupsRecursive reads all three.
                    dSearcher.Filter = "(&(objectClass=group)(member=" + EscapeLdapFilterValue(up.DistinguishedName) + "))";
                    dSearcher.PropertiesToLoad.Add("cn");
                    dSearcher.PropertiesToLoad.Add("samaccountname");
                    dSearcher.PropertiesToLoad.Add("memberOf");

                    using (SearchResultCollection results = dSearcher.FindAll())
                    {
                        foreach (SearchResult sr in results)
                        {
                            // Recursively search for groups
                            GetUserGroupsRecursive(groups, sr, root);
                        }
                    }
                }
            }
            return groups;
        }

        private static void GetUserGroupsRecursive(List<string> groups, SearchResult sr, DirectoryEntry de)
        {
            // Null means the parent-group search found nothing, and that branch of the walk simply
            // ends.
            if (sr == null)
                return;
            // Names a group by cn, falling back to samaccountname when cn is empty.
            string cn = (string)sr.Properties["cn"][0];
            if (string.IsNullOrEmpty(cn))
                cn = (string)sr.Properties["samaccountname"][0];
            // A name already in the list has been walked already, so it and its parents are skipped.
            // Only the recursion through memberOf moves the walk upward.
            if (groups.Contains(cn))
                return;
            groups.Add(cn);
            foreach (string group in sr.Properties["memberof"])
            {
                // Pulls the first value out of a DN. For "CN=Admins,OU=Groups,DC=corp" the '=' is
                // at 2 and the next ',' at 9, so Substring(3, 6) gives "Admins".
                int cnpos = group.IndexOf("=", 1);
                if (cnpos > 0)
                {
                    int cpos1 = group.IndexOf(",", cnpos + 1);
                    string grpname = group.Substring(cnpos + 1, cpos1 - cnpos - 1);

                    DirectorySearcher dSearcher = new DirectorySearcher(de);
                    // The extracted name is searched as either cn or samaccountname, and only the
                    // first match is followed, so two groups with that name lead to one.
                    dSearcher.Filter = "(&(objectClass=group)(|(cn=" + EscapeLdapFilterValue(grpname) + ")(samaccountname=" + EscapeLdapFilterValue(grpname) + ")))";
                    dSearcher.PropertiesToLoad.Add("cn");
                    dSearcher.PropertiesToLoad.Add("samaccountname");
                    dSearcher.PropertiesToLoad.Add("memberOf");

                    // FindOne returns null when nothing matches, and the recursive call treats
                    // null as the end of the branch.
                    SearchResult sResult = dSearcher.FindOne();
                    GetUserGroupsRecursive(groups, sResult, de);
                }
            }
        }
        /// <summary>
        /// function to retrieve distinguised name
        /// </summary>
        /// <param name="directoryEntry">DireoctoryEntry</param>
        /// <param name="groupName">group name to retrieve distinguised name.</param>
        /// <returns>string</returns>
        public static string  GetGroupDistinguishedName (DirectoryEntry directoryEntry, string groupName)
        {
            // Returns an empty string when no group has that name; otherwise the first match's
            // distinguishedName.
            string returnDN = "";
            // Matches on the name attribute, with the group name escaped so that any wildcard in
            // it is taken literally.
            string filter = string.Format("(&(objectClass=group)(name={0}))", EscapeLdapFilterValue(groupName));
            string[] properties = new string[1] { "distinguishedName" };
            using (var searcher = new DirectorySearcher(directoryEntry, filter, properties))
            {
                SearchResult sr = searcher.FindOne();
                if (sr != null)
                {
                    returnDN = sr.Properties["distinguishedName"][0].ToString();
                }
            }
            return returnDN;
        }

        /// <summary>
        /// Test whether a AD user has the permission in the ad group
        /// </summary>
        /// <param name="domainName">domain name</param>
        /// <param name="groupName">group name</param>
        /// <param name="userName">user name</param>
        /// <returns>whether user has permission.</returns>
        public static bool DoesUserHavePermsViaAdUsersByGroup(string domainName, string groupName, string userName)
        {
            // Test if user is already in group
            bool retVal = false;
            // The domain root entry is the search root for both the DN lookup and the membership
            // walk, and it is disposed after the check.
            using (var adDomainDirectoryEntry = new DirectoryEntry(@"LDAP://" + domainName))
            {
                // Get group distinguished name by searching DirectoryEntry.
                string groupDn = GetGroupDistinguishedName(adDomainDirectoryEntry, groupName);
                var searchedGroups = new List<String>();
                var searchedUsers = new List<String>();
                // Collects every user reachable through the group and its nested groups, then
                // compares names ignoring case. searchedUsers holds sAMAccountNames, so only an
                // account name can match, not a display name.
                GetUsersRecursively(adDomainDirectoryEntry, groupDn, searchedGroups, searchedUsers);
                retVal = searchedUsers.Any(user => user.ToLower() == userName.ToLower());
            }

            return retVal;
        }
        /// <summary>
        /// get recursively AD users by check if user is member of the group recursively.
        /// </summary>
        /// <param name="searchRoot">DirectoryEntry of a base group</param>
        /// <param name="groupDn">Group's disintguased name in AD</param>
        /// <param name="searchedGroups">the searched groups so far</param>
        /// <param name="searchedUsers">the searched users so far</param>
        public static void GetUsersRecursively(DirectoryEntry searchRoot, string groupDn, List<string> searchedGroups, List<string> searchedUsers)
        {
            //Process the subGroups
            foreach (SearchResult resultForGroupInGroup in GetMembers(searchRoot, groupDn, "group"))
            {
                // The name is upper-cased so the visited check ignores case. A group already in
                // searchedGroups is skipped, which stops cyclic nesting from recursing forever.
                string accountName = ((string)resultForGroupInGroup.Properties["sAMAccountName"][0])
                    .ToUpperInvariant();
                if (searchedGroups.Contains(accountName)) { continue; }
                searchedGroups.Add(accountName);
                string dn = (string)resultForGroupInGroup.Properties["distinguishedName"][0];
                // Depth-first: a subgroup's members are collected before its next sibling subgroup
                // is read.
                GetUsersRecursively(searchRoot, dn, searchedGroups, searchedUsers);
            }

            //Process the users
            foreach (SearchResult resultForUserInGroup in GetMembers(searchRoot, groupDn, "user"))
            {
                // Each user is recorded once, upper-cased; a user found through two groups is kept
                // once.
                string accountName = ((string)resultForUserInGroup.Properties["sAMAccountName"][0])
                    .ToUpperInvariant();
                if (searchedUsers.Contains(accountName))
                {
                    continue;
                }
                searchedUsers.Add(accountName);
            }
        }
        public static IEnumerable<SearchResult> GetMembers(DirectoryEntry searchRoot, string groupDn, string objectClass)
        {
            // An iterator: no search runs until the caller enumerates. The searcher and results
            // are disposed when enumeration finishes or the enumerator is disposed.
            using (var searcher = new DirectorySearcher(searchRoot))
            {
                // objectClass is inserted unescaped while the DN is escaped; the callers here pass
                // only "group" or "user".
                searcher.Filter = "(&(objectClass=" + objectClass + ")(memberOf=" + EscapeLdapFilterValue(groupDn) + "))";
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.AddRange(new string[] { "objectGUID", "sAMAccountName", "distinguishedName" });
                searcher.Sort = new SortOption("sAMAccountName", SortDirection.Ascending);
                // A non-zero PageSize turns on paged searching, so the results are fetched from
                // the server in pages. SizeLimit 0 sets no limit on the client side. Results
                // arrive sorted by sAMAccountName.
                searcher.PageSize = 1000;
                searcher.SizeLimit = 0;

                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        yield return result;
                    }
                }
            }
        }
        /// <summary>
        /// test if a AD user has the permission in the AD group
        /// </summary>
        /// <param name="domainName">domain name</param>
        /// <param name="groupName">group name</param>
        /// <param name="userName">user name</param>
        /// <returns>whether user has the permission</returns>
        public static bool GetListOfAdUsersByGroupAndTest(string domainName, string groupName, string userName)
        {
            // Test if user is already in group
            bool retVal = false;
            // Works in two stages. First it scans every user's direct memberOf values; if that
            // finds nothing, IsUserMemberOfTheGroup checks nested membership. If the domain search
            // fails, the method returns false without trying the second stage.
            bool validDomain = true;
            using (DirectorySearcher adSearch = new DirectorySearcher(new DirectoryEntry(@"LDAP://" + domainName)))
            {
                // Loads every user with at least one memberOf value, so this stage reads the whole
                // user population of the domain.
                string attrFilter = @"(&(objectCategory=person)(objectClass=user)(memberOf=*))";
                adSearch.Filter = attrFilter;

                adSearch.PropertiesToLoad.Add("memberOf");
                adSearch.PropertiesToLoad.Add("name");
                adSearch.PropertiesToLoad.Add("samaccountname");
                // upper and lower groups are ignored in AD
                string groupPath = @"cn=" + groupName.ToLower() + @",";
                SearchResultCollection searchResults = null;
                try
                {
                    searchResults = adSearch.FindAll();
                }
                catch (Exception e)
                {
                    validDomain = false;
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info,
                        "Unable to process groups or users for domain '" + domainName + "' " + e.Message,
                        Traverse.TraverseTimingSwitch);
                }

                if (!validDomain) { return retVal; }
                string memberOfAttr = string.Empty;
                string adName = string.Empty;
                string antName = string.Empty;
                string user = userName.ToLower();
                try
                {
                    foreach (SearchResult result in searchResults)
                    {
                        foreach (string attr in result.Properties["memberOf"]) 
                        {
                            memberOfAttr = attr.ToLower();
                            // A substring test on the lowercased memberOf DN. Group "Sales"
                            // becomes "cn=sales," and matches "cn=sales,ou=groups,dc=corp". The
                            // trailing comma keeps it from matching "cn=salesteam,".
                            if (memberOfAttr.Contains(groupPath))
                            {
                                adName = result.Properties["name"][0].ToString().ToLower();
                                antName = result.Properties["samaccountname"][0].ToString().ToLower();
                                // A user matches by name or by sAMAccountName, ignoring case, and
                                // the first match ends both loops.
                                if (string.Compare(adName, user, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                    string.Compare(antName, user, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    retVal = true;
                                    break;
                                }
                            }
                        }
                        if (retVal)
                        {
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format(@"Unable find user {0} and process  group: {1} , user {2}  from domain {3} : {4}",
                        user, memberOfAttr, adName, domainName, e.Message);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, errorMessage, Traverse.TraverseTimingSwitch);
                    // Errors during the scan are logged and rethrown, wrapped with the user, the
                    // last memberOf value and the last name seen.
                    throw new Exception(errorMessage, e);
                }
                finally
                {
                    // Disposes the result collection on success and on error; the early return
                    // above means it is not null here.
                    searchResults.Dispose();
                }
            }

            if (!retVal)
            {
                // Reached only when no direct membership was found; it covers groups reached
                // through nesting.
                retVal = IsUserMemberOfTheGroup(domainName, groupName, userName);
            }
            return retVal;
        }
        public static bool IsUserMemberOfTheGroup(string domainName, string groupName, string userName)
        {
            // Returns false when the domain contains whitespace, the user is not found, the user
            // has no groups, or any exception occurs; exceptions are logged.
            bool retVal = false;
            try
            {
                if (!domainName.Any(char.IsWhiteSpace))
                {
                    PrincipalContext adDomain = new PrincipalContext(ContextType.Domain, domainName);
                    UserPrincipal upUser = UserPrincipal.FindByIdentity(adDomain, IdentityType.SamAccountName, userName);
                    if (upUser == null)
                        return false;

                    using (DirectorySearcher adSearch = new DirectorySearcher(new DirectoryEntry(@"LDAP://" + domainName)))
                    {
                        var distiguistName = upUser.DistinguishedName;
                        // Gets every group returned for the user's DN as pairs of DN and
                        // sAMAccountName.
                        var nestedGroups = GetUserMemberOfThegroup(adSearch, distiguistName);
                        if (nestedGroups.Count > 0)
                        {
                            // The group is looked up by account name. If found, membership is
                            // decided by comparing DNs; otherwise groupName is compared with each
                            // group's sAMAccountName. Both comparisons ignore case.
                            UserPrincipal upGroup = UserPrincipal.FindByIdentity(adDomain, IdentityType.SamAccountName, groupName);
                            if (upGroup != null)
                            {
                                retVal = nestedGroups.Any(x => string.Compare(upGroup.DistinguishedName, x.Key, StringComparison.InvariantCultureIgnoreCase) == 0);
                            }
                            else
                            {
                                retVal = nestedGroups.Any(x => string.Compare(groupName, x.Value, StringComparison.InvariantCultureIgnoreCase) == 0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message,
                    Traverse.TraverseTimingSwitch);
            }
            return retVal;
        }

        /// <summary>
        /// Get get all First nested dept groups of the user
        /// </summary>
        /// <param name="adSearch">DiectorySearch.</param>
        /// <param name="distiguistName">user's distiguistname</param>
        /// <returns>List of nested grouops of the user.</returns>
        private static List<KeyValuePair<string, string>> GetUserMemberOfThegroup(DirectorySearcher adSearch, string distiguistName)
        {
            // Test already in group
            string groupOID = @"1.2.840.113556.1.4.1941";
            // The member clause uses the matching rule held in groupOID, with the user's escaped
            // DN as the value.
            string attrFilter = string.Format(@"(&(objectClass=group)(member:{0}:= {1}))", groupOID, EscapeLdapFilterValue(distiguistName));
            adSearch.Filter = attrFilter;
            // These properties are added to the caller's searcher, so its Filter and
            // PropertiesToLoad stay changed for any later use.
            adSearch.PropertiesToLoad.Add("name");
            adSearch.PropertiesToLoad.Add("samaccountname");
            adSearch.PropertiesToLoad.Add("distinguishedname");

            var groupsSearchedSoFar = new List <KeyValuePair <string, string>>();
            try
            {
                using (SearchResultCollection searchResults = adSearch.FindAll())
                {
                    foreach (SearchResult result in searchResults)
                    {
                        string groupSamAccount = result.Properties["samaccountname"][0].ToString();
                        string groupName = result.Properties["name"][0].ToString();
                        string dn = result.Properties["distinguishedname"][0].ToString();
                        // Key is the group's DN and Value its sAMAccountName;
                        // IsUserMemberOfTheGroup compares against one or the other.
                        var group = new KeyValuePair<string, string>(dn, groupSamAccount);
                        groupsSearchedSoFar.Add(group);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed search is logged and the pairs gathered so far are returned, so callers
                // get a list rather than an exception.
                var message = string.Format("Get Nested Groups: '{0}'  get : {1}", distiguistName, e.Message);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, Traverse.TraverseTimingSwitch);
            }
            return groupsSearchedSoFar;
        }
        
        /// <summary>
        /// Given a searcher and a user name say, john doe output all AD domain AD user entry
        /// Only Type DN is extracted as other attributes or not interested.
        /// Username can either be his user name or Display name (displayname) on AD.
        /// </summary>
        /// <param name="adSearch">an instance of DirectorySearcher</param>
        /// <param name="userName">full (JoeDoe) or part of the user name(Jo*)</param>
        /// <returns>List<string></returns>
        private static List<string> GetUsersADMatch(DirectorySearcher adSearch, string userName)
        {
            // Get list of users in a AD group
            List<string> adDomainADUsersList = new List<string>();
            // userName is trimmed but left unescaped, so a '*' in it works as a wildcard. A user
            // matches on either samaccountname or displayname.
            string attrFilter = string.Format(@"(&(objectCategory=person)(objectClass=user)(|(samaccountname={0})(Displayname={0})))",
                userName.Trim());
            adSearch.Filter = attrFilter;
            // Properties are added to the caller's searcher; only distinguishedName is read back.
            adSearch.PropertiesToLoad.Add("name");
            adSearch.PropertiesToLoad.Add("samaccountname");
            adSearch.PropertiesToLoad.Add("displayname");
            adSearch.PropertiesToLoad.Add("distinguishedName");

            try
            {
                using (SearchResultCollection searchResults = adSearch.FindAll())
                {
                    foreach (SearchResult result in searchResults)
                    {
                        foreach (object attr in result.Properties["distinguishedName"]) 
                        {
                            var distinguishedName = attr.ToString();
                            // DNs are kept once each, in the order found.
                            if (!adDomainADUsersList.Contains(distinguishedName))
                            {
                                adDomainADUsersList.Add(distinguishedName);
                           }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Search errors are logged and the list gathered so far is returned.
                var message = string.Format("Search DC Name for : '{0}'   get : {1}", userName, e.Message);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, Traverse.TraverseTimingSwitch);
            }
            return adDomainADUsersList;
        }
        
        /// <summary>
        /// Checks for all the ADgroups for a parsed domain without looking into the UserName
        /// </summary>
        /// <param name="domain">domain name without the affixed \</param>
        /// <returns>returns a list of all the groups inspite of the user</returns>
        public static List<string> GetADGroups(string domain)
        {
            // Lists every group in the domain as lowercased entry names. An unreachable domain is
            // logged at Info level and gives an empty list.
            List<string> ADGroups = new List<string>();
            try
            {
                DirectoryEntry groupResult = null;
                DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + domain);
                var groupSearch = new DirectorySearcher(directoryEntry);
                // could add user search as well, but just go for groups for now 
                groupSearch.Filter = "(objectClass=group)";
                groupSearch.SearchScope = SearchScope.Subtree;

                using (var results = groupSearch.FindAll())
                {
                    if (results.Count != 0)
                    {
                        foreach (var searchResult in results)
                        {
                            groupResult = ((SearchResult)searchResult).GetDirectoryEntry();
                            ADGroups.Add(groupResult.Name.ToLower());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Unable to get groups for domain '" + domain + "' " + exc.Message, Traverse.TraverseTimingSwitch);
            }
            return ADGroups;
        }

        /// <summary>
        /// Simple method to add a user to a group in AD
        /// </summary>
        /// <param name="userDn">distinguished name of the user to add to the group</param>
        /// <param name="groupDn">distinguished name of the group the user is to be added to</param>
        public static void AddAdUserToAdGroup(string userDn, string groupDn)
        {
            // Binds to the group by DN, appends the user's DN to its member values and commits.
            // Only a DirectoryServicesCOMException is logged and swallowed; any other exception
            // reaches the caller.
            try
            {
                DirectoryEntry groupEntry = new DirectoryEntry("LDAP://" + groupDn);
                groupEntry.Properties["member"].Add(userDn);
                groupEntry.CommitChanges();
                groupEntry.Close();
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, e.ToString(), Traverse.TraverseTimingSwitch,
                    LocationIntegerIndicators.Line493);
            }
        }

        /// <summary>
        /// Simple method to disable a user in AD
        /// </summary>
        /// <param name="user">domain\username of the user to disable</param>
        public static void DisableADUser(string user)
        {
            // this is the AD User
            try
            {
                var splitUser = CoreSPCompatible.DeClaimName(user).Split('\\');
                string domain = splitUser[0];
                string userName = splitUser[1];

                DirectoryEntry userRoot = new DirectoryEntry("LDAP://" + domain);
                DirectorySearcher searcher = new DirectorySearcher(userRoot);
                string searchFilter = "(sAMAccountName=" + EscapeLdapFilterValue(userName) + ")";
                searcher.Filter = searchFilter;
                SearchResult result = searcher.FindOne();
                DirectoryEntry userEntry = result.GetDirectoryEntry();
                try
                {
                    var userFlags = (int)userEntry.Properties["userAccountControl"].Value;
                    // ORs bit 0x2 into the current userAccountControl value, leaving every other
                    // flag as it was, and then commits.
                    userEntry.Properties["userAccountControl"].Value = userFlags | 0x2;
                    userEntry.CommitChanges();
                    userEntry.Close();
                }
                catch (System.DirectoryServices.DirectoryServicesCOMException e)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, e.ToString(), Traverse.TraverseTimingSwitch,
                        LocationIntegerIndicators.Line491);
                    // A COM error is logged here, rethrown, and logged again by the outer handler
                    // before it reaches the caller.
                    throw;
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, e.ToString(), Traverse.TraverseTimingSwitch,
                    LocationIntegerIndicators.Line492);
                throw;
            }
        }

        /// <summary>
        /// Returns a random random int between min and max
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private static int GetRandomInt(int min, int max)
        {
            // Creates a new Random on each call after a 1 ms pause. The upper bound is exclusive,
            // as with Random.Next.
            System.Threading.Thread.Sleep(1);
            var rand = new Random();
            return rand.Next(min, max);
        }
        /// <summary>
        /// Returns a random random int between min and max
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private static int GetRandomInt(Random random, int min, int max)
        {
            // Uses the caller's Random, which GetColValues shares across all its filler. max is
            // exclusive, so (30, 120) gives 30 to 119.
            return random.Next(min, max);
        }
        /// <summary>
        /// Returns a random string based upon the ascii positions 32 through 126
        /// </summary>
        /// <param name="Size"></param>
        /// <returns></returns>
        private static string GetRandomString(Random random , int size)
        {
            // Draws characters 32 to 125, since 126 is excluded by Random.Next. Only the first and
            // last positions are redrawn when they come up as a space, up to 1000 times, after
            // which '?' is used; inner spaces stay. Size 0 gives an empty string, and size 1
            // treats its one character as both ends.
            var builder = new System.Text.StringBuilder();
            char ch;
            int iAttempt;
            for (int i = 0; i < size; i++)
            {
                ch = System.Convert.ToChar(GetRandomInt(random, 32, 126));
                if ((i == 0) || (i == size - 1))
                {
                    iAttempt = 1;
                    while ((ch == ' ') && (iAttempt <= 1000))
                    {
                        ch = System.Convert.ToChar(GetRandomInt(random, 32, 126));
                        iAttempt = iAttempt + 1;
                        if ((ch == ' ') && (iAttempt > 1000))
                        {
                            ch = '?';
                        }
                    }
                }
                builder.Append(ch);
            }
            return builder.ToString();
        }

        private static List<string> GetColValues(string domain, string uname, string upass)
        {
            // Builds one value per entry of colNames, in the same order. "Version" gets the
            // encrypted lowercased domain, "ServerComment" the encrypted text from GetSource, and
            // any other column a random printable string of 30 to 119 characters. With colNames
            // ["Version","ServerComment","Notes"], the result is the encrypted domain, the
            // encrypted credentials, then filler.
            List<string> colVals = new List<string>();
            string domainParam = string.IsNullOrEmpty(domain) ? string.Empty : domain.Trim();
            // Trimmed and lowercased the same way GetCredentialsFromDB does it, so the lookup key
            // encrypted there matches the stored Version value.
            domainParam = domainParam.ToLower();
            string blobToStore = string.Empty;
            string source = GetSource(uname, upass);
            string colName;
            int strLen = 0;
            Random random = new Random();
            for (int i = 0; i < colNames.Count; i++)
            {
                colName = colNames[i];
                if (colName == "Version")
                {
                    Encrypt(domainParam, ref blobToStore);
                }
                else if (colName == "ServerComment")
                {
                    Encrypt(source, ref blobToStore);
                }
                else
                {
                    // Filler length and characters come from the one Random created above, so
                    // consecutive columns draw from the same sequence.
                    strLen = GetRandomInt(random, 30, 120);
                    blobToStore = GetRandomString(random, strLen);
                }
                colVals.Add(blobToStore);
            }
            return colVals;
        }

        public static void GetCredentialsFromDB(string domain, ref string uname, ref string upass)
        {
            // Normalises and encrypts the domain, uses the blob as the key for
            // GetEncryptedValByEncrDomain, then decrypts and splits the stored blob. Both outputs
            // are cleared first, so an unknown domain returns two empty strings.
            string domainParam = string.IsNullOrEmpty(domain) ? string.Empty : domain.Trim();
            domainParam = domainParam.ToLower();
            string domainblob = String.Empty;
            string source = String.Empty;
            string blobFromDb = String.Empty;
            uname = String.Empty;
            upass = String.Empty;

            Encrypt(domainParam, ref domainblob);
            blobFromDb = GetEncryptedValByEncrDomain(domainblob);
            if (!String.IsNullOrEmpty(blobFromDb))
            {
                Decrypt(blobFromDb, ref source);
                ParseCredentials(source, ref uname, ref upass);
            }
        }

        public static PrincipalContext GetSecurePrincipalContext(string domain)
        {
            // Returns a domain context bound with the stored credentials for the domain. If none
            // are stored and operations mode is on, the operator's domain, user and password
            // replace them.
            PrincipalContext userDomain = null;

            string uname = string.Empty;
            string upass = string.Empty;
            string connectionStr = string.Empty;
            string domainParam = string.IsNullOrEmpty(domain) ? string.Empty : domain.Trim();

            // look for domain and credentials to be used
            GetCredentialsFromDB(domainParam, ref uname, ref upass);

            // if DB does not contain them and we want to use the operator, use the operations account
            if (string.IsNullOrEmpty(upass) && useOperationsAccount)
            {
                // The fallback is keyed on an empty password, so a stored row with a user name but
                // no password also falls back to the operator account.
                Belvovan.AdminUtils.ADCredentials adcred = Belvovan.AdminUtils.CPOperator.GetOperator();
                domainParam = adcred.Domain;
                uname = adcred.Username;
                upass = adcred.Password;
            }

            // create the context
            if (!domainParam.Any(char.IsWhiteSpace))
            {
                // When the domain has no whitespace, the context binds to it with uname and upass.
                // Both may be empty when nothing is stored and operations mode is off.
                userDomain = new PrincipalContext(ContextType.Domain, domainParam, uname, upass);
            }
            else
            {
                // A domain with whitespace gets a context for the computer's own domain with no
                // explicit credentials.
                userDomain = new PrincipalContext(ContextType.Domain);
            }

            // validate creds if we are NOT using operations account
            if (userDomain != null && !useOperationsAccount)
            {
                // Credentials are checked with Negotiate only outside operations mode; the context
                // is returned whether or not the check passes.
                userDomain.ValidateCredentials(uname, upass, ContextOptions.Negotiate);
            }

            return userDomain;
        }

        public static DirectoryContext GetSecureDirectoryContext(string domain, DirectoryContextType dct)
        {
            // Chooses credentials the same way as GetSecurePrincipalContext, but with no
            // whitespace check or validation, and builds a DirectoryContext of the requested type.
            string uname = string.Empty;
            string upass = string.Empty;
            string domainParam = string.IsNullOrEmpty(domain) ? string.Empty : domain.Trim();
            GetCredentialsFromDB(domainParam, ref uname, ref upass);
            
            if (string.IsNullOrEmpty(upass) && useOperationsAccount)
            {
                Belvovan.AdminUtils.ADCredentials adcred = Belvovan.AdminUtils.CPOperator.GetOperator();
                uname = adcred.Username;
                upass = adcred.Password;
                domainParam = adcred.Domain;
            }

            return new DirectoryContext(dct, domainParam, uname, upass);
        }

        public static Domain GetDomain()
        {
            // In operations mode, the domain comes from the operator account's domain through a
            // credentialed context, and null is returned when that domain is empty. Otherwise it
            // is the domain of the current security context.
            Domain domain = null;
            if (useOperationsAccount)
            {
                Belvovan.AdminUtils.ADCredentials adcred = Belvovan.AdminUtils.CPOperator.GetOperator();
                if (!string.IsNullOrEmpty(adcred.Domain))
                {
                    domain = Domain.GetDomain(GetSecureDirectoryContext(adcred.Domain, DirectoryContextType.Domain));
                }
            }
            else
            {
                domain = Domain.GetCurrentDomain();
            }

            return domain;
        }

        private static bool IsIdFound(int Id)
        {
            // True when the by-Id query returns at least one row. Exceptions propagate after the
            // reader and connection are closed.
            bool retVal = false;
            string IdParam = "@Id";
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbman = null;
            CPSqlDataReader dr = null;

            try
            {
                dict.Add(IdParam, Id);
                dbman = CommonC.OpenAdminConnection("MAIN");
                dr = dbman.GetDatareader("MAIN", "SQL", "GET_SITE_ASSIGNMENT_BY_ID", dict);
                if (dr.Read())
                {
                    retVal = true;
                }
            }
            finally
            {
                // The cleanup runs in finally, so the admin connection is released even when the
                // query throws; the other database methods here follow the same pattern.
                if (dr != null)
                {
                    dr.Close();
                }
                if (dbman != null)
                {
                    dbman.CloseConnection("MAIN");
                }
            }
            return retVal;
        }

        private static string GetEncryptedValByEncrDomain(string domainblob)
        {
            // Returns the ServerComment value of the first row whose Version matches the encrypted
            // domain. It returns empty when there is no row or the column is null.
            string retVal = String.Empty;
            string domainBlobParam = "@Version";
            Dictionary<string, object> dict = new Dictionary<string, object>();
            CPSqlDataReader dr = null;
            WebDataManager dbman = null;

            string domainBlobSingleQuoteLit = String.IsNullOrEmpty(domainblob) ? String.Empty : domainblob;
            try
            {
                // Single quotes are doubled before the value is put into the statement's text. Base64
                // text contains no quotes, so this does not change the encrypted domain.
                domainBlobSingleQuoteLit = domainBlobSingleQuoteLit.Replace("'", "''");
                dict.Add(domainBlobParam, domainBlobSingleQuoteLit);
                dbman = CommonC.OpenAdminConnection("MAIN");
                dr = dbman.GetDatareader("MAIN", "SQL", "GET_SITE_ASSIGNMENT", dict);
                if (dr.Read() && !(dr["ServerComment"] is DBNull))
                {
                    retVal = Common.xc2string(dr["ServerComment"]);
                }

            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                if (dbman != null)
                {
                    dbman.CloseConnection("MAIN");
                }
            }
            return retVal;
        }

        private static void InsertEncryptedRec(string domain, string uname, string upass)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbman = null;
            List<string> colVals = null;
            string colName = null;
            string paramName = null;
            string curColVal = null;

            try
            {
                // Values come back in colNames order, so index i of both lists names one
                // parameter, for example "@Version" with the encrypted domain.
                colVals = GetColValues(domain, uname, upass);
                // Guards the index pairing; a mismatch throws before any connection is opened.
                if (colVals.Count != colNames.Count) { throw new Exception("Name/Value counts do not match!"); }
                for (int i = 0; i < colNames.Count; i++)
                {
                    colName = colNames[i];
                    paramName = "@" + colName;
                    curColVal = colVals[i];
                    // Doubling quotes leaves Base64 blobs unchanged but can lengthen filler text,
                    // which may contain apostrophes.
                    curColVal = curColVal.Replace("'", "''");
                    dict.Add(paramName, curColVal);
                }
                dbman = CommonC.OpenAdminConnection("MAIN");
                dbman.ExecuteSQL("MAIN", "SQL", "INSERT_SITE_ASSIGNMENT", dict);
            }
            finally
            {
                if (dbman != null)
                {
                    dbman.CloseConnection("MAIN");
                }
            }

        }

        private static void UpdateEncryptedRec(int Id, string domain, string uname, string upass)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbman = null;
            List<string> colVals = null;
            string colName = null;
            string paramName = null;
            string curColVal = null;
            string IdParam = "@Id";
            try
            {
                // Regenerates every column, including new random filler, instead of changing only
                // the edited values; the row is chosen by the @Id parameter added below.
                colVals = GetColValues(domain, uname, upass);
                if (colVals.Count != colNames.Count) { throw new Exception("Name/Value counts do not match!"); }
                for (int i = 0; i < colNames.Count; i++)
                {
                    colName = colNames[i];
                    paramName = "@" + colName;
                    curColVal = colVals[i];
                    curColVal = curColVal.Replace("'", "''");
                    dict.Add(paramName, curColVal);
                }
                dict.Add(IdParam, Id);
                dbman = CommonC.OpenAdminConnection("MAIN");
                dbman.ExecuteSQL("MAIN", "SQL", "UPDATE_SITE_ASSIGNMENT_BY_ID", dict);
            }
            finally
            {
                if (dbman != null)
                {
                    dbman.CloseConnection("MAIN");
                }
            }
        }

        private static void DeleteRecById(int Id)
        {
            string IdParam = "@Id";
            Dictionary<string, object> dict = new Dictionary<string, object>();
            WebDataManager dbman = null;

            try
            {
                // Deletes by Id; exceptions reach the caller after the connection is closed.
                dict.Add(IdParam, Id);
                dbman = CommonC.OpenAdminConnection("MAIN");
                dbman.ExecuteSQL("MAIN", "SQL", "DELETE_SITE_ASSIGNMENT_BY_ID", dict);
            }
            finally
            {
                if (dbman != null)
                {
                    dbman.CloseConnection("MAIN");
                }
            }

        }

        #region Public Façade Methods

        private static DataTable CreateSourceDataTable(string TableName)
        {
            // The table the grid binds to. Id is required, while Domain, UserName and Password
            // allow nulls and have MaxLength set to 255.
            DataTable table = new DataTable(TableName);

            table.Columns.Add("Id", typeof(int)); //"Id" is referenced in the MCL file so don't fly with the name change.
            table.Columns["Id"].AllowDBNull = false;

            table.Columns.Add("Domain", typeof(string));
            table.Columns["Domain"].AllowDBNull = true;
            table.Columns["Domain"].MaxLength = 255;

            table.Columns.Add("UserName", typeof(string));
            table.Columns["UserName"].AllowDBNull = true;
            table.Columns["UserName"].MaxLength = 255;

            table.Columns.Add("Password", typeof(string));
            table.Columns["Password"].AllowDBNull = true;
            table.Columns["Password"].MaxLength = 255;

            return table;
        }
        private static int xc2int(object os)
        {
            // Null, DBNull, and any value Common.IsNumeric rejects all become 0.
            if (os == null || os is DBNull)
            {
                return 0;
            }
            return Common.IsNumeric(os) ? int.Parse(os.ToString()) : 0;
        }

        public static DataTable GetTableSource()
        {
            // Reads every stored row with elevated privileges, decrypts the domain and credential
            // blobs, and returns them sorted by Domain then UserName.
            DataTable dt = CreateSourceDataTable("xcSiteAssignment");
            WebDataManager dbman = null;
            CPSqlDataReader dr = null;
            DataView dv = null;
            DataRow drow = null;
            string domainblob = null;
            string accessblob = null;
            string unameANDupass = null;
            string uname = null;
            string upass = null;
            string domain = null;
            int id = 0;

            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    dbman = CommonC.OpenAdminConnection("MAIN");
                    dr = dbman.GetDatareader("MAIN", "SQL", "GET_ALL_SITE_ASSIGNMENTS", null);
                    while (dr.Read())
                    {
                        id = xc2int(dr["Id"]);
                        domainblob = string.Empty;
                        // Null columns become empty strings before decryption.
                        if (!(dr["Version"] is DBNull))
                        {
                            domainblob = Common.xc2string(dr["Version"]);
                        }
                        accessblob = string.Empty;
                        if (!(dr["ServerComment"] is DBNull))
                        {
                            accessblob = Common.xc2string(dr["ServerComment"]);
                        }
                        domain = string.Empty;
                        Decrypt(domainblob, ref domain);
                        unameANDupass = string.Empty;
                        uname = string.Empty;
                        upass = string.Empty;
                        Decrypt(accessblob, ref unameANDupass);
                        ParseCredentials(unameANDupass, ref uname, ref upass);
                        drow = dt.NewRow();
                        drow["Id"] = id;
                        drow["Domain"] = domain;
                        drow["UserName"] = uname;
                        // The decrypted password is never placed in the table; every row shows the
                        // same fixed mask.
                        drow["Password"] = "**********";
                        dt.Rows.Add(drow);
                    }
                    // Sorting is set on the default view, and ToTable below copies the rows in
                    // that order.
                    dv = dt.DefaultView;
                    dv.Sort = "Domain,UserName";
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                    if (dbman != null)
                    {
                        dbman.CloseConnection("MAIN");
                    }
                }
            });

            // dv is assigned inside the delegate; if reading throws, the exception leaves before
            // this line runs.
            return dv.ToTable();
        }
        public static void SaveGridRecord(int Id, string domain, string uname, string upass)
        {
            // Upsert by Id: an existing row is rewritten, otherwise a new row is inserted without
            // the given Id. Both paths regenerate all column values from domain, uname and upass.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                if (IsIdFound(Id))
                {
                    UpdateEncryptedRec(Id, domain, uname, upass);
                }
                else
                {
                    InsertEncryptedRec(domain, uname, upass);
                }
            });
        }

        public static void DeleteGridRecord(int Id)
        {
            // Runs the delete with elevated privileges, like the other façade methods.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                DeleteRecById(Id);
            });
        }

        #endregion Public Façade Methods
    }
}
