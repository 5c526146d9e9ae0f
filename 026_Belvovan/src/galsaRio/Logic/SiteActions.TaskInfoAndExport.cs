/*
 * Records summaries and logs for site, list and list-item copy and move tasks, and exports
 * SharePoint content into package files. SetTaskInfo deserializes the task parameters and builds a
 * one-row DataTable whose columns depend on the action and the backup flags. It turns that table
 * into XML and hands it to the task writer as the task's summary. SetTaskDetail writes each
 * task-detail message to the TASKLOG connection under elevated privileges, against an object
 * chosen from the destination or source type, with GetEventType converting each stored event name.
 * The ExportObject overloads run an SPExport of the source object and return its errors as task
 * details in the updated parameters, while ExportSingleItemBeforeImport exports one destination
 * item without reporting errors to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using System.Diagnostics;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using System.Web.Services;
using Belvovan.Lib;
using System.Xml.Serialization;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations;

namespace galsaRio.Logic
{
    public partial class SiteActions : IDisposable
    {
        /// <summary>
        /// Builds a one-row summary table for the task and stores it as XML with WriteTaskInfo.
        /// Which columns appear depends on the action and on the backup flags.
        /// </summary>
        public static void SetTaskInfo(string xmlParam, string userName)
        {
            // Every value in the summary comes from this deserialized object, apart from the
            // userName argument. The explicit cast throws if the deserializer returns some other
            // type.
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlParam, typeof(MovingSiteParameters));
            // The traverse exists only for operation initialization and is disposed when the
            // summary has been written.
            using (var tempTrv = new Traverse(false, true, string.Empty))
            {
                // The action enum is passed by its name, for example "CopySite". The temporary
                // traverse is initialized for that operation before any table is built, and it is
                // not otherwise used in this method.
                OpFactory.InitializeTraverseOperation(param.Action.ToString(), tempTrv);

                // Site-level actions share one table layout, and list and list-item actions each
                // get their own layout in the branches below. An action that matches none of the
                // three branches writes no task info at all, because there is no final else.
                if (param.Action == MovingSiteParameters.ActionTypes.CopySite || param.Action == MovingSiteParameters.ActionTypes.MoveSite ||
                    param.Action == MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                {
                    // In the XML from GetXml, the table name becomes the element that wraps the
                    // single row. All three branches use the name TopInfo, so every summary has
                    // the same row element.
                    DataTable sourceTable = new DataTable("TopInfo");
                    // Every path through the nested ifs below assigns this array, so it is
                    // definitely assigned by the time it reaches createColumns.
                    string[] dataColums;
                    // There are four column sets, one per combination of source backup and
                    // destination backup. A column is present only when its value may be filled
                    // below.
                    if (param.BackupBeforeDelete)
                    {
                        if (!param.DestinationBackup)
                        {
                            // Source backup only. The seven shared columns come first, followed by
                            // the source backup path, for eight columns in all.
                            dataColums = new string[]{      "Source_URL",
                                                            "Source_Type",
                                                            "Shared_File_Location",
                                                            "Security_Included",
                                                            "Content_Settings",                                                              
                                                            "Destination_URL",
                                                            "Destination_Type",
                                                            "Source_Site_Backup_File_Location"       
                        };
                        }
                        else
                        {
                            // Both backups. The seven shared columns are followed by both backup
                            // paths, for nine columns.
                            dataColums = new string[]{      "Source_URL",
                                                            "Source_Type",
                                                            "Shared_File_Location",
                                                            "Security_Included",
                                                            "Content_Settings",                                                              
                                                            "Destination_URL",
                                                            "Destination_Type",
                                                            "Source_Site_Backup_File_Location",
                                                            "Destination_Site_Backup_File_Location"
                        };
                        }
                    }
                    else
                    {
                        if (!param.DestinationBackup)
                        {
                            // No backups. Only the seven shared columns are used, so neither
                            // backup-path column exists in the row.
                            dataColums = new string[]{      "Source_URL",
                                                            "Source_Type",
                                                            "Shared_File_Location",
                                                            "Security_Included",
                                                            "Content_Settings",                                                              
                                                            "Destination_URL",
                                                            "Destination_Type"                                                              
                        };
                        }
                        else
                        {
                            // Destination backup only. The seven shared columns are followed by
                            // the destination backup path, for eight columns.
                            dataColums = new string[]{      "Source_URL",
                                                            "Source_Type",
                                                            "Shared_File_Location",
                                                            "Security_Included",
                                                            "Content_Settings",                                                              
                                                            "Destination_URL",
                                                            "Destination_Type",
                                                            "Destination_Site_Backup_File_Location"                                                          
                        };
                        }
                    }
                    // A content-database move ignores the backup-flag column sets chosen above and
                    // always uses this fixed set of five columns.
                    if (param.Action == MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dataColums = new string[]{      "Source_URL",
                                                        "Destination_URL",
                                                        "Source_Site_Backup_File_Location",                                                        
                                                        "Source_Content_DB",
                                                        "Destination_Content_DB"
                                                       
                        };
                    }
                    // The columns are created from the chosen names. NewRow takes its schema from
                    // the table, so it must come after this call, and every later dr[...]
                    // assignment must name a column in this set.
                    Reports.ReportsCommon.createColumns(dataColums, sourceTable);
                    DataRow dr = sourceTable.NewRow();
                    // Source_URL appears in all five column sets, so it is written without any
                    // action check.
                    dr["Source_URL"] = param.SourceSiteURL;
                    // Columns that do not exist for a content-database move are skipped, because
                    // assigning to a missing column throws.
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        // A site-collection source gets the SiteCollection label. Every other
                        // source type, including Web, is labelled Site.
                        dr["Source_Type"] = (param.SourceObjectType == SPDeploymentObjectType.Site) ? xcAdminResources.SiteCollection : xcAdminResources.Site;
                    }
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        // Trailing slashes are trimmed so the joined path has exactly one
                        // separator. For example, "D:\share\" + "a.cmp" gives "D:\share\a.cmp".
                        dr["Shared_File_Location"] = param.FileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.FileName;
                    }
                    // Security counts as included only for SPIncludeSecurity.All. Any other
                    // setting, such as WssOnly or None, is shown as not included.
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dr["Security_Included"] = param.IncludeSecurity == SPIncludeSecurity.All ? xcAdminResources.Included : xcAdminResources.NotIncluded;                        
                    }
                    // For a content-database move this stays empty and is never written, because
                    // that column set has no Content_Settings.
                    string contentSettings = "";
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {                        
                        // All maps to all content and Content maps to limited content. Any other
                        // value, such as None, maps to no content.
                        if (param.IncludeDescendants == SPIncludeDescendants.All)
                        {
                            contentSettings = xcAdminResources.AllContent;
                        }
                        else if (param.IncludeDescendants == SPIncludeDescendants.Content)
                        {
                            contentSettings = xcAdminResources.LimitedContent;
                        }
                        else
                        {
                            contentSettings = xcAdminResources.NoContent;
                        }
                    }                    
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dr["Content_Settings"] = contentSettings;
                    }
                    // Destination_URL is present in every column set, so it is assigned without a
                    // check.
                    dr["Destination_URL"] = param.TaskInfoDestinationURL;
                    // The label depends only on DestionationObjectType and DestinationOverwrite,
                    // not on the action.
                    string destinationType = "";
                    // The comparison is exact and case-sensitive, so a value such as "wap" falls
                    // through to the Site label.
                    if (param.DestionationObjectType == "WAP")
                    {
                        destinationType = xcAdminResources.SiteCollection;
                    }
                    else
                    {
                        destinationType = xcAdminResources.Site;
                        // Overwriting with a "SITE" destination creates a site collection, so the
                        // label matches the WAP case.
                        if (param.DestionationObjectType == "SITE" && param.DestinationOverwrite)
                        {
                            destinationType = xcAdminResources.SiteCollection;
                        }
                    }
                    // The label is computed for every action but written only when the action is
                    // not a content-database move, because that fixed set has no Destination_Type
                    // column.
                    if (param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dr["Destination_Type"] = destinationType;
                    }

                    // No action check is needed here. The content-database set always contains
                    // this column, and for the other actions a true BackupBeforeDelete already
                    // chose a set that includes it.
                    if (param.BackupBeforeDelete)
                    {
                        dr["Source_Site_Backup_File_Location"] = param.BackupFileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.BackupFileName;
                    }
                    // Runs after the BackupBeforeDelete assignment, so for a content-database move
                    // with backup/restore this value replaces any path written just above.
                    if (param.Action == MovingSiteParameters.ActionTypes.MoveToAnotherContentDB && param.UseBackupRestore)
                    {
                        // Swaps the trailing CAB extension for BAK, since this move writes a
                        // database backup. For example, "site.CAB" becomes "site." + "BAK" =
                        // "site.BAK". TrimEnd strips every trailing 'C', 'A' or 'B' character, not
                        // only the extension.
                        dr["Source_Site_Backup_File_Location"] = param.BackupFileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.BackupFileName.TrimEnd(new char[] { 'C', 'A', 'B' }) + "BAK";
                    }
                    // This condition matches exactly the column sets that contain
                    // Destination_Site_Backup_File_Location: non-content-database actions with
                    // DestinationBackup true.
                    if (param.DestinationBackup && param.Action != MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dr["Destination_Site_Backup_File_Location"] = param.DestinationBackupFileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.DestinationBackupFileName;
                    }
                    // Both content-database columns exist only in the fixed five-column set, so
                    // they are written only under the same action check.
                    if (param.Action == MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                    {
                        dr["Source_Content_DB"] = param.SourceContentDBName;
                        dr["Destination_Content_DB"] = param.DestinationContentDBName;
                    }
                    // The row must be added to the table before GetXml runs, or the generated XML
                    // would contain no row element.
                    sourceTable.Rows.Add(dr);
                    // The DataSet name becomes the root element of the XML and wraps the single
                    // TopInfo row element.
                    DataSet myDataSet = new DataSet("UserData");
                    myDataSet.Tables.Add(sourceTable);
                    // GetXml writes each column of the row as a child element, in column order.
                    // Fields that were never assigned hold DBNull and are left out of the output,
                    // so columns skipped above produce no element.
                    string xmlString = myDataSet.GetXml();
                    // Adds a newline character entity before each closing tag so every value ends
                    // on its own line in the task log. Replace is case-sensitive and matches only
                    // exact tag names. A tag missing from the XML, such as a column left out for
                    // this action, is left unchanged.
                    xmlString = xmlString.Replace("</SOURCE_URL>", "&#10;</SOURCE_URL>");
                    xmlString = xmlString.Replace("</SOURCE_TYPE>", "&#10;</SOURCE_TYPE>");
                    xmlString = xmlString.Replace("</SHARED_FILE_LOCATION>", "&#10;</SHARED_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</SECURITY_INCLUDED>", "&#10;</SECURITY_INCLUDED>");
                    xmlString = xmlString.Replace("</CONTENT_SETTINGS>", "&#10;</CONTENT_SETTINGS>");
                    xmlString = xmlString.Replace("</DESTINATION_URL>", "&#10;</DESTINATION_URL>");
                    xmlString = xmlString.Replace("</DESTINATION_TYPE>", "&#10;</DESTINATION_TYPE>");
                    xmlString = xmlString.Replace("</SOURCE_SITE_BACKUP_FILE_LOCATION>", "&#10;</SOURCE_SITE_BACKUP_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</DESTINATION_SITE_BACKUP_FILE_LOCATION>", "&#10;</DESTINATION_SITE_BACKUP_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</SOURCE_CONTENT_DB>", "&#10;</SOURCE_CONTENT_DB>");
                    xmlString = xmlString.Replace("</DESTINATION_CONTENT_DB>", "&#10;</DESTINATION_CONTENT_DB>");
                    // This becomes the task name passed to WriteTaskInfo together with the XML
                    // summary.
                    string copyMovingParam = "";
                    // Any other action leaves the task name empty, but only the three actions
                    // tested above reach this switch.
                    switch (param.Action)
                    {
                        case MovingSiteParameters.ActionTypes.CopySite:
                            copyMovingParam = COPY_SITE_ACTION;
                            break;
                        case MovingSiteParameters.ActionTypes.MoveSite:
                            copyMovingParam = MOVE_SITE_ACTION;
                            break;
                        case MovingSiteParameters.ActionTypes.MoveToAnotherContentDB:
                            // A content-database move uses this literal task name, while the copy
                            // and move cases use the class constants.
                            copyMovingParam = "Move_Site_to_New_Content_Database";
                            break;
                    }
                    // The task ID is written in its string form. This branch records the summary
                    // under the userName argument, unlike the list and list-item branches below.
                    OperationBase.TaskWriter.WriteTaskInfo(param.TaskID.ToString(), xmlString, userName, copyMovingParam);
                }
                else if (param.Action == MovingSiteParameters.ActionTypes.CopyList || param.Action == MovingSiteParameters.ActionTypes.MoveList)
                {
                    // The same table and DataSet names as the site branch, so list summaries have
                    // the same root and row elements.
                    DataTable sourceTable = new DataTable("TopInfo");
                    // Six fixed columns. Unlike the site branch, there are no security, content or
                    // destination-type columns, and the column set does not vary.
                    Reports.ReportsCommon.createColumns(new string[]{ "Source_URL", "Source_Type", "Shared_File_Location",
                                                                      "Destination_URL", "Backup_File_Location", "Destination_List_Backup_File_Location"
                        }, sourceTable);
                    DataRow dr = sourceTable.NewRow();
                    // For lists the source URL is the site URL on its own. The list-item branch
                    // appends the web URL instead.
                    dr["Source_URL"] = param.SourceSiteURL;
                    // A list source always uses the List label, whatever SourceObjectType holds.
                    dr["Source_Type"] = xcAdminResources.List;
                    // The shared file path is joined the same way as in the site branch: trailing
                    // slashes are trimmed and one backslash is inserted before the file name.
                    dr["Shared_File_Location"] = param.FileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.FileName;
                    dr["Destination_URL"] = param.TaskInfoDestinationURL;
                    // Backup_File_Location holds only the folder. No file name is appended, unlike
                    // the other path columns.
                    dr["Backup_File_Location"] = param.BackupFileLocation;
                    // Without a destination backup the column stays unassigned, so its element is
                    // missing from the XML and the matching tag replacement below leaves the
                    // string unchanged.
                    if (param.DestinationBackup)
                    {
                        dr["Destination_List_Backup_File_Location"] = param.DestinationBackupFileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.DestinationBackupFileName;
                    }
                    sourceTable.Rows.Add(dr);
                    DataSet myDataSet = new DataSet("UserData");
                    myDataSet.Tables.Add(sourceTable);
                    string xmlString = myDataSet.GetXml();
                    xmlString = xmlString.Replace("</SOURCE_URL>", "&#10;</SOURCE_URL>");
                    xmlString = xmlString.Replace("</SOURCE_TYPE>", "&#10;</SOURCE_TYPE>");
                    xmlString = xmlString.Replace("</SHARED_FILE_LOCATION>", "&#10;</SHARED_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</DESTINATION_URL>", "&#10;</DESTINATION_URL>");
                    xmlString = xmlString.Replace("</BACKUP_FILE_LOCATION>", "&#10;</BACKUP_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</DESTINATION_LIST_BACKUP_FILE_LOCATION>", "&#10;</DESTINATION_LIST_BACKUP_FILE_LOCATION>");                     
                  
                    // The list summary is recorded under the site owner login, not the userName
                    // argument.
                    OperationBase.TaskWriter.WriteTaskInfo(param.TaskID.ToString(), xmlString, param.SiteOwnerLogin, param.Action == MovingSiteParameters.ActionTypes.MoveList ? MOVE_LIST_ACTION : COPY_LIST_ACTION);                            
                }
                else if (param.Action == MovingSiteParameters.ActionTypes.CopyListItem || param.Action == MovingSiteParameters.ActionTypes.MoveListItem)
                {
                    // For list items the columns are collected in a list, because three of them
                    // are added only when the matching feature flag is set.
                    DataTable sourceTable = new DataTable("TopInfo");
                    List<string> displayColumns = new List<string>();
                    // The order of these Add calls fixes the element order in the generated XML,
                    // because GetXml writes columns in table order.
                    displayColumns.Add("Source_Url");
                    displayColumns.Add("Source_List_Name");
                    displayColumns.Add("Source_Type");
                    displayColumns.Add("Number_Of_Items");
                    // Optional columns are added only when the feature exists, so the matching row
                    // fields and tag replacements below are guarded by the same flags.
                    if (param.IsRetainObjectIdsAvaliable)
                        displayColumns.Add("Retain_Object_Ids");
                    if (param.IsVersioningAvaliableAtSrc)
                        displayColumns.Add("Source_Version");
                    if (param.IsVersioningAvaliableAtDest)
                        displayColumns.Add("Destination_Version");
                    // From here on the columns are unconditional. They follow the optional ones,
                    // so the element order shifts with the flags.
                    displayColumns.Add("Security_Included");
                    displayColumns.Add("Shared_File_Location");
                    displayColumns.Add("Destination_URL");
                    displayColumns.Add("Backup_File_Location");
                    displayColumns.Add("Destination_Site_Backup_File_Location");

                    Reports.ReportsCommon.createColumns(displayColumns.ToArray(), sourceTable);
                    DataRow dr = sourceTable.NewRow();
                    // The source URL joins the site URL and the web URL with a slash. For example,
                    // "sites/a" and "docs" give "sites/a/docs", and an empty web URL leaves a
                    // trailing slash.
                    dr["Source_Url"] = param.SourceSiteURL + @"/" + param.SourceWebURL;
                    dr["Source_List_Name"] = param.SourceTitle;
                    // List-item sources always use the ListItem label, whatever SourceObjectType
                    // holds.
                    dr["Source_Type"] = xcAdminResources.ListItem;
                    // The item count is the length of the ListItems array, which must not be null
                    // here.
                    dr["Number_Of_Items"] = param.ListItems.Length.ToString();
                    // The Yes or No label is written only when the retain-ids column was created
                    // above, under the same flag.
                    if (param.IsRetainObjectIdsAvaliable)
                        dr["Retain_Object_Ids"] = param.RetainObjectIds ? "Yes" : "No";
                    if (param.IsVersioningAvaliableAtSrc)
                    {
                        string sourceVersion = "";
                        // Each known SPIncludeVersions value is mapped to a readable English
                        // label, not a resource string.
                        switch (param.ExportVersion)
                        {
                            case SPIncludeVersions.All: // All
                                sourceVersion = "All";
                                break;
                            case SPIncludeVersions.CurrentVersion: // Current
                                sourceVersion = "Current Version";
                                break;
                            case SPIncludeVersions.LastMajor: // LastMajor
                                sourceVersion = "Last Major";
                                break;
                            case SPIncludeVersions.LastMajorAndMinor: // LastMajorAndMinor
                                sourceVersion = "Last Major And Minor";
                                break;
                            // An unlisted version option leaves the column as an empty string.
                            default:
                                break;
                        }
                        dr["Source_Version"] = sourceVersion;
                    }
                    if (param.IsVersioningAvaliableAtDest)
                        dr["Destination_Version"] = param.ImportVersion == SPUpdateVersions.Append ? "Append (save as a newer version)" : "Overwrite";
                    // Only SPIncludeSecurity.All counts as Yes. This branch uses literal Yes and
                    // No instead of the resource strings used in the site branch.
                    dr["Security_Included"] = param.IncludeSecurity == SPIncludeSecurity.All ? "Yes" : "No";
                    dr["Shared_File_Location"] = param.FileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.FileName;
                    // This branch uses the full destination site URL, while the site and list
                    // branches use TaskInfoDestinationURL.
                    dr["Destination_URL"] = param.DestionationSiteFullURL;
                    // As in the list branch, only the backup folder is recorded, with no file
                    // name.
                    dr["Backup_File_Location"] = param.BackupFileLocation;
                    if (param.DestinationBackup)
                    {
                        dr["Destination_Site_Backup_File_Location"] = param.DestinationBackupFileLocation.TrimEnd(new char[] { '\\', '/' }) + @"\" + param.DestinationBackupFileName;
                    }

                    sourceTable.Rows.Add(dr);
                    DataSet myDataSet = new DataSet("UserData");
                    myDataSet.Tables.Add(sourceTable);
                    string xmlString = myDataSet.GetXml();
                    // The replacements run in column order. Each one affects only closing tags
                    // that are present and match exactly, so replacing a missing tag is harmless.
                    xmlString = xmlString.Replace("</SOURCE_URL>", "&#10;</SOURCE_URL>");
                    xmlString = xmlString.Replace("</SOURCE_LIST_NAME>", "&#10;</SOURCE_LIST_NAME>");
                    xmlString = xmlString.Replace("</SOURCE_TYPE>", "&#10;</SOURCE_TYPE>");
                    xmlString = xmlString.Replace("</NUMBER_OF_ITEMS>", "&#10;</NUMBER_OF_ITEMS>");
                    if (param.IsRetainObjectIdsAvaliable)
                        xmlString = xmlString.Replace("</RETAIN_OBJECT_IDS>", "&#10;</RETAIN_OBJECT_IDS>");
                    if (param.IsVersioningAvaliableAtSrc)
                        xmlString = xmlString.Replace("</SOURCE_VERSION>", "&#10;</SOURCE_VERSION>");
                    if (param.IsVersioningAvaliableAtDest)
                        xmlString = xmlString.Replace("</DESTINATION_VERSION>", "&#10;</DESTINATION_VERSION>");
                    xmlString = xmlString.Replace("</SECURITY_INCLUDED>", "&#10;</SECURITY_INCLUDED>");
                    xmlString = xmlString.Replace("</SHARED_FILE_LOCATION>", "&#10;</SHARED_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</DESTINATION_URL>", "&#10;</DESTINATION_URL>");
                    xmlString = xmlString.Replace("</BACKUP_FILE_LOCATION>", "&#10;</BACKUP_FILE_LOCATION>");
                    xmlString = xmlString.Replace("</DESTINATION_SITE_BACKUP_FILE_LOCATION>", "&#10;</DESTINATION_SITE_BACKUP_FILE_LOCATION>");
                    
                    // As in the list branch, the summary is recorded under SiteOwnerLogin. The
                    // action selects either the move or the copy task name for list items.
                    OperationBase.TaskWriter.WriteTaskInfo(param.TaskID.ToString(), xmlString, param.SiteOwnerLogin, param.Action == MovingSiteParameters.ActionTypes.MoveListItem ? MOVE_LIST_ITEM_ACTION : COPY_LIST_ITEM_ACTION);                                        

                }                
            }
        }

        /// <summary>
        /// Converts the stored event-type name to an SPAuditEventType. Returns null when the name
        /// is missing or cannot be parsed.
        /// </summary>
        public static SPAuditEventType? GetEventType(TaskDetailMessages item)
        {
            // A null name returns null without attempting to parse.
            if (item.EventType != null)
            {
                try
                {
                    // Enum.Parse throws for a name that is not an SPAuditEventType member, and is
                    // case-sensitive. Any such failure yields null, so a detail is still written
                    // without an audit event type.
                    SPAuditEventType defaultValue = (SPAuditEventType)Enum.Parse(typeof(SPAuditEventType), item.EventType);
                    return defaultValue;
                }
                catch
                {
                    // The bare catch turns any exception from Enum.Parse, including an empty or
                    // whitespace name, into null rather than letting it escape to the detail loop.
                    return null;
                }

            }
            else
                return null;
        }

        /// <summary>
        /// Writes each task-detail message to the task log, against the destination object when
        /// isDestination is set and otherwise against the source object. The connection is opened
        /// under elevated privileges and closed in finally, even when a write throws.
        /// </summary>
        public static bool SetTaskDetail(string xmlObject, bool isDestination = false)
        {
            // This starts false and is raised only by a detail's TaskError flag. It becomes the
            // method's return value.
            bool isError = false;
            // The traverse is created outside the elevated delegate and disposed after the
            // delegate returns. The delegate captures it together with isError.
            using (var trv = new Traverse())
            {
                // Deserializing, opening the connection and opening every SharePoint object below
                // all happen inside this elevated delegate.
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(MovingSiteParameters));

                    // This is reassigned from each detail before that detail is written, so no
                    // value carries over between details.
                    SPAuditEventType? eventType = default(SPAuditEventType?);
                    // With no details, no connection is opened and the method returns false.
                    if (param.TaskDetails != null)
                    {
                        // The manager is created only when there are details. An empty TaskDetails
                        // array still opens and closes the connection but writes nothing.
                        WebDataManager objMgr = new Belvovan.Lib.WebDataManager();
                        try
                        {
                            // The connection is opened under the name TASKLOG, the same name the
                            // finally block closes. Every WriteTaskDetail call below receives this
                            // manager.
                            objMgr.OpenConnection("TASKLOG", Common.GetConnectionString(Common.xcAdminConn));
                            // The traverse is initialized twice, first by the operation factory
                            // and then by its own InitializeTraverse, both times with the action
                            // name. This happens before the user and task ID are set.
                            OpFactory.InitializeTraverseOperation(param.Action.ToString(), trv);

                            trv.InitializeTraverse(param.Action.ToString());
                            // The user and task ID are set once before either loop, so every
                            // detail written with this traverse carries them.
                            trv.sCurrentUser = param.SPUserName;
                            trv.taskID = param.TaskID.ToString();

                            // isDestination only chooses which object each detail is logged
                            // against. Error latching, progress updates and event parsing are the
                            // same in both loops.
                            if (isDestination)
                            {
                                foreach (var td in param.TaskDetails)
                                {
                                    // Once any detail reports an error, isError stays true for the
                                    // rest of the loop. Later details are still written, but with
                                    // a null traverse and no progress update.
                                    if (!isError)
                                        isError = td.TaskError;
                                    Traverse detailTraverse = null;
                                    if (!isError)
                                    {
                                        detailTraverse = trv;
                                        // A new monitor is created for each detail, and the status
                                        // is set under the task ID to that detail's message.
                                        galsaRio.Logic.ProgressMonitor pm = new galsaRio.Logic.ProgressMonitor();
                                        pm.SetStatus(param.TaskID.ToString(), td.TaskDetailMsg);
                                    }

                                    // This is null when the detail has no event name or its name
                                    // does not parse. WriteTaskDetail still receives the detail in
                                    // that case.
                                    eventType = GetEventType(td);

                                    // A WAP destination logs against the destination web
                                    // application object held in the parameters, without opening
                                    // any site.
                                    if (param.DestionationObjectType == "WAP")
                                    {
                                        OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, param.DestionationFarmWebApplication, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                    }
                                    // This is a separate if, not an else-if on the WAP branch. For
                                    // "WAP" the chain continues into the list/list-item branch
                                    // below, which can write the same detail a second time.
                                    if (param.DestionationObjectType == "SITE")
                                    {
                                        // Without overwrite, the detail goes to the existing site
                                        // collection at the full URL. With overwrite it goes to
                                        // the web application instead, as in the WAP case.
                                        if (!param.DestinationOverwrite)
                                        {
                                            // The site is opened and disposed again for every
                                            // detail entry. Each write therefore uses its own
                                            // SPSite, and none stays open across the loop.
                                            using (SPSite siteDestination = new SPSite(param.DestionationSiteFullURL))
                                            {
                                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, siteDestination, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                            }
                                        }
                                        else
                                        {
                                            OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, param.DestionationFarmWebApplication, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                        }
                                    }
                                    else if (param.DestionationObjectType == "WEB")
                                    {
                                        // A WEB destination opens the site collection at the full
                                        // URL first and then picks the web or the site inside it.
                                        using (var destSPSite = new SPSite(param.DestionationSiteFullURL))
                                        {
                                            if (!param.DestinationOverwrite)
                                            {
                                                // GetDestRelativeUrl derives the web to open from
                                                // the full destination URL and the site's
                                                // server-relative URL.
                                                using (SPWeb web = destSPSite.OpenWeb(GetDestRelativeUrl(param.DestionationSiteFullURL, destSPSite.ServerRelativeUrl)))
                                                {
                                                    try
                                                    {
                                                        // Reading ID fails when the opened web does not
                                                        // exist. The catch then writes the detail against
                                                        // the site collection instead.
                                                        Guid webId = web.ID;
                                                        OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, web, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                                    }
                                                    catch
                                                    {
                                                        OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, destSPSite, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                // With overwrite, the detail is written against the
                                                // site collection rather than against a web.
                                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, destSPSite, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                            }
                                        }
                                    }
                                    else if (param.SourceObjectType == SPDeploymentObjectType.List || param.SourceObjectType == SPDeploymentObjectType.ListItem)
                                    {
                                        // This branch is reached only when the destination type is
                                        // neither SITE nor WEB. Any other destination type with a
                                        // source that is not a list or list item writes nothing
                                        // for the detail, unless it is WAP.
                                        using (SPSite dsite = new SPSite(param.DestionationSiteFullURL))
                                        {
                                            // The destination web is opened by
                                            // DestinationRelativeURL, not by GetDestRelativeUrl as
                                            // in the WEB branch.
                                            using (SPWeb dweb = dsite.OpenWeb(param.DestinationRelativeURL))
                                            {
                                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, dweb, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (var td in param.TaskDetails)
                                {
                                    Traverse detailTraverse = null;
                                    if (!isError)
                                        isError = td.TaskError;
                                    // The same latching rule as the destination loop applies.
                                    // After the first error, progress status stops changing, so
                                    // the monitor shows the last message before the failure.
                                    if (!isError)
                                    {
                                        detailTraverse = trv;
                                        galsaRio.Logic.ProgressMonitor pm = new galsaRio.Logic.ProgressMonitor();
                                        pm.SetStatus(param.TaskID.ToString(), td.TaskDetailMsg);
                                    }

                                    eventType = GetEventType(td);

                                    // A site-collection source logs against the site at
                                    // SourceSiteURL, which is opened and disposed for each detail.
                                    if (param.SourceObjectType == SPDeploymentObjectType.Site)
                                    {
                                        using (SPSite siteSource = new SPSite(param.SourceSiteURL))
                                        {
                                            OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, siteSource, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                        }
                                    }
                                    else if (param.SourceObjectType == SPDeploymentObjectType.Web)
                                    {
                                        using (SPSite src = new SPSite(param.SourceSiteURL))
                                        {
                                            // A web source is opened by its GUID,
                                            // SourceObjectGuid, inside the source site collection,
                                            // not by URL.
                                            using (SPWeb web = src.OpenWeb(param.SourceObjectGuid))
                                            {
                                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, web, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                            }
                                        }
                                    }
                                    else if (param.SourceObjectType == SPDeploymentObjectType.List || param.SourceObjectType == SPDeploymentObjectType.ListItem)
                                    {
                                        using (SPSite src = new SPSite(param.SourceSiteURL))
                                        {
                                            // A list or list-item source logs against the web at
                                            // SourceWebURL. Any other source type writes nothing
                                            // for that detail.
                                            using (SPWeb web = src.OpenWeb(param.SourceWebURL))
                                            {
                                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), objMgr, web, td.TaskDetailMsg, td.TaskError, detailTraverse, eventType);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Trace ID 700 identifies failures in this method. The export methods
                            // below use 701 and 702.
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch, 700);
                            isError = false;
                        }
                        finally
                        {
                            // Closing in finally keeps the TASKLOG connection from staying open
                            // after an exception thrown inside the loop.
                            objMgr.CloseConnection("TASKLOG");
                        }
                    }
                });
            }
            // This is true when a detail carried TaskError and the loop finished without throwing.
            // An exception leaves it false.
            return isError;
        }

        /// <summary>
        /// This XML wrapper deserializes the parameters, runs the typed overload with the caller's
        /// overwrite flag, and serializes the updated parameters, including any export error
        /// details, back to XML.
        /// </summary>
        public string ExportObject(string xmlObject, string fileName, string fileLocation, bool OverwriteDestination)
        {
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(MovingSiteParameters));
            var result = ExportObject(param, fileName, fileLocation, OverwriteDestination);
            return Common.SerializeObjectToXML(result, typeof(MovingSiteParameters));
        }
        /// <summary>
        /// Exports one list item to a file so it can be restored if the following import overwrites
        /// it. Errors are only traced, so the import goes ahead even when this export fails.
        /// </summary>
        public static void ExportSingleItemBeforeImport(string xmlObject, string fileName, string fileLocation, bool OverwriteDestination, Guid ItemGuid)
        {
            // Deserialization happens before the elevated delegate and outside its try, so
            // malformed XML throws to the caller instead of being traced.
            MovingSiteParameters param = (MovingSiteParameters)Common.DeserializeXMLToObject(xmlObject, typeof(MovingSiteParameters));
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    Microsoft.SharePoint.Deployment.SPExportObject unusedExportObject = new SPExportObject();
                    List<Microsoft.SharePoint.Deployment.SPExportObject> lsObj = new List<Microsoft.SharePoint.Deployment.SPExportObject>();
                    // Only a list-item source adds an export object. For any other type,
                    // settings.ExportObjects stays empty.
                    if (param.SourceObjectType == SPDeploymentObjectType.ListItem)
                    {
                        // The item is exported with all descendants, whatever
                        // param.IncludeDescendants says.
                        Microsoft.SharePoint.Deployment.SPExportObject objSpExportObjectTopLvl = new SPExportObject();
                        // The item is identified only by the ItemGuid argument. Nothing in param's
                        // ListItems is used here.
                        objSpExportObjectTopLvl.Id = ItemGuid;
                        objSpExportObjectTopLvl.Type = SPDeploymentObjectType.ListItem;
                        objSpExportObjectTopLvl.IncludeDescendants = SPIncludeDescendants.All;
                        lsObj.Add(objSpExportObjectTopLvl);
                    }
                    unusedExportObject.IncludeDescendants = param.IncludeDescendants;

                    // The settings are built from scratch and share nothing with those used by
                    // ExportObject.
                    SPExportSettings settings = new SPExportSettings();
                    if (param.SourceObjectType == SPDeploymentObjectType.ListItem)
                    {
                        foreach (var item in lsObj)
                        {
                            settings.ExportObjects.Add(item);
                        }
                    }
                    // Replaces any earlier export with the same base name, so repeated backups of
                    // the same file name do not fail.
                    settings.OverwriteExistingDataFile = true;
                    // An empty argument falls back to the location and file name stored in the
                    // parameters.
                    if (string.IsNullOrEmpty(fileLocation))
                        settings.FileLocation = param.FileLocation;
                    else
                        settings.FileLocation = fileLocation;
                    if (string.IsNullOrEmpty(fileName))
                        settings.BaseFileName = param.FileName;
                    else
                        settings.BaseFileName = fileName;
                    // The log sits next to the export file. For example, "D:\bak\" and "item1"
                    // give "D:\bak\item1.export.log".
                    settings.LogFilePath = settings.FileLocation.TrimEnd(new char[] { '/', '\\' }) + @"\" + settings.BaseFileName + ".export.log";
                    // The package is always compressed here, unlike ExportObject, which follows
                    // param.Compress.
                    settings.FileCompression = true;
                    settings.CommandLineVerbose = false;
                    // ExportAll exports the full content of the object rather than only its
                    // changes.
                    settings.ExportMethod = SPExportMethodType.ExportAll;

                    // Security is left out of the backup export.
                    settings.IncludeSecurity = SPIncludeSecurity.None;


                    // The item is read from the destination site, because that is where the import
                    // will overwrite it.
                    settings.SiteUrl = param.DestionationSiteFullURL;

                    // All settings are fixed before SPExport is constructed. Run then performs the
                    // export with them.
                    SPExport export = new SPExport(settings);
                    // The export object is disposed even when Run throws, and the outer catch then
                    // traces the error.
                    try
                    {
                        export.Run();
                    }
                    finally
                    {
                        export.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // No error is returned or recorded as a task detail. A failed export leaves
                    // only trace 701.
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch, 701);
                }
            });
        }

        /// <summary>
        /// This overload always passes true for OverwriteDestination.
        /// </summary>
        public MovingSiteParameters ExportObject(MovingSiteParameters param, string fileName, string fileLocation)
        {
            // This overload exists for callers that always want an existing package of the same
            // name replaced.
            return ExportObject(param, fileName, fileLocation, true);
        }

        /// <summary>
        /// Exports the source object of param (the site collection, site or list, or the list items
        /// named in ListItems) to fileName in fileLocation (empty ones fall back to the values in
        /// param). The returned parameters name the package for the import; export errors come
        /// back as error task details.
        /// </summary>
        public MovingSiteParameters ExportObject(MovingSiteParameters param, string fileName, string fileLocation, bool OverwriteDestination)
        {
            // exportErrors is an instance field that the Error handler below also writes. Clearing
            // it first keeps errors from an earlier run on this instance out of the result.
            exportErrors.Clear();
            List<TaskDetailMessages> messages = new List<TaskDetailMessages>();

            SPExportSettings settings = new SPExportSettings();
            // For a list, SourceWebURL is used as the export site URL only when it is an absolute
            // URL, recognized by "://". A relative or empty web URL falls back to SourceSiteURL.
            settings.SiteUrl = (param.SourceObjectType == SPDeploymentObjectType.List && !string.IsNullOrEmpty(param.SourceWebURL) && param.SourceWebURL.Contains("://"))
                ? param.SourceWebURL : param.SourceSiteURL;
            // List items and files are exported as one object per entry in ListItems. If ListItems
            // is null, the single-object branch below exports SourceObjectGuid with that type
            // instead.
            if ((param.SourceObjectType == SPDeploymentObjectType.ListItem || param.SourceObjectType == SPDeploymentObjectType.File) && param.ListItems != null)
            {
                foreach (xcListItems item in param.ListItems)
                {
                    SPExportObject itemObject = new SPExportObject();
                    itemObject.Id = item.ItemId;
                    // Folders keep the Folder type. Every other entry, including files, is
                    // exported as ListItem.
                    itemObject.Type = item.ListItemType == SPDeploymentObjectType.Folder ? SPDeploymentObjectType.Folder : SPDeploymentObjectType.ListItem;
                    // Each item object uses the descendants setting from param, unlike the fixed
                    // All used in ExportSingleItemBeforeImport.
                    itemObject.IncludeDescendants = param.IncludeDescendants;
                    settings.ExportObjects.Add(itemObject);
                }
            }
            else
            {
                // Sites, webs and lists, and item types without a ListItems array, are exported as
                // one object named by SourceObjectGuid and SourceObjectType.
                SPExportObject exportObject = new SPExportObject();
                exportObject.Id = param.SourceObjectGuid;
                exportObject.Type = param.SourceObjectType;
                exportObject.IncludeDescendants = param.IncludeDescendants;
                settings.ExportObjects.Add(exportObject);
            }
            // An empty argument falls back to the value stored in param. The chosen value is
            // written back to param at the end.
            settings.FileLocation = string.IsNullOrEmpty(fileLocation) ? param.FileLocation : fileLocation;
            settings.BaseFileName = string.IsNullOrEmpty(fileName) ? param.FileName : fileName;
            // With false, an existing package of the same base name is not replaced, and the
            // resulting failure is reported through exportErrors.
            settings.OverwriteExistingDataFile = OverwriteDestination;
            settings.FileCompression = param.Compress;
            settings.IncludeSecurity = param.IncludeSecurity;
            settings.IncludeVersions = param.ExportVersion;
            settings.ExportMethod = SPExportMethodType.ExportAll;
            settings.CommandLineVerbose = false;
            // The log file sits beside the package. For example, a location of "D:\exp/" and the
            // name "site" give "D:\exp\site.export.log".
            settings.LogFilePath = settings.FileLocation.TrimEnd(new char[] { '/', '\\' }) + @"\" + settings.BaseFileName + ".export.log";

            SPExport export = new SPExport(settings);
            // Each Error event adds its message to exportErrors, so errors reported during Run
            // through the event appear in the result alongside any thrown exception.
            export.Error += delegate (object sender, SPDeploymentErrorEventArgs e) { exportErrors.Add(e.ErrorMessage); };
            try
            {
                export.Run();
            }
            catch (Exception ex)
            {
                // A thrown exception's message joins the same list, so the caller receives it as
                // an error detail instead of an exception.
                exportErrors.Add(ex.Message);
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch, 702);
            }
            finally
            {
                // The export is disposed whether Run succeeded, raised errors through the event or
                // threw.
                export.Dispose();
            }

            // Each error message becomes one detail built with the source type name, the name of
            // SPAuditEventType.Copy and true. With no errors, TaskDetails becomes an empty array,
            // not null.
            foreach (string err in exportErrors)
                messages.Add(new TaskDetailMessages(err, param.SourceObjectType.ToString(), SPAuditEventType.Copy.ToString(), true));

            // The resolved location and name, including any fallbacks, are written back, so a
            // later import reads the same package.
            param.FileLocation = settings.FileLocation;
            param.FileName = settings.BaseFileName;
            param.TaskDetails = messages.ToArray();
            // The same param instance that was passed in is modified and returned. No copy is
            // made.
            return param;
        }
    }

}
