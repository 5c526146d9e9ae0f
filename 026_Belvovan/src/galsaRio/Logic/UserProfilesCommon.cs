/*
 * Reads and changes SharePoint user profiles for the web applications the caller picks, and for
 * each one reaches the profile service through the first site collection of that application. It
 * deletes the personal sites of listed users, where any name with '*' is first expanded into
 * account names by a stored procedure. It also collects the accounts whose profile property
 * matches a value, reads one user's property values, and lists public profile properties and their
 * choice terms. Most calls run under elevated privileges with HttpContext.Current cleared, and put
 * the saved context back in a finally block. GetDistinctWAPs turns a tree selection into a
 * farm-to-web-application map that GetUserProfilesForCachedReport then walks.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPAccessAdmin;
using System.Web;
using Microsoft.Office.Server;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Belvovan.CommonCore;
using System.Diagnostics;
using Microsoft.SharePoint.Administration;
using Microsoft.Office.Server.UserProfiles;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using static Belvovan.Core.Logic.Operations.OperationBase;
namespace galsaRio.Logic
{
    /// <summary>
    /// Holds only static helpers and keeps no state between calls, so callers pass in the lists and
    /// dictionaries that receive the results.
    /// </summary>
    public class UserProfilesCommon
    {
        #region MySites

        /// <summary>
        /// Deletes the personal site of each listed user in the given web application. If the
        /// application has no site collections, nothing is deleted and nothing is logged.
        /// DeleteMySite catches its own errors, so one failing user does not stop the rest. An
        /// error raised here, such as one from the pattern lookup, ends the whole run and is
        /// written as a task detail against the web application.
        /// </summary>
        public static void DeleteMySites(List<string> users, SPWebApplication wap, Traverse trv)
        {
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (wap.Sites.Count > 0)
                    {
                        // The first site collection is used only to reach the profile manager and
                        // is disposed once every user has been handled.
                        using (SPSite site = wap.Sites[0])
                        {
                            UserProfileManager pm = VersionCompatible.GetProfileManagerInstance(site);
                            foreach (String user in users)
                            {
                                // A name such as "J*Smith" is sent to GetMatchedUsers and becomes
                                // the pattern "j%smith". Each account it returns is deleted in
                                // turn, and a pattern with no match deletes nothing.
                                if (user.Contains("*"))
                                {
                                    List<String> lstMatchedUsers = GetMatchedUsers(user, trv);
                                    foreach (String username in lstMatchedUsers)
                                        DeleteMySite(pm, username, trv, wap);
                                }
                                else
                                    DeleteMySite(pm, user, trv, wap);
                            }
                        }
                    }
                });
            }
            catch (Exception exp)
            {
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, Common.GetExceptionString(exp), false);
            }
        }


        /// <summary>
        /// Deletes the personal site collection of one account, if the account has a profile and
        /// that profile has a personal site. Any error is written as a task detail against the web
        /// application and is not rethrown.
        /// </summary>
        public static void DeleteMySite(UserProfileManager pm, String user, Traverse trv, SPWebApplication wap)
        {
            try
            {
                // The existence check comes before GetUserProfile, so an unknown account is
                // skipped quietly and is not reported as an error.
                if (pm.UserExists(user))
                {
                    UserProfile profile = pm.GetUserProfile(user);
                    if (profile != null)
                    {
                        // PersonalSite can be null for a user who never created a site, so the
                        // null check sits inside the using block.
                        using (SPSite siteCollection = profile.PersonalSite)
                        {
                            if (siteCollection != null)
                            {
                                siteCollection.AllowUnsafeUpdates = true;
                                siteCollection.Delete(false);
                                // The success detail is written against the deleted site object
                                // while it is still inside the using block.
                                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, siteCollection, "Mysite of " + user + " has been deleted", false);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, Common.GetExceptionString(exp), false);
            }

        }

        /// <summary>
        /// Returns every value of one profile property for one user, each turned into a string. The
        /// list is empty when the profile is not found, when the property has no values, or when
        /// any error occurs. Errors are traced and never thrown, and the list is cleared on error
        /// so partial results are never returned.
        /// </summary>
        public static List<String> GetProfilePropertyValuesForUser(SPSite site, String userName, String propertyName)
        {
            List<String> values = new List<String>();
            // The caller's context is saved here and restored in the finally block, even after an
            // exception.
            HttpContext ctx = HttpContext.Current;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // Cleared so that the profile manager is built without the current web
                    // request's context.
                    HttpContext.Current = null;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting user profile manager for site: " + site.Url);
                    UserProfileManager pm =  VersionCompatible.GetProfileManagerInstance(site);
                    try
                    {
                        // DeClaimName turns the claim-encoded name into the account form. The
                        // result is lower-cased and trimmed before the lookup.
                        userName = CoreSPCompatible.DeClaimName(site.RootWeb, userName).ToLower().Trim();
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting user profile for user: " + userName);
                        UserProfile Profile = pm.GetUserProfile(userName);
                        if (Profile != null)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting property values for property: " + propertyName);
                            ProfileValueCollectionBase Values = Profile.GetProfileValueCollection(propertyName);
                            // A multi-valued property gives one string per value, in the order the
                            // collection yields them.
                            if (Values.Count > 0)
                            {
                                foreach (object value in Values)
                                {
                                    values.Add(value.ToString());
                                }
                            }
                        }
                        else
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("User profile for {0} was not found", userName));
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Exception on getting of property values for property: " + propertyName + ", Exception1: " + ex.Message);
                        // Clearing here means a failure partway through the loop returns an empty
                        // list rather than a partial one.
                        values.Clear();
                    }
                });
            }
            catch (UnauthorizedAccessException uae)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Exception on getting of property values for property: " + propertyName + ", Exception2: " + uae.Message);
                values.Clear();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Exception on getting of property values for property: " + propertyName + ", Exception3: " + ex.Message);
                values.Clear();
            }
            finally
            {
                HttpContext.Current = ctx;
            }
            return values;
        }

        /// <summary>
        /// Adds to users, in place, the lower-cased account names of profiles whose named property
        /// equals the given value, ignoring case. It returns true when nothing was found: the
        /// property does not exist, or the list is still empty afterwards. The list may already
        /// hold accounts from earlier calls. Those entries count in the empty checks and are never
        /// added a second time. With a Traverse that is an action, errors are logged and the call
        /// returns. Otherwise errors propagate to the caller.
        /// </summary>
        public static Boolean GetUserProfiles(List<String> users, SPWebApplication wap, String userProfilePropertyName, String userProfilePropertyValue, Traverse trv)
        {
            HttpContext ctx = HttpContext.Current;
            Boolean returnValue = false;
            
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                     if (wap.Sites.Count > 0)
                     {
                        using (SPSite site = wap.Sites[0])
                        {
                            if (trv != null)
                                trv.progressMonitor.SetStatus(trv.taskID, string.Format("Getting UserProfiles by property {0} with value {1}", userProfilePropertyName, userProfilePropertyValue));

                            HttpContext.Current = null;
                            UserProfileManager pm = VersionCompatible.GetProfileManagerInstance(site);
                            if (pm.Properties.GetPropertyByName(userProfilePropertyName) == null)
                            {
                                returnValue = true;
                                if (trv != null && trv.isAction)
                                {
                                    // The saved context is put back before TaskWriter runs, and
                                    // the finally block restores it again.
                                    HttpContext.Current = ctx;
                                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, userProfilePropertyName + " property is not existed", false);
                                }
                            }
                            else
                            {
                                // ResolveProfile returns candidate profiles for the value. Each
                                // candidate is kept only if the exact comparison in
                                // ShouldWeConsiderThisProfile passes.
                                ProfileBase[] Profiles = pm.ResolveProfile(userProfilePropertyValue);
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Resolve Profile call successful");
                                if (Profiles.Length > 0)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Users > 0", SPAccess.SPAccessSwitch);
                                    foreach (UserProfile Profile in Profiles)
                                    {
                                        String selectedAccount = Profile["AccountName"].Value.ToString().ToLower();
                                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Testing for Account: " + selectedAccount);
                                        if (ShouldWeConsiderThisProfile(userProfilePropertyName, userProfilePropertyValue, Profile))
                                        {
                                            // Entries already in the list are lower-cased for the
                                            // duplicate check, so "Dom\\Ann" and "dom\\ann" count
                                            // as one account.
                                            if (!users.Select(s => s.ToLower()).Contains(selectedAccount))
                                            {
                                                users.Add(Profile["AccountName"].ToString().ToLower());
                                            }
                                        }
                                    }
                                }

                                // The full scan of every profile runs only when the list is still
                                // empty. For example, if an earlier web application already added
                                // one account, this application is searched through ResolveProfile
                                // only.
                                if (users.Count == 0)
                                {
                                    foreach (UserProfile Profile in pm)
                                    {
                                        String selectedAccount = Profile["AccountName"].Value.ToString().ToLower();
                                        if (!users.Select(s => s.ToLower()).Contains(selectedAccount))
                                        {
                                            // The void overload adds the account itself when it
                                            // matches.
                                            ShouldWeConsiderThisProfile(users, userProfilePropertyName, userProfilePropertyValue, Profile);
                                        }

                                    }
                                }
                                if (users.Count == 0)
                                {
                                    returnValue = true;
                                    if (trv != null && trv.isAction)
                                    {
                                        HttpContext.Current = ctx;
                                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, "No users found for " + userProfilePropertyName + " " + userProfilePropertyValue, false);
                                    }
                                }
                            }
                        }
                     }
                });
            }
            catch (UnauthorizedAccessException uae)
            {
                // For an action run the access error is logged and the call returns normally.
                // Other callers get a ControlPointException that names the web application and
                // carries the original exception.
                if (trv != null && trv.isAction)
                {
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, Common.GetExceptionString(uae), false);
                }
                else
                {
                    throw new ControlPointException("Belvovan service account was not able to read user profiles for WAP : " + Common.GetDisplayName(SPAccessC.GetCPWap(wap), false), uae);
                }
                // This check is reached only on the logging path, because the other path has
                // already thrown.
                if (users.Count == 0)
                {
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                // As with the access error, an action run logs the error and carries on, and every
                // other caller sees it rethrown.
                if (trv != null && trv.isAction)
                {
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, wap, Common.GetExceptionString(ex), false);
                }
                else
                {
                    throw ex;
                }
                if (users.Count == 0)
                {
                    returnValue = true;
                }
            }
            finally
            {
                HttpContext.Current = ctx;
            }
            return returnValue;
        }

        /// <summary>
        /// Adds the profile's lower-cased account name to the list when any value of the named
        /// property equals the given value, ignoring case. Missing or empty properties add nothing.
        /// The caller has already checked for duplicates. Example: values "Sales" and "HR" with the
        /// value "hr" add the account once, because the loop stops at the first match.
        /// </summary>
        private static void ShouldWeConsiderThisProfile(List<string> lstGivenUsers, string userProfilePropertyName, string userProfilePropertyValue, UserProfile Profile)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("ShouldWeConsiderThisProfile for {0} and {1}", userProfilePropertyName, userProfilePropertyValue));

            if (Profile[userProfilePropertyName] == null)
                return;
            if (Profile[userProfilePropertyName].Count == 0)
                return;
            // A single value is compared through Value. Several values are walked one at a time in
            // the loop below.
            if (Profile[userProfilePropertyName].Count == 1)
            {
                if (Profile[userProfilePropertyName].Value.ToString().ToLower() == userProfilePropertyValue.ToLower())
                {
                    lstGivenUsers.Add(Profile["AccountName"].ToString().ToLower());
                }
            }
            else
            {
                foreach (object v in Profile[userProfilePropertyName])
                {
                    if (v.ToString().ToLower() == userProfilePropertyValue.ToLower())
                    {
                        lstGivenUsers.Add(Profile["AccountName"].ToString().ToLower());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same matching rule as the void overload but only reports the result, leaving
        /// the list to the caller. A missing property, or one with no values, gives false.
        /// </summary>
        private static bool ShouldWeConsiderThisProfile(string userProfilePropertyName, string userProfilePropertyValue, UserProfile Profile)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("ShouldWeConsiderThisProfile for {0} and {1}", userProfilePropertyName, userProfilePropertyValue));
            if (Profile[userProfilePropertyName] == null)
                return false;
            if (Profile[userProfilePropertyName].Count == 0)
                return false;
            Boolean returnValue = false;
            if (Profile[userProfilePropertyName].Count == 1)
            {
                if (Profile[userProfilePropertyName].Value.ToString().ToLower() == userProfilePropertyValue.ToLower())
                {
                    returnValue = true;
                }
            }
            else
            {

                foreach (object v in Profile[userProfilePropertyName])
                {
                    if (v.ToString().ToLower() == userProfilePropertyValue.ToLower())
                    {
                        returnValue = true;
                        break;
                    }
                }
            }
            return returnValue;
        }
#endregion


        /// <summary>
        /// Looks up the web application by id in the local farm and hands it to the overload that
        /// takes the object.
        /// </summary>
        public static void GetUserProfileProperties(Guid wapguid, Dictionary<String, UserProfileProperty> properties)
        {
            SPWebApplication wap = (SPWebApplication)SPFarm.Local.GetObject(wapguid);

            GetUserProfileProperties(wap, properties);
        }

        /// <summary>
        /// Works like the overload above, but passes the errors list through so the profile manager
        /// factory can record its problems.
        /// </summary>
        public static void GetUserProfileProperties(Guid wapguid, Dictionary<String, UserProfileProperty> properties, List<String> errors)
        {
            SPWebApplication wap = (SPWebApplication)SPFarm.Local.GetObject(wapguid);

            GetUserProfileProperties(wap, properties, errors);
        }

        /// <summary>
        /// Adds to the dictionary, keyed by name, each profile property whose type is in
        /// PropertyDataTypes and whose default privacy passes the check below. Choice-list terms
        /// are copied when they can be read. Names already in the dictionary are kept, so calling
        /// this for several web applications merges their properties. Every exception is swallowed,
        /// and only the trace shows whether a profile manager was obtained.
        /// </summary>
        public static void GetUserProfileProperties(SPWebApplication wap, Dictionary<String, UserProfileProperty> properties)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetUserProfileProperties #1");
            Boolean bfound = false;
            HttpContext ctx = HttpContext.Current;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (wap.Sites.Count > 0)
                     {
                        using (SPSite site = wap.Sites[0])
                        {
                            UserProfileManager pm = VersionCompatible.GetProfileManagerInstance(site);
                            if (pm != null)
                            {
                                bfound = true;
                                foreach (Property p in pm.Properties)
                                {
                                    // The key check runs first, so a name added by an earlier call
                                    // is never replaced and never raises a duplicate-key error.
                                    if (!properties.ContainsKey(p.Name) && VersionCompatible.PropertyDataTypes.Contains(p.Type))
                                    {
                                        if (p.DefaultPrivacy == Privacy.Public || (int)p.DefaultPrivacy == 0x40000000) // everyone
                                        {
                                            UserProfileProperty upp = new UserProfileProperty();
                                            upp.Name = p.Name;
                                            upp.DisplayName = p.DisplayName;
                                            // A failure reading the terms leaves CoiceList unset
                                            // but still adds the property.
                                            try
                                            {
                                                if (p.ChoiceList != null)
                                                {
                                                    upp.CoiceList = p.ChoiceList.GetAllTerms(true);
                                                }
                                                
                                            }
                                            catch (Exception)
                                            {
                                                // do nothing 
                                            }
                                            properties.Add(p.Name, upp);
                                        } 
                                    }
                                }
                            }
                        }
                     }
                });
            }
            catch
            {
            }
            finally
            {
                HttpContext.Current = ctx;
            }

            String found = bfound ? "GetUserProfileProperties #1 found" : "GetUserProfileProperties #1 not found";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, found);
        }

        /// <summary>
        /// Works like the first overload, except that it records the id of the site collection each
        /// property came from, gives the errors list to the profile manager factory, and does not
        /// read choice lists. Exceptions are swallowed in the same way.
        /// </summary>
        public static void GetUserProfileProperties(SPWebApplication wap, Dictionary<String, UserProfileProperty> properties, List<String> errors)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetUserProfileProperties #2");
            Boolean bfound = false;
            HttpContext ctx = HttpContext.Current;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (wap.Sites.Count > 0)
                    {
                        using (SPSite site = wap.Sites[0])
                        {
                            UserProfileManager pm = VersionCompatible.GetProfileManagerInstance(site, errors);
                            if (pm != null)
                            {
                                bfound = true;
                                foreach (Property p in pm.Properties)
                                {
                                    if (!properties.ContainsKey(p.Name) && VersionCompatible.PropertyDataTypes.Contains(p.Type))
                                    {
                                        if (p.DefaultPrivacy == Privacy.Public || (int)p.DefaultPrivacy == 0x40000000) // everyone
                                        {
                                            UserProfileProperty upp = new UserProfileProperty();
                                            upp.Name = p.Name;
                                            upp.DisplayName = p.DisplayName;
                                            // SiteGuid lets a later call such as
                                            // GetUserProfilePropertyValues open the same site
                                            // collection to read the terms.
                                            upp.SiteGuid = site.ID;
                                            properties.Add(p.Name, upp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch
            {
            }
            finally
            {
                HttpContext.Current = ctx;
            }

            String found = bfound ? "GetUserProfileProperties #2 found" : "GetUserProfileProperties #2 not found";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, found);
        }


        /// <summary>
        /// Opens the site collection by id and returns all choice-list terms of the named property.
        /// The list is empty when no profile manager is found, the property is missing, it has no
        /// choice list, or any error occurs. Errors are swallowed, apart from what the factory
        /// writes into errors.
        /// </summary>
        public static List<String> GetUserProfilePropertyValues(Guid siteguid, String propertyName, List<String> errors)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetUserProfilePropertyValues");
            Boolean bfound = false;
            List<String> vals = new List<String>();

            HttpContext ctx = HttpContext.Current;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite site = new SPSite(siteguid))
                    {
                        UserProfileManager pm = VersionCompatible.GetProfileManagerInstance(site, errors);
                        if (pm != null)
                        {
                            bfound = true;
                            Property p = pm.Properties.GetPropertyByName(propertyName);
                            if (p != null)
                            {
                                try
                                {
                                    if (p.ChoiceList != null)
                                    {
                                        vals = p.ChoiceList.GetAllTerms(true).ToList();
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignore errors here
                                }
                            }
                        }
                    }
                });
            }
            catch
            {
            }
            finally
            {
                HttpContext.Current = ctx;
            }

            String found = bfound ? "GetUserProfilePropertyValues found" : "GetUserProfilePropertyValues not found";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, found);

            return vals;
        }
        /// <summary>
        /// Builds a map from farm id to the web application ids in the selection. A FARM node adds
        /// its farm, and for the home farm it also adds every local content web application. Any
        /// other node adds its WAPGUID under its FARMGUID. The Belvovan web application is always
        /// added under its own farm. Ids are never repeated within a list. Example: a FARM node for
        /// home farm F with applications A and B, plus a node for A, gives F → [A, B] and the
        /// Belvovan application, if it is not already there.
        /// </summary>
        public static Dictionary<Guid, List<Guid>> GetDistinctWAPs(List<PTTreeNode> selection)
        {
            Dictionary<Guid, List<Guid>> WAPGuids = new Dictionary<Guid, List<Guid>>();
            List<Guid> wapids;
            foreach (PTTreeNode node in selection)
            {
                if (node.type == "FARM")
                {
                    if (!WAPGuids.ContainsKey(node.guid))
                    {
                        WAPGuids.Add(node.guid, new List<Guid>());
                    }
                    if (SPAccessC.IsHomeFarm(node.guid.ToString()))
                    {
                        // wapids is checked for null inside the loop, so a failed lookup adds
                        // nothing for this farm node.
                        wapids = Common.GetMember<Guid, List<Guid>>(WAPGuids, node.guid);
                        foreach (var wap in SPWebService.ContentService.WebApplications)
                        {
                            if (wapids != null && !wapids.Contains(wap.Id))
                                wapids.Add(wap.Id);
                        }
                    }
                }
                else
                {
                    // A node for a farm not seen yet gets an empty list first, so the lookup just
                    // after it finds an entry.
                    if (!WAPGuids.ContainsKey(node.FARMGUID))
                    {
                        WAPGuids.Add(node.FARMGUID, new List<Guid>());
                    }
                    wapids = Common.GetMember<Guid, List<Guid>>(WAPGuids, node.FARMGUID);

                    if (!wapids.Contains(node.WAPGUID))
                    {
                        wapids.Add(node.WAPGUID);
                    }
                }
            }

            // When no Belvovan web application is returned, the map holds only what the selection
            // gave.
            SPWebApplication axcWAP = SPAccessC.GetBelvovanWAP();
            if (axcWAP != null)
            {
                if (!WAPGuids.ContainsKey(axcWAP.Farm.Id))
                {
                    WAPGuids.Add(axcWAP.Farm.Id, new List<Guid>());
                }
                wapids = Common.GetMember<Guid, List<Guid>>(WAPGuids, axcWAP.Farm.Id);
                if (!wapids.Contains(axcWAP.Id))
                {
                    wapids.Add(axcWAP.Id);
                }
            }

            return WAPGuids;
        }

        private static List<String> GetMatchedUsers(string pattern, Traverse trv)
        {
            List<String> users = new List<String>();
            Dictionary<string, object> SProcParams = new Dictionary<string, object>();
            SProcParams.Add("@PATTERN", pattern.ToLower().Replace('*', '%'));
            SProcParams.Add("@ISGROUP", 0);
            SProcParams.Add("@EXCLUDEUSERS", string.Empty);
            SProcParams.Add("@FARMGUID", trv.FarmId);
            Belvovan.Datalayer.CPSqlDataReader dr = null;

            dr = trv.DBManager.GetDatareader("TASKLOG", "SQL", "GET_MATCHED_USERS", SProcParams);
            if (dr != null)
            {
                while (dr.Read())
                {
                    users.Add(dr["USER"].ToString());
                }
                // The reader is closed only after every row has been read. An exception in the
                // loop leaves it to propagate to the caller.
                dr.Close();
            }
            return users;
        }

        /// <summary>
        /// Fills users with matching accounts across every web application in the selection. For
        /// the home farm each application is resolved locally and searched with the traverse, so
        /// action errors are logged. For other farms the list overload runs without a traverse, so
        /// errors are thrown. The true or false results of the searches are not used here.
        /// </summary>
        public static void GetUserProfilesForCachedReport(List<String> users, List<PTTreeNode> selection, String userProfilePropertyName, String userProfilePropertyValue, Traverse trv)
        {
            Dictionary<Guid, List<Guid>> dictWAPsInformation = GetDistinctWAPs(selection);
            SPFarm LocalFarm = SPAccessC.GetFarm();

            foreach (var WAPInformation in dictWAPsInformation)
            {
                if (SPAccessC.IsHomeFarm(WAPInformation.Key.ToString()))
                {
                    foreach (Guid WAPId in WAPInformation.Value)
                    {
                        SPWebApplication WAP = (SPWebApplication)LocalFarm.GetObject(WAPId);
                        GetUserProfiles(users, WAP, userProfilePropertyName, userProfilePropertyValue, trv);
                    }
                }
                else
                {
                    // The list overload returns the same list instance it was given, so
                    // reassigning it keeps the caller's list in use.
                    users = GetUserProfiles(users, WAPInformation.Value, userProfilePropertyName, userProfilePropertyValue);
                }
            }
        }
        /// <summary>
        /// Searches each web application id in the farm returned by SPAccessC.GetFarm, adding
        /// matches to users, and returns that same list. If no farm is returned, the list comes
        /// back unchanged. With a null Traverse, any exception from a web application stops the
        /// loop and reaches the caller.
        /// </summary>
        public static List<String> GetUserProfiles(List<String> users, List<Guid> wapguids, String userProfilePropertyName, String userProfilePropertyValue)
        {
            SPFarm farm = SPAccessC.GetFarm();
            if (farm == null)
                return users;
            foreach (Guid wapguid in wapguids)
            {
                SPWebApplication wap = (SPWebApplication)farm.GetObject(wapguid);
                GetUserProfiles(users, wap, userProfilePropertyName, userProfilePropertyValue, null);
            }
            return users;
        }
    }
}
