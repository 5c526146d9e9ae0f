/*
 * Adds to SiteActions a serializable result-type enum, the validation and cloning part of
 * MovingSiteParameters, and plain serializable classes that carry metadata, task messages and
 * permission data. Validate runs its checks in a fixed order and collects readable messages into
 * one list instead of throwing. It checks the destination and the temporary location first, then
 * runs farm and site checks inside an elevated delegate, then list item checks, and last the
 * folder-permission checks for the current user and the application pool account. Clone makes a
 * deep copy by binary-serializing the object to memory and reading it back. The data classes only
 * hold values; their Serializable and XmlArray attributes decide how they are written out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;

using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using CsvHelper;
using System.Web.Services;
using Microsoft.SharePoint.Administration.Claims;

namespace galsaRio.Logic
{
    /// <summary>
    /// Class with all SPListItem action functions
    /// </summary>
    public partial class SiteActions : IDisposable
    {
        #region Variables
        
        /// <summary>
        /// Members take the default values None = 0 through PartialSuccess = 5. The Serializable
        /// attribute lets the enum travel inside binary-serialized holders.
        /// </summary>
        [Serializable]
        public enum CopyOperationErrorType
        { 
            None,
            Error,
            Warning,
            Information,
            Success,
            PartialSuccess
        }

        #endregion   

        /// <summary>
        /// This class is to serialize the parameters and store it in the Configuration _ObjectSettings1 Table
        /// </summary>
        public partial class MovingSiteParameters : ActionDataHolder, Belvovan.Core.Logic.IValidatedModel, ICloneable
        {
            /// <summary>
            /// Validate compares Action.ToString(), which is the member name such as "MoveSite",
            /// against string constants and resource texts. Renaming a member therefore changes
            /// which checks run, even though its number stays the same.
            /// </summary>
            public enum ActionTypes
            {
                /// <summary>
                /// This is used when we are performing Copy Site Action.
                /// </summary>
                CopySite = 0,
                /// <summary>
                /// This is used when we are performing Move Site Action.
                /// </summary>
                MoveSite = 1,
                /// <summary>
                /// When we are attempting a Copy List Action.
                /// </summary>
                CopyList = 2,
                /// <summary>
                /// When we are attempting a Move List Action.
                /// </summary>
                MoveList = 3,
                /// <summary>
                /// When we are attempting a Copy ListItem Action.
                /// </summary>
                CopyListItem = 4,
                /// <summary>
                /// When we are attempting a Move ListItem Action.
                /// </summary>
                MoveListItem = 5,
                /// <summary>
                /// When we are attempting a move site collection to another content database.
                /// </summary>
                MoveToAnotherContentDB = 6,
                /// <summary>
                /// Object kinds sit in the same enum as the action kinds. Every member has an
                /// explicit number, so reordering or inserting members leaves stored numeric values
                /// unchanged.
                /// </summary>
                Site = 7, Web = 8, List = 9, ListItem = 10,
                CopyAfter = 11, CopyInPlace = 12, CopyObjects = 13, DeleteObjects = 14,
                /// <summary>
                /// Copy = 15 and Move = 16 are the last values. A new member needs the next free
                /// number, 17.
                /// </summary>
                Copy = 15, Move = 16
            }

            #region Validations
            // Validation Modeule
            /// <summary>
            /// This function gets the list of validation messages.
            /// </summary>
            /// <returns>The list of validation messages.</returns>
            public List<string> Validate()
            {
                // A new list is built on every call, so messages from an earlier call are never
                // carried over.
                List<string> validationMessages = new List<string>();
                // The flag is set only when a call runs to the end, whether or not it added
                // messages. After that, later calls return an empty list without checking again.
                // The early returns below leave the flag unset.
                if (validated)
                    return validationMessages;
                // The name is read once, outside the elevated delegate, and the same value is used
                // inside it and afterwards.
                string currentUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                // A missing destination ends validation with exactly one message, so none of the
                // later checks runs.
                if (String.IsNullOrEmpty(DestionationSiteFullURL))
                {
                    validationMessages.Add(Belvovan.CommonCore.xcAdminResources.YouMustSelectADestination);
                    return validationMessages;
                }

                // Only when the action name differs from the MoveSitetoNewContentDatabase resource
                // text is an empty FileLocation fatal. In that case validation ends with a single
                // message.
                if (Action.ToString() != xcAdminResources.MoveSitetoNewContentDatabase)
                {
                    if (String.IsNullOrEmpty(FileLocation))
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.TemprorayLocationIsCannotBeEmpty);
                        return validationMessages;
                    }
                }

                // The delegate closes over validationMessages and the properties, so any message
                // added inside it ends up in the list that is returned.
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // When overwrite is on, or the destination type is "WAP", the relative URL
                    // check is skipped.
                    if ((!DestinationOverwrite) && (DestionationObjectType != "WAP"))
                    {
                        if (Action.ToString() == COPY_SITE_ACTION || Action.ToString() == MOVE_SITE_ACTION)
                        {
                            // For a site copy or move, an empty relative URL, "/" or "\" all count
                            // as missing.
                            if (String.IsNullOrEmpty(DestinationRelativeURL) || DestinationRelativeURL == "/" || DestinationRelativeURL == "\\")
                                validationMessages.Add(Belvovan.CommonCore.xcAdminResources.SiteURLIsRequired);
                        }
                    }

                    // FileLocation is checked for the identity running inside the delegate and
                    // then for the web application's pool account. Both lines need a SharePoint
                    // request context, because SPContext.Current is null outside one.
                    ValidateSecurityCopyLocationForXML(WindowsIdentity.GetCurrent().Name, FileLocation, true, validationMessages);
                    ValidateSecurityCopyLocationForXML(SPContext.Current.Site.WebApplication.ApplicationPool.Username, FileLocation, true, validationMessages);

                    // Only the three move actions need a backup location. When it is given, access
                    // to it is checked for the captured user and for the pool account.
                    if (Action.ToString() == MOVE_SITE_ACTION || Action.ToString() == MOVE_LIST_ACTION || Action.ToString() == MOVE_LIST_ITEM_ACTION)
                    {
                        if (string.IsNullOrEmpty(BackupFileLocation))
                        {
                            validationMessages.Add(Belvovan.CommonCore.xcAdminResources.BackupLocationIsRequired);
                        }
                        else
                        {
                            ValidateSecurityCopyLocationForXML(currentUser, BackupFileLocation, false, validationMessages);
                            ValidateSecurityCopyLocationForXML(SPContext.Current.Site.WebApplication.ApplicationPool.Username, BackupFileLocation, false, validationMessages);
                        }
                        
                        // For same-farm moves, the source and destination must agree on claims
                        // mode. A list item move uses DestionationSiteURL for this check, and
                        // every other move uses DestionationSiteFullURL.
                        if (IsDestinationFarmSame)
                        {
                            if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(SourceSiteURL) != Belvovan.Core.Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(Action.ToString() != MOVE_LIST_ITEM_ACTION ? DestionationSiteFullURL : DestionationSiteURL))
                            {
                                validationMessages.Add("When copying between claims-based and non-claims-based web applications, the Security Setting 'Carry from source and create unique permissions' must not be checked.");
                            }
                        }
                    }
                    // Farm admin status is read once and reused by both the SITE/WEB branch and
                    // the WAP branch.
                    if (IsDestinationFarmSame)
                    {
                        bool IsFarmAdmin = SPAccessC.IsUserFarmAdministrator();
                        if (DestionationObjectType == "SITE" || DestionationObjectType == "WEB")
                        {
                            // The using block disposes the site collection opened at the full
                            // destination URL, including when a check throws.
                            using (SPSite spSite = new SPSite(DestionationSiteFullURL))
                            {
                                ValidateUser(spSite, currentUser, validationMessages);
                                if (DestinationOverwrite && (!IsFarmAdmin) && (spSite.Url.ToLower().TrimEnd(new char[] { '/' }) == DestionationSiteURL.ToLower().TrimEnd(new char[] { '/' })))
                                {
                                    validationMessages.Add(Belvovan.CommonCore.xcAdminResources.OnlyfarmAdministratorCanCreateNewSiteCollection);
                                }
                                if (!DestinationOverwrite)
                                {
                                    // Every web in the site collection is enumerated and disposed
                                    // after its URL is compared. This match is case-insensitive,
                                    // but trailing slashes are not trimmed.
                                    foreach (SPWeb tempSPweb in spSite.AllWebs)
                                    {
                                        if ((tempSPweb.Url.ToLower().Equals(DestionationSiteFullURL.ToLower())))
                                        {
                                            validationMessages.Add(Belvovan.CommonCore.xcAdminResources.SiteURLIsAlreadyExist);
                                        }
                                        tempSPweb.Dispose();
                                    }
                                }
                            }
                        }
                        else if (DestionationObjectType == "WAP")
                        {
                            // A non-farm-admin gets a message here, but the existing-URL scan
                            // below still runs.
                            if (!IsFarmAdmin)
                            {
                                validationMessages.Add(Belvovan.CommonCore.xcAdminResources.OnlyfarmAdministratorCanCreateNewSiteCollection);
                            }
                            // The web application is found from DestionationSiteURL, and each of
                            // its site collections is compared with the full destination URL.
                            SPWebApplication webApplication = SPWebApplication.Lookup(new Uri(DestionationSiteURL));
                            foreach (SPSite spSite in webApplication.Sites)
                            {
                                if (spSite.Url.ToLower() == DestionationSiteFullURL.ToLower())
                                {
                                    spSite.Dispose();
                                    // For MoveToAnotherContentDB, finding an existing site at that
                                    // URL adds no message.
                                    if (Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                                    {
                                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.SiteURLIsAlreadyExist);
                                    }
                                }
                                // Every enumerated site collection is disposed before the next one
                                // is read.
                                spSite.Dispose();
                            }
                        }
                    }
                });
                   
                 // This branch runs for every action other than DELETE_SITE. The list item checks
                 // inside it apply only to list item actions.
                 if (Action.ToString() != DELETE_SITE)
                {
                    if (Action.ToString() == MOVE_LIST_ITEM_ACTION || Action.ToString() == COPY_LIST_ITEM_ACTION)
                    {
                        // A null or empty ListItems adds a message, but the source user check
                        // below still runs.
                        if (ListItems == null || ListItems.Count() <= 0)
                        {
                            validationMessages.Add(Belvovan.CommonCore.xcAdminResources.UmustSelectatLeastOneItem);
                        }
                        // For list item actions, the user is also checked against the source site
                        // collection, which the using block then disposes.
                        using (SPSite source = new SPSite(SourceSiteURL))
                        {
                            ValidateUser(source, currentUser, validationMessages);
                        }
                    }
                }
                // These folder checks run outside the elevated delegate, first for the captured
                // user and then for the pool account.
                ValidateUserInXMLAction(currentUser, validationMessages);
                ValidateUserInXMLAction(SPContext.Current.Site.WebApplication.ApplicationPool.Username, validationMessages);

                // Reached only when no early return happened. This is what makes later calls
                // return at once.
                validated = true;
                return validationMessages;
            }

            /// <summary>
            /// Validates xml actions.
            /// </summary>
            /// <param name="accountName">The account name.</param>
            /// <param name="validationMessages">The list of validation messages.</param>
            private void ValidateUserInXMLAction(string accountName, List<string> validationMessages)
            {
                // Starts at 0, so a lookup that throws leaves 0 and the zero check below also
                // fires.
                FileSystemRights folderPermissions = 0;
                if (Action.ToString() != xcAdminResources.MoveSitetoNewContentDatabase)
                {
                    // check for the users with full permission on the file location.
                    try
                    {
                        // The account is decoded from claim form and then split on "\". For
                        // example, "DOMAIN\svc" gives user "svc" and domain "DOMAIN", while "svc"
                        // gives user "svc" and an empty domain.
                        accountName = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.TryDecodeClaim(accountName);
                        List<string> user = accountName.Split(new string[] { @"\" }, StringSplitOptions.None).ToList();
                        string _user = user.Count() == 2 ? user[1] : user[0];
                        string _domainName = user.Count() == 2 ? user[0] : "";
                        folderPermissions = Common.GetDirectoryPermissions(_user, _domainName, FileLocation);
                    }
                    catch (Exception ex)
                    {
                        // If the lookup throws, three messages result: this one, the same text
                        // again from the zero check, and the full-control message.
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat);
                    }
                    if (folderPermissions == 0)
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat);
                    }

                    // Only an exact FullControl value passes. Any subset, such as read plus write,
                    // adds a message.
                    if (FileSystemRights.FullControl != folderPermissions)
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.UserDoesNotHaveFullControlPermissionForTemporaryLocation);
                    }
                }
                // The action name is compared with the MoveSite resource text after its spaces are
                // removed.
                if (Action.ToString() == xcAdminResources.MoveSite.Replace(" ", string.Empty))
                {
                    //Check if user had entered the backup location
                    if (string.IsNullOrEmpty(BackupFileLocation))
                    {
                        // An empty backup location adds a message, but the permission lookup below
                        // still runs with the empty path.
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.BackupLocationIsEmpty);
                    }

                    FileSystemRights backupLocationPermissions = 0;

                    // check for the users with full permission on the file location.
                    try
                    {
                        // The same decoding and splitting as for FileLocation, now applied to the
                        // backup location.
                        accountName = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.TryDecodeClaim(accountName);
                        List<string> user = accountName.Split(new string[] { @"\" }, StringSplitOptions.None).ToList();
                        string _user = user.Count() == 2 ? user[1] : user[0];
                        string _domainName = user.Count() == 2 ? user[0] : "";
                        backupLocationPermissions = Common.GetDirectoryPermissions(_user, _domainName, BackupFileLocation);
                    }
                    catch (Exception ex)
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat);
                    }

                    // Zero means the lookup found no rights or threw. The catch above has then
                    // already added a message.
                    if (backupLocationPermissions == 0)
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForBackupLocation);
                    }
                    // As for the temporary location, anything short of exact FullControl on the
                    // backup path adds a message.
                    if (FileSystemRights.FullControl != backupLocationPermissions)
                    {
                        validationMessages.Add(Belvovan.CommonCore.xcAdminResources.UserDoesNotHaveFullControlPermissionForBackupLocation);
                    }
                }
            }

            /// <summary>
            /// Validates the permissions of the user recursively.
            /// </summary>
            /// <param name="web">The current SharePoint web.</param>
            /// <param name="user">The user.</param>
            /// <param name="validationMessages">The validation messages.</param>
            protected void DeleteSiteUserPermissionCheck(SPWeb web, string user, List<string> validationMessages)
            {
                // A root web needs elevated standing: site collection admin, a full-control web
                // application policy, or farm admin, checked in that order. If none applies, one
                // AccessDenied is added. Subwebs of a root web are not visited.
                if (web.IsRootWeb)
                {
                    if (Belvovan.Core.Logic.Details.Details1.isUserSCAdmin(web, user))
                        return;

                    if (Belvovan.Core.Logic.Details.Details1.isUserInWAPPolicyWithFC(web.Site.WebApplication, user))
                        return;

                    if (Belvovan.SPAccessCore.SPAccessC.IsUserFarmAdministrator())
                        return;

                    validationMessages.Add(Belvovan.CommonCore.xcAdminResources.AccessDenied);
                }
                else
                {
                    // A non-root web needs ManageWeb. If it is granted, each child web is checked
                    // recursively and disposed, and every denial below adds its own message to the
                    // list.
                    SPBasePermissions full = SPBasePermissions.ManageWeb;
                    // Which is 1073741824
                    try
                    {
                        if (web.DoesUserHavePermissions(user, full))
                        {
                            if (web.Webs.Count > 0)
                            {
                                foreach (SPWeb sub in web.Webs)
                                {
                                    DeleteSiteUserPermissionCheck(sub, user, validationMessages);
                                    sub.Dispose();
                                }
                            }
                            return;
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception while checking is logged through SiteActionsSwitch and then
                        // treated as a denial, so the AccessDenied line below still runs.
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch);
                    }
                    // Reached when the user lacks ManageWeb or the check threw. Recursion stops at
                    // this web.
                    validationMessages.Add(Belvovan.CommonCore.xcAdminResources.AccessDenied);
                }
            }
            #endregion

            // This method clones the object passed. 
            // The method uses the serialization.
            public object Clone()
            {
                // Creates a memory stream.
                MemoryStream memoryStream = new MemoryStream();

                // Creates a binary formatter.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // Serializes the current object to the stream.
                binaryFormatter.Serialize(memoryStream, this);

                // Changes the current position of the memory stream to zero.
                memoryStream.Position = 0;

                // Deserializes the object from the stream.
                object clone = binaryFormatter.Deserialize(memoryStream);

                // Closes the memory stream.
                memoryStream.Close();

                // Returns the cloned object.
                return clone;
            }
        }

        #region Metadata Item Classes
        /// <summary>
        /// Pairs an item Guid with an AssignedTo string. Both properties stay null or Guid.Empty
        /// until they are set.
        /// </summary>
        [Serializable]
        public class xcAssignedItems
        {
            public string AssignedTo { get; set; }
            public Guid ItemId { get; set; }
        }


        /// <summary>
        /// Holds an item Guid with internal and display names and a DeleteThisColumn flag, which
        /// defaults to false.
        /// </summary>
        [Serializable]
        public class xcMappedListItems
        {
            public Guid ItemId { get; set; }
            public string InternalName { get; set; }
            public string DisplayName { get; set; }
            public bool DeleteThisColumn { get; set; }
        }

        /// <summary>
        /// Holds an item Guid and its SharePoint deployment object type. xcMetadata inherits both
        /// properties.
        /// </summary>
        [Serializable]
        public class xcListItems
        {
            public Guid ItemId { get; set; }
            public SPDeploymentObjectType ListItemType { get; set; }
        }
        /// <summary>
        /// Adds creation and modification dates, authors and a DocumentID to the inherited Guid and
        /// type. The dates default to DateTime.MinValue when not set.
        /// </summary>
        [Serializable]
        public class xcMetadata : xcListItems
        {
            /// <summary>
            /// An explicit public parameterless constructor, which serializers need in order to
            /// create instances.
            /// </summary>
            public xcMetadata()
            { }
            public DateTime CreatedDate { get; set; }
            public DateTime ModifiedDate { get; set; }
            public string CreatedBy { get; set; }
            public string ModifiedBy { get; set; }
            public string DocumentID { get; set; }
        }

        /// <summary>
        /// Six string properties, all null until set. They name a parent object, a level object, a
        /// field title and that field's default value.
        /// </summary>
        [Serializable]
        public class xcMetadataDefaults
        {
            public xcMetadataDefaults()
            { }
            public string parentObjectType { get; set; }
            public string parentObjectName { get; set; }
            public string levelObjectType { get; set; }
            public string levelObjectName { get; set; }
            public string fieldTitle { get; set; }
            public string fieldDefaultValue { get; set; }
        }

        /// <summary>
        /// These will store the result message detail after the Mapping operation.
        /// </summary>
        [Serializable]
        public class TaskDetailMessages
        {
            /// <summary>
            /// This will store the Log Message.
            /// </summary>
            public string TaskDetailMsg { get; set; }
            /// <summary>
            /// This will store the Object type on which the log message was generated.
            /// </summary>
            public string TaskDetailObjectType { get; set; }

            /// <summary>
            /// This will store the error indicator.
            /// </summary>
            public bool TaskError { get; set; }
            /// <summary>
            /// This will store the type of log index it is
            /// </summary>
            public string EventType { get; set; }

            /// <summary>
            /// Lets serializers that need a public parameterless constructor, such as
            /// XmlSerializer, create instances. With it, all fields start null or false.
            /// </summary>
            public TaskDetailMessages()
            { }

            /// <summary>
            /// Leaves EventType null. Use the four-argument form when the event type matters.
            /// </summary>
            public TaskDetailMessages(string msg, string objType, bool error)
            {
                TaskDetailMsg = msg;
                TaskDetailObjectType = objType;
                TaskError = error;
            }

            /// <summary>
            /// Sets all four properties. The argument order puts eventType before error, unlike the
            /// property order.
            /// </summary>
            public TaskDetailMessages(string msg, string objType, string eventType, bool error)
            {
                TaskDetailMsg = msg;
                TaskDetailObjectType = objType;
                TaskError = error;
                EventType = eventType;
            }
        }
        /// <summary>
        /// ReadSecurity, WriteSecurity and HasUniquePermissions are not set by either constructor.
        /// They stay 0, 0 and false until assigned.
        /// </summary>
        [Serializable]
        public class ListPermissions
        {
           /// <summary>
            /// The member name
           /// </summary>
            public string MemberName { get; set; }
            /// <summary>
            /// whether it is user?
            /// </summary>
            public bool IsMemberUser { get; set; }
            /// <summary>
            /// Permission code
            /// </summary>
            public long[] PermsCode { get; set; }
            /// <summary>
            /// Permission Name
            /// </summary>
            public string[] PermsName { get; set; }
            /// <summary>
            /// Description of the member
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// Thew reader security?
            /// </summary>
            public int ReadSecurity { get; set; }
            /// <summary>
            /// Write sevurity
            /// </summary>
            public int WriteSecurity { get; set; }
            /// <summary>
            /// Whether it has unique permissions
            /// </summary>
            public bool HasUniquePermissions { get; set; }
            /// <summary>
            /// Array of group users
            /// </summary>
            [System.Xml.Serialization.XmlArray]
            public string[] GroupUsers { get; set; }
            /// <summary>
            /// default constructor
            /// </summary>
            public ListPermissions()
            { }
            /// <summary>
            /// analogous constructor
            /// </summary>
            /// <param name="memb">Member name</param>
            /// <param name="isUser">isUser?</param>
            /// <param name="perm">Permission code</param>
            /// <param name="permName">Permission name</param>
            /// <param name="desc">Member description</param>
            /// <param name="grpUsers">Group Users array</param>
            public ListPermissions(string memb, bool isUser, long[] perm, string[] permName, string desc, string[] grpUsers)
            {
                // The arrays are stored by reference, so later changes to the caller's arrays show
                // up in this object.
                MemberName = memb;
                IsMemberUser = isUser;
                PermsCode = perm;
                PermsName = permName;
                Description = desc;
                GroupUsers = grpUsers;

            }
        }
        /// <summary>
        /// Extends ListPermissions with a nested ItemPermissions array and source and destination
        /// item names. These stay null after either constructor.
        /// </summary>
        [Serializable]
        public class ListItemPermissions : ListPermissions
        {
            [System.Xml.Serialization.XmlArray]
            public ListPermissions[] ItemPermissions { get; set; }

            /// <summary>
            /// The base constructor sets the six properties, and the body then assigns the same
            /// values again, so the result matches the base constructor's.
            /// </summary>
            public ListItemPermissions(string memb, bool isUser, long[] perm, string[] permName, string desc, string[] grpUsers)
                : base(memb, isUser, perm, permName, desc, grpUsers)
            {
                MemberName = memb;
                IsMemberUser = isUser;
                PermsCode = perm;
                PermsName = permName;
                Description = desc;
                GroupUsers = grpUsers;
            }
            public ListItemPermissions()
            { }

            /// <summary>
            /// List item name
            /// </summary>
            public string ListItemName { get; set; }
            /// <summary>
            /// Destination list item name
            /// </summary>
            public string DestListItemName { get; set; }
        }


        /// <summary>
        /// Wraps a ListPermissions array, written as an XML array, for list-level permission data.
        /// </summary>
        [Serializable]
        public class xcListPerms
        {
            [System.Xml.Serialization.XmlArray]
            public ListPermissions[] ListPerms { get; set; }
            public xcListPerms()
            { }
        }
        /// <summary>
        /// For the List Folder task we use the same information as for list item.
        /// </summary>
        [Serializable]
        public class xcListFolderPerms
        {
            /// <summary>
            /// Has no explicit constructor, so the compiler supplies a public parameterless one and
            /// the array starts null.
            /// </summary>
            [System.Xml.Serialization.XmlArray]
            public ListItemPermissions[] ListFolderPerms { get; set; }
        }
        /// <summary>
        /// Class for xml serialization - List Items permissions
        /// </summary>
        [Serializable]
        public class xcListItemPerms
        {
            /// <summary>
            /// backward incompatible change. OLD code was ListPermissions, new one is ListItemPermissions.
            /// </summary>
            [System.Xml.Serialization.XmlArray]
            public ListItemPermissions[] ListItemPerms { get; set; }
        }
        #endregion
    }
}
