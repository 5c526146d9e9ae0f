/*
 * Static SharePoint helpers that read farm properties and a settings list, describe list items and
 * their attachments, and quarantine an item by stripping its permissions and granting a fixed
 * administrators group full control. Most lookups first call GetControlPointSiteUrl, which reads a
 * farm property and appends a layouts path, then open that site under RunWithElevatedPrivileges.
 * Many of them swallow exceptions and return empty strings, null or defaults instead of throwing.
 * QuarantineDocument ties the pieces together: GetItemPermissions snapshots the access as XML,
 * GetItemDetails collects names and URLs, GetQuarantineGroup supplies the principals and
 * AddPermissionsForPrincipalByRoleType grants them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Microsoft.SharePoint;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using ConfigFrameWork;
using System.Data.Common;
using System.IO;

namespace CPCACommon
{
    /// <summary>
    /// Compared as ints against the attachmentType argument: DocLib is a library file, Text is a
    /// list item's own fields, and File is one of the item's attachments.
    /// </summary>
    public enum PIIAttachmentType
    {
        DocLib,
        File,
        Text
    }

    public class SharePointHelper
    {
        /// <summary>
        /// Display names of the key and value columns in the settings list; items that lack the key
        /// column are matched on Title instead.
        /// </summary>
        private const string LIST_KEY_COLUMN_NAME = "Parameter_x0020_Name";
        private const string LIST_VALUE_COLUMN_NAME = "Parameter_x0020_Value";
        /// <summary>
        /// Major part of the local farm's build version, read on each access;
        /// ClearOlderThreadsFromQueue branches on it.
        /// </summary>
        public static int SPVersion
        {
            get
            {
                return SPFarm.Local.BuildVersion.Major;
            }
        }
        public static Guid FarmId
        {
            get
            {
                return SPFarm.Local.Id;
            }
        }
        #region SP Farm Properties
        /// <summary>
        /// Plain static slots with no logic behind them; they stay null until a caller assigns
        /// them.
        /// </summary>
        public static string HOSTEDFARMNAME { get; set; }
        public static string HOSTEDCONFIGURL { get; set; }
        public static string HOSTEDCENTRALURL { get; set; }
        public static string AUTHHOSTED { get; set; }
        public static string HOSTEDUSERPREFIX { get; set; }
        public static string ADUserPrefixForClaims { get; set; }
        public static string ControlPointAdminAccount { get; set; }
        public static string ControlPointAdminPwd { get; set; }
        /// <summary>
        /// Read by GetControlPointConnectionString, and by ClearOlderThreadsFromQueue when
        /// SPVersion equals 365.
        /// </summary>
        public static string ControlPointConnectionString { get; set; }
        #endregion SP Farm Properties

        #region SP CPPII
        public static string GetControlPointConnectionString()
        {
            return ControlPointConnectionString;
        }
        #endregion SP CPPII

        #region SP CP Process Helpers
        /// <summary>
        /// Gets the application pool account of the ControlPoint site
        /// </summary>
        /// <returns></returns>
        public static string getControlPointAppPoolAccount()
        {
            // The URL already carries the appended layouts path, and SPSite resolves any URL
            // inside a site collection.
            string ControlPointUrl = GetControlPointSiteUrl();
            string AccountName = "";
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite spSite = new SPSite(ControlPointUrl))
                {
                    // Removes everything up to and including the first '|', so 'i:0#.w|DOMAIN\svc'
                    // becomes 'DOMAIN\svc'; with no '|' IndexOf gives -1, Remove(0, 0) runs and
                    // the name is left whole.
                    AccountName = spSite.WebApplication.ApplicationPool.Username.Remove(0, spSite.WebApplication.ApplicationPool.Username.IndexOf("|") + 1);
                }
            });
            // Exceptions from opening the site are not caught here and propagate to the caller.
            return AccountName;
        }
        /// <summary>
        /// Gets the Mail Sender address
        /// </summary>
        /// <returns></returns>
        public static ServerMailAdress GetMailAddress()
        {
            string ControlPointUrl = GetControlPointSiteUrl();
            // Returned even after a failure, so any field not reached before an exception keeps
            // its default.
            ServerMailAdress mail = new ServerMailAdress();
            try
            {

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite spSite = new SPSite(ControlPointUrl))
                    {
                        mail.OutboundMailSenderAddress = spSite.WebApplication.OutboundMailSenderAddress;
                        // A web application with no outbound mail service instance throws here,
                        // and the empty catch then returns the object with only the sender address
                        // filled.
                        mail.SmtpAddress = spSite.WebApplication.OutboundMailServiceInstance.Server.Address;
                    }
                });
            }
            catch (Exception)
            {
            }
            return mail;
        }
        public static string GetFileAuthor(SPFile file)
        {
            // Any exception from reading Author is ignored, so the property bag fallback below
            // still runs.
            SPUser author = null;
            try
            {
                author = file.Author;
            }
            catch
            {
            }

            if (author != null)
            {
                return author.Name;
            }
            // Fallback used when Author is null or could not be read; the raw 'vti_author' value
            // comes from the file's property bag.
            return (string)file.Properties["vti_author"];
        }
        public static string GetFileModifiedBy(SPFile file)
        {
            // Same pattern as GetFileAuthor, using ModifiedBy and the 'vti_modifiedby' property.
            SPUser author = null;
            try
            {
                author = file.ModifiedBy;
            }
            catch
            {
            }

            if (author != null)
            {
                return author.Name;
            }
            return (string)file.Properties["vti_modifiedby"];
        }
        public static string GetItemAuthor(SPListItem item)
        {
            try
            {
                // Resolves the raw Author lookup string through SPFieldUser into a user. A cast
                // failure, a missing field or an unresolved user all end in the empty string
                // returned below.
                SPFieldUser assignedTo = (SPFieldUser)item.ParentList.Fields.GetField("Author");
                if (assignedTo != null)
                {
                    // The field's stored value is read as a string and parsed back into a user
                    // value by the field itself.
                    SPFieldUserValue assignedToUserValue = (SPFieldUserValue)assignedTo.GetFieldValue((string)item["Author"]);
                    if (assignedToUserValue != null)
                    {
                        SPUser assignedToUser = assignedToUserValue.User;
                        if (assignedToUser != null)
                        {
                            return assignedToUser.Name;
                        }
                    }
                }
            }
            catch { }
            return string.Empty;
        }
        public static string GetItemEditor(SPListItem item)
        {
            try
            {
                // Mirror of GetItemAuthor for the Editor field.
                SPFieldUser assignedTo = (SPFieldUser)item.ParentList.Fields.GetField("Editor");
                if (assignedTo != null)
                {
                    SPFieldUserValue assignedToUserValue = (SPFieldUserValue)assignedTo.GetFieldValue((string)item["Editor"]);
                    if (assignedToUserValue != null)
                    {
                        SPUser assignedToUser = assignedToUserValue.User;
                        if (assignedToUser != null)
                        {
                            return assignedToUser.Name;
                        }
                    }
                }
            }
            catch { }
            return string.Empty;
        }
        public static DateTime GetItemLastModifiedDateTime(SPListItem item)
        {
            // DateTime.MinValue marks an item with no Modified value; any other non-DateTime value
            // makes the cast below throw.
            if (item["Modified"] == null)
            {
                return DateTime.MinValue;
            }
            return (DateTime)item["Modified"];
        }
        public static string GetItemFullUrl(SPListItem item, string url)
        {

            // Turns the given url into an absolute one through the item's site collection;
            // GetItemDetails uses it for both item and view URLs.
            return item.ParentList.ParentWeb.Site.MakeFullUrl(url);
        }
        public static string getAppSettings(string KeyName)
        {
            string value = "";
            // Looks up one key in the settings list on the configured site. A missing list, a
            // missing key or any exception all leave the result empty, so callers cannot tell an
            // absent key from an empty value.
            string ControlPointUrl = GetControlPointSiteUrl();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {

                    using (SPSite oSPSite = new SPSite(ControlPointUrl))
                    {
                        // OpenWeb with no argument opens the web addressed by the URL given to
                        // SPSite.
                        SPWeb spWeb = oSPSite.OpenWeb();

                        // GetConfigList returns null when no list has that folder name, and
                        // GetConfigSettingByKeyAndSPQuery then returns null too, so nothing is
                        // read.
                        SPListItem spListItem = GetConfigSettingByKeyAndSPQuery(GetConfigList(spWeb, "ControlPoint Settings"), KeyName);
                        if (spListItem != null && spListItem.Fields.ContainsField(LIST_VALUE_COLUMN_NAME))
                        {
                            // A null value cell yields the empty string rather than throwing on
                            // ToString.
                            value = spListItem[LIST_VALUE_COLUMN_NAME] == null ? string.Empty : spListItem[LIST_VALUE_COLUMN_NAME].ToString();
                        }

                        // Disposed explicitly because the web was not opened in a using block.
                        spWeb.Dispose();

                    }
                }
                catch (Exception ex)
                {

                }
            });
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return value;
        }
        public static SPGroup GetQuarantineGroup()
        {
            // Returns the quarantine administrators group of the configured site, or null when the
            // lookup throws, for example because no group has that name.
            SPGroup qsGroup = null;
            string ControlPointUrl = GetControlPointSiteUrl();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    using (SPSite oSPSite = new SPSite(ControlPointUrl))
                    {
                        using (SPWeb spWeb = oSPSite.OpenWeb())
                        {
                            qsGroup = spWeb.Groups.GetByName("ControlPoint Quarantine Administrators");
                            spWeb.Dispose();
                        }
                        oSPSite.Dispose();
                    }
                }
                catch
                {

                }
            });
            return qsGroup;

        }
        public static List<string> GetQuarantineGroupUsers(string propertyRequired, out string error)
        {
            // Collects display names when propertyRequired is exactly 'Username', and e-mail
            // addresses for any other value. Members without an e-mail are skipped in both modes,
            // and unlike the other lookups here, exceptions reach the caller.
            List<string> propInfo = new List<string>();
            error = string.Empty;
            string value = string.Empty;
            string missingEmailAdd = string.Empty;
            string ControlPointUrl = GetControlPointSiteUrl();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {

                using (SPSite oSPSite = new SPSite(ControlPointUrl))
                {
                    SPWeb spWeb = oSPSite.OpenWeb();
                    // EnsureUser can write to the web's user list, which needs AllowUnsafeUpdates;
                    // the previous value is put back after the loop.
                    bool old = spWeb.AllowUnsafeUpdates;
                    spWeb.AllowUnsafeUpdates = true;

                    SPGroup qgroup = spWeb.Groups.GetByName("ControlPoint Quarantine Administrators");
                    foreach (SPUser qUser in qgroup.Users)
                    {
                        // Resolves the member against this web so that its current Name and Email
                        // are read.
                        SPUser qcurrentUser = spWeb.EnsureUser(qUser.LoginName);
                        if (!string.IsNullOrEmpty(qcurrentUser.Email))
                        {
                            value = (propertyRequired == "Username") ? qcurrentUser.Name : qcurrentUser.Email;
                            propInfo.Add(value);
                        }
                    }

                    spWeb.AllowUnsafeUpdates = old;

                }
            });
            if (!string.IsNullOrEmpty(missingEmailAdd))
            {
                missingEmailAdd = missingEmailAdd.Substring(0, missingEmailAdd.Length - 2);
                error = string.Format("xcAdminResources.MissingQuarantineGroupUserEmail", missingEmailAdd);
            }

            return propInfo;

        }
        #endregion SP CP Process Helpers

        /// <summary>
        /// Builds details for one item. Any attachmentType other than the three enum values returns
        /// null, and for File with no attachment named fileName only itemUrl is set.
        /// </summary>
        public static PIIItemDetails GetItemDetails(SPListItem item, string fileName, int attachmentType)
        {
            PIIItemDetails piiItemDetails = new PIIItemDetails();

            // Set for every type first; the Text branch recomputes the same value.
            piiItemDetails.itemUrl = GetItemFullUrl(item, item.Url);

            if (attachmentType == (int)PIIAttachmentType.DocLib)
            {
                piiItemDetails.createdBy = GetFileAuthor(item.File);
                piiItemDetails.modifiedBy = GetFileModifiedBy(item.File);
                piiItemDetails.url = piiItemDetails.fileUrl = item.ParentList.ParentWeb.Url + "/" + item.Url;
                piiItemDetails.name = item.File.Name;
                piiItemDetails.timeLastModified = GetItemLastModifiedDateTime(item);
            }
            else if (attachmentType == (int)PIIAttachmentType.Text)
            {
                piiItemDetails.createdBy = GetItemAuthor(item);
                piiItemDetails.modifiedBy = GetItemEditor(item);
                // Text items have no file, so a synthetic name is built, e.g. item 7 gives 'TEXT_'
                // + the list Guid + '_7.txt'.
                piiItemDetails.name = "TEXT_" + item.ParentList.ID.ToString() + "_" + item.ID.ToString() + ".txt";
                piiItemDetails.itemUrl = GetItemFullUrl(item, item.Url);
                // Text items link to the list's default view in place of a file.
                piiItemDetails.fileUrl = piiItemDetails.url = GetItemFullUrl(item, item.ParentList.DefaultViewUrl);
                piiItemDetails.timeLastModified = GetItemLastModifiedDateTime(item);
            }
            else if (attachmentType == (int)PIIAttachmentType.File)
            {
                SPAttachmentCollection spAttachmentCollection = item.Attachments;
                // Enumerating the attachment collection yields plain file names, and they are
                // compared to fileName case-sensitively.
                foreach (string postAttachmentFileName in spAttachmentCollection)
                {
                    if (postAttachmentFileName == fileName)
                    {
                        // UrlPrefix is the attachment folder path ending in a slash, so appending
                        // the name gives the file's URL.
                        string postAttachmentUrl = spAttachmentCollection.UrlPrefix + postAttachmentFileName;

                        SPFile postAttachmentFile = item.ParentList.ParentWeb.GetFile(postAttachmentUrl);

                        // For attachments url is the folder prefix without the file name.
                        piiItemDetails.url = spAttachmentCollection.UrlPrefix;
                        piiItemDetails.fileUrl = postAttachmentUrl;

                        piiItemDetails.createdBy = GetFileAuthor(postAttachmentFile);
                        piiItemDetails.modifiedBy = GetFileModifiedBy(postAttachmentFile);
                        piiItemDetails.name = postAttachmentFileName;
                        break;
                    }
                }
            }
            else
            {
                piiItemDetails = null;
            }

            return piiItemDetails;
        }

        public static string GetItemPermissions(SPListItem item)
        {
            // Serializes the item's access as XML. <Unique> holds 'True' or 'False', and
            // Assignment elements are written only when it is True; e.g. a group bound to
            // Contributor and Guest yields one Assignment with Member Group, its escaped name and
            // a single Role Contributor.
            string itemPermissionsXML = "<ItemPermissions><Unique>" + item.HasUniqueRoleAssignments.ToString() + "</Unique>";
            if (item.HasUniqueRoleAssignments)
            {
                foreach (SPRoleAssignment roleAssignment in item.RoleAssignments)
                {
                    // Skips assignments whose sole binding is Guest; an assignment with zero
                    // bindings passes this test and is written with no Role.
                    if (roleAssignment.RoleDefinitionBindings.Count != 1 || roleAssignment.RoleDefinitionBindings[0].Type != SPRoleType.Guest)
                    {
                        itemPermissionsXML += "<Assignment>";

                        var userOrGroup = roleAssignment.Member as SPGroup;
                        if (userOrGroup != null)
                        {
                            itemPermissionsXML += "<Member>Group</Member>";
                        }
                        else
                        {
                            itemPermissionsXML += "<Member>User</Member>";
                        }

                        // Member names are escaped for XML; roles are enum names and are written
                        // as they are.
                        itemPermissionsXML += "<MemberName>" + System.Security.SecurityElement.Escape(roleAssignment.Member.Name) + "</MemberName>";

                        foreach (SPRoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings)
                        {
                            if (roleDefinition.Type != SPRoleType.Guest)
                            {
                                itemPermissionsXML += "<Role>" + roleDefinition.Type + "</Role>";
                            }
                        }
                        itemPermissionsXML += "</Assignment>";

                    }

                }
            }
            itemPermissionsXML += "</ItemPermissions>";
            return itemPermissionsXML;
        }

        public static bool QuarantineDocument(Guid cpDocPiiSubmissionId, Guid cpPiiSubmissionId, Guid cpDocPiiID, SPSite site, SPWeb web, SPList list, int itemNo, int attachmentType, string fileName, out string qFileName, out int qVersionNumber, out string qDocumentLocation, out string qDocumentUrl, out string qCreatedBy, out string qModifiedBy, out string qPermissions, out string errorMessage)
        {
            // Quarantines one list item under elevated privileges. It records the item's
            // permissions, version count and details, then replaces every role assignment with
            // Administrator grants for the quarantine group's members. It returns true on failure
            // with errorMessage set, and the out values are filled in either case from whatever
            // was collected before the failure.
            bool error = false;
            errorMessage = string.Empty;
            string _errorMessage = string.Empty;
            string permissions = string.Empty;
            int versionNumber = 0;
            string title = string.Empty;
            string createdBy = string.Empty;
            string modifiedBy = string.Empty;
            string documentUrl = string.Empty;
            string relativeUrl = string.Empty;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    // GetItemById throws for an unknown id, which lands in the catch and is
                    // reported as an error.
                    var item = list.GetItemById(itemNo);
                    // The snapshot is taken before any assignment changes, so qPermissions
                    // describes the original access.
                    permissions = GetItemPermissions(item);
                    // The number of stored versions, e.g. 3 for an item with three versions.
                    versionNumber = item.Versions.Count;

                    title = string.Empty;
                    // For an unrecognized attachmentType itemDetails is null, so the property
                    // reads below throw into the catch before any permission is touched.
                    PIIItemDetails itemDetails = GetItemDetails(item, fileName, attachmentType);
                    // Only text items take a title; for the other types title stays empty and
                    // qFileName falls back to fileName.
                    if (attachmentType == (int)PIIAttachmentType.Text)
                    {
                        if (!string.IsNullOrEmpty(item.Title))
                        {
                            title = item.Title;
                        }
                        else
                        {
                            title = fileName;
                        }
                    }
                    createdBy = itemDetails.createdBy;
                    modifiedBy = itemDetails.modifiedBy;
                    documentUrl = itemDetails.url;
                    relativeUrl = documentUrl.Replace(itemDetails.name, string.Empty);

                    // The quarantine administrators are read before any permission is stripped, so a
                    // missing group fails here and leaves the item's access as it was.
                    List<string> quarantineLogins = new List<string>();
                    SPGroup quarantineGroup = GetQuarantineGroup();
                    foreach (SPUser user in quarantineGroup.Users)
                    {
                        quarantineLogins.Add(user.LoginName);
                    }

                    //Break Inheritance
                    if (!item.HasUniqueRoleAssignments)
                        item.BreakRoleInheritance(false);
                    else
                    {
                        // BreakRoleInheritance(false) in the branch above starts the item with no
                        // copied assignments. An item that is already unique reaches the same
                        // empty state here, and removing from the last index down keeps each
                        // Remove(i) from shifting the indexes still to be visited.
                        SPRoleAssignmentCollection roleAssignments = item.RoleAssignments;
                        for (int i = roleAssignments.Count - 1; i >= 0; i--)
                        {
                            roleAssignments.Remove(i);
                        }
                    }
                    // The emptied assignment set is saved before the new grants are added.
                    item.Update();

                    //Set permissions            
                    foreach (string loginName in quarantineLogins)
                    {
                        // Each login is resolved in the web passed by the caller.
                        SPPrincipal sp = web.EnsureUser(loginName);
                        // Each member gets the built-in Administrator role; a failure reported in
                        // the returned PermissionError raises no exception, so it does not set
                        // error.
                        AddPermissionsForPrincipalByRoleType(item, sp, SPRoleType.Administrator, string.Empty, false);
                    }

                    item.Update();
                }
                catch (Exception ex)
                {
                    error = true;
                    // e.g. 'Problem encountered quarantining document a.docx - ' followed by the
                    // exception message.
                    _errorMessage = "Problem encountered quarantining document " + fileName + " - " + ex.Message;
                }
            });
            errorMessage = _errorMessage;
            // A non-empty title wins; otherwise the caller's fileName is returned.
            qFileName = string.IsNullOrEmpty(title) ? fileName : title;
            qVersionNumber = versionNumber;
            qDocumentLocation = relativeUrl;
            qDocumentUrl = documentUrl;
            qCreatedBy = createdBy;
            qModifiedBy = modifiedBy;
            qPermissions = permissions;

            return error;
        }

        public static PermissionError AddPermissionsForPrincipalByRoleType(SPSecurableObject iHost, SPPrincipal iPrincipal, SPRoleType roleType, string sPermission, bool isCustom)
        {
            // Grants a role to a user or group on a web, list or item. The role is found among the
            // web's definitions by type, or by name when isCustom is true, and any existing
            // assignment for the principal is reused. Each step's exception is caught and recorded
            // in the result instead of thrown, and a null principal returns bPermissionProcessed
            // false.
            PermissionError pErr = new PermissionError();
            pErr.bPermissionProcessed = true;
            pErr.sErrorMessage = "";
            pErr.sErrorStack = "";

            SPRoleAssignment iAssignment = null;
            SPWeb sWeb = null;

            // When neither cast succeeds iHost is taken to be an SPWeb, and any other securable
            // type makes the cast below throw.
            SPList sList = iHost as SPList;
            SPListItem sItem = iHost as SPListItem;

            if (iPrincipal != null)
            {
                if (sList != null)
                {
                    sWeb = sList.ParentWeb;
                }
                else if (sItem != null)
                {
                    sWeb = sItem.Web;
                }
                else
                {
                    sWeb = (SPWeb)iHost;
                }
                // Lets the role changes below be written on this request.
                sWeb.AllowUnsafeUpdates = true;

                bool add2RBroll = false;
                SPRoleDefinition roleDef = null;

                if (!isCustom)
                {
                    roleDef = SharePointHelper.CreateStdRoledefFromType(sWeb, roleType);
                }
                else
                {
                    roleDef = SharePointHelper.CreateCustomRoledefFromType(sWeb, sPermission);
                }
                // roleDef comes from this web's own collection, so a name match is found and the
                // Add below is skipped; for Guest the flag stays false and the Add is attempted.
                if (roleDef != null)
                {
                    foreach (SPRoleDefinition role in sWeb.RoleDefinitions)
                    {
                        if (roleDef.Name == role.Name)
                        {
                            if (roleType != SPRoleType.Guest)
                            {
                                add2RBroll = true;
                                break;
                            }
                        }
                    }
                    if (!add2RBroll)
                    {
                        sWeb.RoleDefinitions.Add(roleDef);
                        sWeb.Update();
                    }
                }

                SPUser sUser = null;
                SPGroup sGroup = null;

                if (iPrincipal is SPUser)
                {
                    sUser = iPrincipal as SPUser;
                    foreach (SPRoleAssignment iAssign in iHost.RoleAssignments)
                    {
                        if (iAssignment == null && iAssign.Member is SPUser)
                        {
                            if (((SPUser)iAssign.Member).LoginName.ToLower() == sUser.LoginName.ToLower())
                            {
                                iAssignment = iHost.RoleAssignments.GetAssignmentByPrincipal((SPUser)iAssign.Member);
                                break;
                            }
                        }
                    }
                }
                else if (iPrincipal is SPGroup)
                {
                    sGroup = iPrincipal as SPGroup;
                    foreach (SPRoleAssignment iAssign in iHost.RoleAssignments)
                    {
                        if (iAssignment == null && iAssign.Member is SPGroup)
                        {
                            // Groups are matched by name, ignoring case.
                            if (((SPGroup)iAssign.Member).Name.ToLower() == sGroup.Name.ToLower())
                            {
                                iAssignment = iHost.RoleAssignments.GetAssignmentByPrincipal((SPGroup)iAssign.Member);
                                break;
                            }
                        }
                    }
                }

                // With no existing assignment a new one is built with roleDef bound, and a group's
                // is also added to the host straight away.
                if (iAssignment == null)
                {
                    if (iPrincipal is SPUser)
                    {
                        SPRoleAssignment newAssignment = new SPRoleAssignment(sUser);
                        newAssignment.RoleDefinitionBindings.Add(roleDef);
                        iAssignment = newAssignment;
                    }
                    else if (iPrincipal is SPGroup)
                    {
                        SPRoleAssignment newAssignment = new SPRoleAssignment(sGroup);
                        newAssignment.RoleDefinitionBindings.Add(roleDef);

                        iHost.RoleAssignments.Add(newAssignment);
                        iAssignment = newAssignment;
                    }
                }
                else
                {
                    // An existing assignment is saved before the binding is added.
                    try
                    {
                        iAssignment.Update();
                    }
                    catch (Exception ex)
                    {
                        pErr.bPermissionProcessed = false;
                        pErr.sErrorMessage = ex.Message;
                        pErr.sErrorStack = ex.ToString();
                    }
                }

                try
                {
                    // Runs for both new and reused assignments; if several steps fail, the last
                    // error overwrites the earlier ones in pErr.
                    iAssignment.RoleDefinitionBindings.Add(roleDef);
                }
                catch (Exception ex)
                {
                    pErr.bPermissionProcessed = false;
                    pErr.sErrorMessage = ex.Message;
                    pErr.sErrorStack = ex.ToString();
                }

                try
                {
                    // Adding an assignment for a principal the host already lists updates that
                    // entry.
                    iHost.RoleAssignments.Add(iAssignment);
                }
                catch (Exception ex)
                {
                    pErr.bPermissionProcessed = false;
                    pErr.sErrorMessage = ex.Message;
                    pErr.sErrorStack = ex.ToString();
                }
            }
            else
            {
                pErr.bPermissionProcessed = false;
                pErr.sErrorMessage = "No user found to restore permissions to";
                pErr.sErrorStack = "";
            }

            return pErr;
        }

        public static SPRoleDefinition CreateStdRoledefFromType(SPWeb iHost, SPRoleType roleType)
        {
            // Returns the web's first role definition whose Type equals roleType, or null when
            // none matches or enumeration throws.
            SPRoleDefinition retRoleDef = null;
            try
            {
                foreach (SPRoleDefinition roleDef in iHost.RoleDefinitions)
                {
                    if (roleDef.Type == roleType)
                    {
                        retRoleDef = roleDef;
                        break;
                    }
                }
            }
            catch
            {
                return null;
            }
            return retRoleDef;
        }

        public static SPRoleDefinition CreateCustomRoledefFromType(SPWeb iHost, string customPermission)
        {
            // Same lookup by exact, case-sensitive Name, e.g. 'Read' finds the definition named
            // 'Read' but not 'read'.
            SPRoleDefinition retRoleDef = null;
            try
            {
                foreach (SPRoleDefinition roleDef in iHost.RoleDefinitions)
                {
                    if (roleDef.Name == customPermission)
                    {
                        retRoleDef = roleDef;
                        break;
                    }
                }
            }
            catch
            {
                return null;
            }
            return retRoleDef;
        }

        /// <summary>
        /// Gets value for specific config parameters list items
        /// </summary>
        /// <param name="KeyNames"> list of keys to be fetched</param>
        /// <returns>list of config parameters with its values. If any key-value is not found then its value will be empty</returns>
        public static List<AppSetting> getAppSettings(List<string> KeyNames)
        {
            // Reads every item of the settings list once and keeps those whose key column, or
            // Title when that column is absent, is one of KeyNames. Matching is case-sensitive,
            // and a key found on several items appears once per item.
            string ControlPointUrl = GetControlPointSiteUrl();
            List<AppSetting> listAppSettings = new List<AppSetting>();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {

                    using (SPSite oSPSite = new SPSite(ControlPointUrl))
                    {
                        SPWeb spWeb = oSPSite.OpenWeb();
                        SPList spList = GetConfigList(spWeb, "ControlPoint Settings");

                        // An empty SPQuery applies no filter, so every item is returned.
                        SPQuery spListItemCollectionQuery = new SPQuery();
                        SPListItemCollection spListItemCollection = spList.GetItems(spListItemCollectionQuery);

                        foreach (SPListItem spListItem in spListItemCollection)
                        {
                            string foundKey = string.Empty;
                            string value = string.Empty;

                            try
                            {
                                if (spListItem.Fields.ContainsField(LIST_KEY_COLUMN_NAME))
                                {
                                    // A null key cell makes ToString throw, and the inner catch
                                    // skips just that item.
                                    if (KeyNames.Contains(spListItem[LIST_KEY_COLUMN_NAME].ToString()))
                                    {
                                        foundKey = spListItem[LIST_KEY_COLUMN_NAME].ToString();
                                        if (spListItem.Fields.ContainsField(LIST_VALUE_COLUMN_NAME))
                                        {
                                            value = spListItem[LIST_VALUE_COLUMN_NAME] == null ? string.Empty : spListItem[LIST_VALUE_COLUMN_NAME].ToString();
                                        }
                                    }
                                }
                                else if (KeyNames.Contains(spListItem["Title"].ToString()))
                                {
                                    foundKey = spListItem["Title"].ToString();
                                    if (spListItem.Fields.ContainsField(LIST_VALUE_COLUMN_NAME))
                                    {
                                        value = spListItem[LIST_VALUE_COLUMN_NAME] == null ? string.Empty : spListItem[LIST_VALUE_COLUMN_NAME].ToString();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            // Items that matched no requested key leave foundKey empty and are not
                            // added.
                            if (!string.IsNullOrEmpty(foundKey))
                            {
                                listAppSettings.Add(new AppSetting { Name = foundKey, Value = value });
                            }
                        }

                        spWeb.Dispose();
                    }
                }
                catch (Exception ex)
                {

                }
            });
            // Runs even when the list could not be read, so the result holds at least one entry
            // for every requested key.
            foreach (string key in KeyNames)
            {
                if (!listAppSettings.Any(s => s.Name == key))
                {
                    listAppSettings.Add(new AppSetting { Name = key, Value = string.Empty });
                }
            }
            return listAppSettings;
        }
        public static string GetControlPointSiteUrl()
        {
            string ControlPointUrl = string.Empty;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPFarm localFarm = SPFarm.Local;
                if (localFarm != null && localFarm.Properties != null)
                {
                    // A missing property makes the Hashtable indexer return null and ToString
                    // throw, and nothing in this method catches it.
                    ControlPointUrl = localFarm.Properties["ControlPointSiteURL"].ToString();
                    string relativeurl = ControlPointUrl.EndsWith("/") ? "_layouts/belvovan/" : "/_layouts/belvovan/";
                    ControlPointUrl = ControlPointUrl + relativeurl;
                }
            });
            return ControlPointUrl;

        }
        public static SPList GetConfigList(SPWeb web, string listName)
        {
            // Matches the list's root folder name, the URL segment rather than the title, ignoring
            // case. A null web or no match gives null, and every list of the web is enumerated.
            SPList sPList = null;

            if (web == null)
            {
                return sPList;
            }
            var allLists = web.Lists.Cast<SPList>().Where(list => list.RootFolder.Name.Equals(listName, StringComparison.InvariantCultureIgnoreCase));
            if (allLists != null && allLists.Any())
            {
                sPList = allLists.FirstOrDefault();
            }
            return sPList;
        }

        private static SPListItem GetConfigSettingByKeyAndSPQuery(SPList spList, string key)
        {
            // Scans all items and returns the first whose key column, or Title when the key column
            // is missing, equals key exactly; a null list or no match gives null.
            SPListItem spListItem = null;
            if (spList != null)
            {
                SPQuery spListItemCollectionQuery = new SPQuery();
                SPListItemCollection listItems = spList.GetItems(spListItemCollectionQuery);
                foreach (SPListItem listItem in listItems)
                {
                    try
                    {
                        if (listItem.Fields.ContainsField(LIST_KEY_COLUMN_NAME))
                        {
                            // A null cell throws on ToString; the catch below skips that item and
                            // the scan goes on.
                            if (listItem[LIST_KEY_COLUMN_NAME].ToString() == key)
                            {
                                spListItem = listItem;
                                break;
                            }
                        }
                        else
                        {
                            if (listItem["Title"].ToString() == key)
                            {
                                spListItem = listItem;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //could not get the item property
                    }
                }
            }
            return spListItem;
        }

        #region SP Claim
        public static string DecodeClaim(string LoginName)
        {
            string loginName = null;

            SPClaimProviderManager claimManager = SPClaimProviderManager.Local;
            if (claimManager != null)
            {
                loginName = claimManager.DecodeClaim(LoginName).Value;
            }

            return loginName;
        }

        public static string EncodeClaim(string userLogin)
        {
            // Builds a user-logon-name claim with a trusted-provider issuer and returns its
            // encoded form; null when no local claim provider manager exists.
            string encodedUser = null;

            SPClaimProviderManager claimManager = SPClaimProviderManager.Local;
            if (claimManager != null)
            {
                SPClaim claim = new SPClaim(SPClaimTypes.UserLogonName, userLogin, SPClaimValueTypes.String, SPOriginalIssuers.Format(SPOriginalIssuerType.TrustedProvider));
                encodedUser = claimManager.EncodeClaim(claim);
            }

            return encodedUser;
        }
        #endregion SP Claim

        public static void ClearOlderThreadsFromQueue(List<Guid> uploadthreads)
        {
            // Clears UploadThread on every 'Send pending' submission whose thread id is not in
            // uploadthreads. All exceptions are swallowed, so the caller gets no sign of failure.
            try
            {
                string ConnectionString = "";
                // 365 selects the static connection string property; any other major version reads
                // 'xcAdminConnectionString' from the settings list.
                if (SPVersion == 365)
                {
                    ConnectionString = SharePointHelper.ControlPointConnectionString;
                }
                else
                {
                    ConnectionString = SharePointHelper.getAppSettings("xcAdminConnectionString");
                }
                dbConnection dbCon = new dbConnection(ConnectionString);
                var list = uploadthreads.Select(s => s.ToString()).ToList();
                // Each Guid is quoted and joined, e.g. two ids give 'g1','g2', ready for the NOT
                // IN list below.
                string joinuploadthreads = "'" + string.Join("','", list.ToArray()) + "'";
                string updateCommand = string.Format("update cpDocPiiSubmission set UploadThread = null where Status = 'Send pending' and UploadThread NOT IN ({0})", joinuploadthreads);
                dbCon.executeNonQuery(updateCommand);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
