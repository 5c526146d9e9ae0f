/*
 * Looks up Active Directory group memberships and group members through LDAP searches and the
 * AccountManagement principal API. Inputs are names in "DOMAIN\name" form, and the domain part
 * becomes the LDAP bind path or the PrincipalContext target. The public methods split the name and
 * call the private helpers: GetUserDistinguishedName resolves a user's DN, GetUserGroupsRecursive
 * walks memberOf chains, and GetGroupmembersByDirectorySearch lists a group's users. Every value
 * placed in a filter string goes through EscapeLdapFilterValue. Most methods log exceptions
 * through Log.Instance and return the list built so far, while GetAllADUserForGroup and
 * IsUserGroupMember let exceptions reach the caller.
 */
using DiscoveryService.Framework;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;

namespace DiscoveryService.Common
{
    /// <summary>
    /// Pulled from stackOverflow complied and added to
    /// http://stackoverflow.com/questions/691443/retrieve-sam-account-name-of-nested-members-of-active-directory-group
    /// </summary>
    public class ActiveDirectoryHelper
    {
        #region Public methods

        /// <summary>
        /// Parse the user profile and retrieve a list of AD groups recursively. 
        /// </summary>
        public static List<string> GetAllADGroupsForUser(string AdUserName)
        {
            List<string> groups = new List<string>();

            List<string> domainAccountArray = AdUserName.Split('\\').ToList();
            string domainName = domainAccountArray[0];
            string domainAccount = domainAccountArray.Count == 2 ? domainAccountArray[1] : "";

            // don't process you are a built-in group.
            if(domainName.ToLower().StartsWith("nt authority") || domainName.ToLower().StartsWith("sharepoint") || domainName.ToLower().StartsWith("everyone"))
            {
                // The prefix test runs on the lower-cased domain part, so "NT AUTHORITY\SYSTEM"
                // and a bare "Everyone" both return an empty list without any directory call.
                return groups;
            }

            if(!string.IsNullOrEmpty(domainAccount))
            {
                try
                {
                    // The same root entry is passed down the recursion, so nested group lookups
                    // search the same domain as the user lookup.
                    DirectoryEntry root = new DirectoryEntry(string.Format("LDAP://{0}", domainName));
                    // Returns an empty string when no user matches or the lookup throws.
                    string distinguishedUserName = GetUserDistinguishedName(root, domainAccount);
                    DirectorySearcher searcher = new DirectorySearcher(root);
                    // This finds only the groups that list the user's DN directly; groups reached
                    // through nesting come from GetUserGroupsRecursive.
                    searcher.Filter = string.Format("(&(objectClass=group)(member={0}))", EscapeLdapFilterValue(distinguishedUserName));
                    // These three attributes are the ones GetUserGroupsRecursive reads: cn for the
                    // name, samaccountname as the fallback name, and memberOf to go one level up.
                    searcher.PropertiesToLoad.Add("cn");
                    searcher.PropertiesToLoad.Add("samaccountname");//pre windows 2000 login name
                    searcher.PropertiesToLoad.Add("memberOf");
                    using(SearchResultCollection results = searcher.FindAll())
                    {
                        foreach(SearchResult r in results)
                        {
                            // The single groups list is shared by every call and serves as the
                            // visited set, so a group reached through two paths is added once.
                            GetUserGroupsRecursive(groups, r, root);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Groups gathered before the failure are still returned by the line below.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error GetAllADGroupsForUser {0}, {1}", domainAccount, ex.Message), TraceSwitches.TraverseUserRights);
                }
            }

            return groups;
        }

        #endregion

        /// <summary>
        /// Adds this group's name, then for each DN in its memberOf extracts the first RDN value,
        /// looks that name up as a group under de, and recurses on the match.
        /// </summary>
        private static void GetUserGroupsRecursive(List<string> groups, SearchResult sr, DirectoryEntry de)
        {
            // FindOne returns null when no group matches the extracted name, and that ends the
            // branch here.
            if(sr == null) return;

            string groupName = (string)sr.Properties["cn"][0];
            if(string.IsNullOrEmpty(groupName))
            {
                groupName = (string)sr.Properties["samaccountname"][0];
            }

            // Contains is an ordinal, case-sensitive comparison; it also stops cycles where groups
            // are members of each other.
            if(groups.Contains(groupName))
            {
                return;
            }
            groups.Add(groupName);

            DirectorySearcher groupSearcher;
            SearchResult innerGroupResult;
            foreach(object memberOfEntry in sr.Properties["memberof"])
            {
                //the returned object is also in the DN format CN=GroupName,OU=something,DC=MyDomain,DC=Com
                int start = ((string)memberOfEntry).IndexOf("=", 1);
                if(start > 0)
                {
                    // For "CN=Sales,OU=Groups,DC=ex,DC=com", start is 2 and end is 8, so
                    // Substring(3, 5) gives "Sales".
                    int end = ((string)memberOfEntry).IndexOf(",", start + 1);
                    string innerGroup = ((string)memberOfEntry).Substring(start + 1, end - start - 1);
                    string escapedGroup = EscapeLdapFilterValue(innerGroup);
                    groupSearcher = new DirectorySearcher(de);
                    // Only the name is known here, not the full DN, so the filter matches either
                    // cn or samaccountname, and FindOne takes the first group that matches.
                    groupSearcher.Filter = "(&(objectClass=group)(|(cn=" + escapedGroup + ")(samaccountname=" + escapedGroup + ")))";
                    groupSearcher.PropertiesToLoad.Add("cn");
                    groupSearcher.PropertiesToLoad.Add("samaccountname");
                    groupSearcher.PropertiesToLoad.Add("memberOf");
                    innerGroupResult = groupSearcher.FindOne();
                    // The recursion stops at a group already in the list, so each group is
                    // followed only once.
                    GetUserGroupsRecursive(groups, innerGroupResult, de);
                }
            }
        }

        /// <summary>
        /// Finds a person whose sAMAccountName or displayName equals the trimmed name and returns
        /// the first hit's DN, or "" when nothing matches or the search throws.
        /// </summary>
        private static string GetUserDistinguishedName(DirectoryEntry directoryEntry, string UserName)
        {
            string distinguishedUserName = "";

            // The {0} placeholder appears twice, so the same escaped value feeds both alternatives
            // of the OR.
            string filter = string.Format("(&(objectCategory=person)(objectClass=user)(|(samaccountname={0})(Displayname={0})))", EscapeLdapFilterValue(UserName.Trim()));
            string[] propertiesToLoad = new[] { "distinguishedName" };

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry, filter, propertiesToLoad))
                {
                    SearchResult result = searcher.FindOne();

                    //truly we should have something, if not we will return empty string.
                    if(result != null)
                    {
                        distinguishedUserName = result.Properties["distinguishedName"][0].ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error GetUserDistinguishedName {0}, {1}", filter, ex.Message), TraceSwitches.TraverseUserRights);
            }

            return distinguishedUserName;
        }

        public static List<string> GetMembersOfAdGroup(string AdGroupName, string domainName = null)
        {
            List<string> adUserMembers = new List<string>();

            // Split into domain and group name if domain is empty
            if(AdGroupName.Contains('\\') || AdGroupName.Contains('/'))
            {
                // A "DOM/Group" or "DOM\Group" argument overrides the domainName parameter; only
                // the first two segments are used.
                domainName = AdGroupName.Split('\\', '/')[0];
                AdGroupName = AdGroupName.Split('\\', '/')[1];
            }

            try
            {
                // Without a domain from either source, the method returns an empty list without
                // any lookup.
                if(!string.IsNullOrEmpty(domainName))
                {
                    // Because this stays false, the directory-search branch is the one taken
                    // below.
                    bool shouldUseLinq = false;

                    using(PrincipalContext domainContext = new PrincipalContext(ContextType.Domain, domainName))
                    {
                        using(GroupPrincipal adCpPrincipalGroup = GroupPrincipal.FindByIdentity(domainContext, AdGroupName))
                        {
                            // An unknown group yields an empty list; the using blocks still
                            // dispose the group and the context.
                            if(adCpPrincipalGroup == null) return adUserMembers;

                            if(shouldUseLinq)
                            {
                                adUserMembers = new List<string>(adCpPrincipalGroup.GetMembers(true).Select(u => u.Name));
                            }
                            else
                            {
                                // you may get a DirectoryServicesCOMException That's whey we had to use Directory Search for faster performance and no asserte issue.
                                adUserMembers = GetGroupmembersByDirectorySearch(adCpPrincipalGroup.DistinguishedName, domainContext.Name);
                            }

                            // Each member is prefixed with the domain as given and lower-cased,
                            // for example domain "DOM" and member "JSmith" give "DOM\jsmith".
                            if(adUserMembers.Count > 0)
                            {
                                adUserMembers = adUserMembers.ConvertAll<string>(d => {
                                    return domainName + "\\" + d.ToLower();
                                });
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error GetMembersOfAdGroup {0}, {1}", AdGroupName, ex.Message), TraceSwitches.CPUsers);
            }

            return adUserMembers;
        }

        /// <summary>
        /// Matches users whose memberOf holds the group's DN, which covers direct members only, and
        /// returns their sAMAccountName values unprefixed.
        /// </summary>
        private static List<string> GetGroupmembersByDirectorySearch(string DistinguishedGroupName, string DomainContextName)
        {
            List<string> adUserMembers = new List<string>();

            string filter = string.Format("(&(objectClass=user)(memberof={0}))", EscapeLdapFilterValue(DistinguishedGroupName));
            string[] propertiesToLoad = new[] { "samaccountname" };

            using(DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(string.Format("LDAP://{0}", DomainContextName)), filter, propertiesToLoad))
            {
                foreach(SearchResult sr in searcher.FindAll())
                {
                    try
                    {
                        // The try sits inside the loop, so a result without samaccountname is
                        // logged and skipped while the remaining results are kept.
                        string userAccountName = sr.Properties["samaccountname"][0].ToString();
                        adUserMembers.Add(userAccountName);
                    }
                    catch(Exception ex)
                    {
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error GetGroupmembersByDirectorySearch {0}, {1}", DistinguishedGroupName, ex.Message), TraceSwitches.TraverseUserRights);
                    }
                }
            }

            return adUserMembers;
        }

        /// <summary>
        /// This method return AD groups of a user.
        /// </summary>
        public static List<string> GetAdGroupsForUser2(string userName)
        {
            List<string> adGroups = new List<string>();
            string domainName = null;
            // Either separator is accepted; a name with neither leaves domainName null and returns
            // an empty list.
            if(userName.Contains('\\') || userName.Contains('/'))
            {
                domainName = userName.Split('\\', '/')[0];
                userName = userName.Split('\\', '/')[1];
            }

            if(string.IsNullOrEmpty(domainName))
            {
                return adGroups;
            }

            try
            {
                using(PrincipalContext pc = new PrincipalContext(ContextType.Domain, domainName))
                {
                    // A user that is not found gives a null principal, and reading
                    // DistinguishedName on it throws into the catch below, so the list comes back
                    // empty.
                    using(UserPrincipal up = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, userName))
                    {
                        string userDN = up.DistinguishedName;
                        string forest = pc.Name;
                        using(DirectorySearcher ds = new DirectorySearcher(new DirectoryEntry("LDAP://" + forest)))
                        {
                            // Only groups that list the user's DN directly are returned here;
                            // unlike GetAllADGroupsForUser there is no walk through nested groups.
                            ds.Filter = string.Format("(&(objectCategory=group)(member={0}))", EscapeLdapFilterValue(userDN));
                            ds.SearchScope = SearchScope.Subtree;
                            ds.PropertiesToLoad.Add("cn");

                            foreach(SearchResult group in ds.FindAll())
                            {
                                // Groups without a cn value are skipped; the rest are returned as
                                // "domain\cn".
                                if(group.Properties.Contains("cn"))
                                {
                                    adGroups.Add(domainName + "\\" + group.Properties["cn"][0].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("GetAdGroupsForUser2 {0}, {1}", userName, ex.Message), TraceSwitches.CPUsers);
            }

            return adGroups;
        }

        /// <summary>
        /// Retrieves a list of AD users for a specified group name
        /// </summary>
        public static List<string> GetAllADUserForGroup(string AdGroupName)
        {
            List<string> userAccountNames = new List<string>();
            // The name is split the same way as in GetAllADGroupsForUser, and a name without
            // exactly one backslash leaves group empty, so the list stays empty.
            List<string> nameParts = AdGroupName.Split('\\').ToList();
            string domain = nameParts[0];
            string group = nameParts.Count == 2 ? nameParts[1] : "";


            // don't process you are a built-in group.
            if(domain.ToLower().StartsWith("nt authority") || domain.ToLower().StartsWith("sharepoint") || domain.ToLower().StartsWith("everyone"))
            {
                return userAccountNames;
            }

            if(!string.IsNullOrEmpty(group))
            {
                DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry("LDAP://DC=" + domain + ",DC=com"));

                // Every user with any memberOf value is fetched, and the group match is done on
                // the client in the loop below.
                string filter = "(&(objectCategory=person)(objectClass=user)(memberOf=*))";
                searcher.Filter = filter;
                searcher.PropertiesToLoad.Add("memberOf");
                searcher.PropertiesToLoad.Add("name");


                foreach(SearchResult searchResult in searcher.FindAll())
                {
                    // memberOf holds direct memberships, so users who belong to the group only
                    // through a nested group are not included.
                    foreach(string groupList in searchResult.Properties["memberOf"])
                    {
                        // Matching compares the group's CN part of the memberOf string, and a
                        // user is added once.
                        if(groupList.StartsWith("CN=" + group + ",", StringComparison.OrdinalIgnoreCase))
                        {
                            // The returned value is the user's name attribute, not the
                            // sAMAccountName used by the other methods.
                            userAccountNames.Add(searchResult.Properties["name"][0].ToString());
                            break;
                        }
                    }
                }
            }

            return userAccountNames;
        }

        public static bool IsUserGroupMember(string userName, string groupName)
        {
            string domainName = null;
            if(userName.Contains('\\') || userName.Contains('/'))
            {
                domainName = userName.Split('\\', '/')[0];
                userName = userName.Split('\\', '/')[1];
            }

            // domainName is null when the user name has no separator, and the context is then
            // created with a null name.
            using(PrincipalContext pc = new PrincipalContext(ContextType.Domain, domainName))
            {
                using(UserPrincipal up = UserPrincipal.FindByIdentity(pc, userName))
                {
                    if(up == null) return false;
                    // GetAuthorizationGroups returns security groups including nested ones, so the
                    // check below is transitive, and the group is matched by Name ignoring case.
                    using(PrincipalSearchResult<Principal> groups = up.GetAuthorizationGroups())
                    {
                        return groups.OfType<GroupPrincipal>().Any(g => g.Name.Equals(groupName, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the filter special characters backslash, asterisk, parentheses and NUL with a
        /// backslash and two hex digits, so "a*(b)" becomes "a\2a\28b\29"; null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if(string.IsNullOrEmpty(value)) return value;

            StringBuilder escaped = new StringBuilder();
            foreach(char ch in value)
            {
                switch(ch)
                {
                    // Each character is mapped once, so a backslash that this method adds is never
                    // escaped a second time.
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }

            return escaped.ToString();
        }
    }
}
