/*
 * Holds the settings for copying or moving a site, list or list item, or for moving a site to
 * another content database, and turns them into a confirmation table. Nearly every member is a
 * plain get/set property filled elsewhere and read back here. Three [XmlIgnore] properties resolve
 * an SPWebApplication from a stored URL on every access, so they are not written out with the
 * rest. BuildDisplayTable first lets the base class add its rows, then uses Action to pick which
 * group of label/value rows to append.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using System.Data;
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using Microsoft.SharePoint.Utilities;
using System.Linq;
using System.Web;
using System.Data.Linq;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
namespace galsaRio.Logic
{
	public partial class SiteActions : IDisposable
	{
		public partial class MovingSiteParameters : ActionDataHolder, ICloneable, IValidatedModel
		{
			/// <summary>
			/// Selects the branch in BuildDisplayTable: MoveToAnotherContentDB, CopySite/MoveSite,
			/// CopyList/MoveList or CopyListItem/MoveListItem; any other value leaves only the base
			/// class rows.
			/// </summary>
			public ActionTypes Action { get; set; }

			/// <summary>
			/// Shown as the destination URL, destination site URL or destination location,
			/// depending on which copy/move branch runs.
			/// </summary>
			public string DestionationSiteFullURL { get; set; }

			public bool CopyDocumentID { get; set; }

			/// <summary>
			/// When false, BuildDisplayTable omits the destination backup rows; for sites it also
			/// decides whether a SITE destination shows navigation options or the content database.
			/// </summary>
			public bool DestinationOverwrite { get; set; }

			/// <summary>
			/// Chooses which URL DestionationFarmWebApplication looks up: DestinationFarmWebAppUrl
			/// when true, DestionationSiteURL when false.
			/// </summary>
			public bool DestinationHostHeaderIsSiteName { get; set; }

			public string DestinationFarmWebAppUrl { get; set; }

			public SPIncludeSecurity IncludeSecurity { get; set; }

			public string FileLocation { get; set; }

			public bool Compress { get; set; }

			public SPIncludeVersions ExportVersion { get; set; }

			/// <summary>
			/// Shown as All content for All, limited content for Content, and no content for every
			/// other value.
			/// </summary>
			public SPIncludeDescendants IncludeDescendants { get; set; }

			public string[] SourceSiteCollectionAdmins { get; set; }

			public bool ExcludeDependencies { get; set; }

			public bool UseBlankSiteTemplate { get; set; }

			/// <summary>
			/// Displayed as the number followed by a resource text, e.g. 7 becomes "7 " plus the
			/// "days after successful copy" text.
			/// </summary>
			public int BackupDays { get; set; }

			public bool BackupBeforeDelete { get; set; }

			public string BackupFileLocation { get; set; }

			public string BackupFileName { get; set; }

			public bool DestinationBackup { get; set; }

			public string DestinationBackupFileLocation { get; set; }

			public string DestinationContentDBName { get; set; }

			public SPDeploymentObjectType SourceObjectType { get; set; }

			public uint SourceSiteLCID { get; set; }

			public int SourceCompatabilityLevel { get; set; }

			public string SourceTitle { get; set; }

			public Guid SourceObjectGuid { get; set; }

			public string SourceSiteURL { get; set; }

			public string SourceWebURL { get; set; }

			public bool InsertTaskInfo { get; set; }

			public string TaskInfoDestinationURL { get; set; }

			public string HasPermissionToLocation { get; set; }

			public string SourceServerRelativeUrl { get; set; }

			public Guid SelectedFolderID { get; set; }

			public bool IsDestinationFarmSame { get; set; }

			public string SourceListBaseTemplate { get; set; }

			public Guid TaskID { get; set; }

			public string SourceWebTemplate { get; set; }

			public bool UseSourceSiteTemplate { get; set; }

			public string FileName { get; set; }

			public bool UseBackupRestore { get; set; }

			public string DestinationBackupFileName { get; set; }

			/// <summary>
			/// Compared against the exact strings "SITE", "WEB" and "WAP"; the comparison is
			/// case-sensitive, so any other casing, or null, matches none of them.
			/// </summary>
			public string DestionationObjectType { get; set; }

			public Guid DestionationObjectGuid { get; set; }

			public string DestionationSiteURL { get; set; }

			public string DestinationSiteTitle { get; set; }

			public string DestinationRelativeURL { get; set; }

			public bool UseTopLinkBarFromParent { get; set; }

			public bool DisplayThisSiteInParentTopLinkBar { get; set; }

			public bool DisplayThisSiteInQuickLunchAtParent { get; set; }

			/// <summary>
			/// Shown instead of ADDestinationUserName for site actions only when
			/// VersionCompatible.AreUsersEqual reports the two names as different.
			/// </summary>
			public string SPDestinationUserName { get; set; }

			public string ADDestinationUserName { get; set; }

			public bool SourceListHasUniquePermission { get; set; }

			public string SPUserName { get; set; }

			public string SourceContentDBName { get; set; }

			public string SiteOwnerLogin { get; set; }

			public string SiteOwnerName { get; set; }

			public string SiteOwnerEmail { get; set; }

			public string DestionationFarmBelvovanURL { get; set; }

			/// <summary>
			/// Each read builds a new Uri from DestionationFarmBelvovanURL; a null string throws
			/// ArgumentNullException and a malformed one throws UriFormatException before any
			/// lookup happens.
			/// </summary>
			[XmlIgnore]
			internal SPWebApplication DestionationFarmBelvovanWebApplication => SPWebApplication.Lookup(new Uri(DestionationFarmBelvovanURL));

			/// <summary>
			/// Like the property above, this is computed on every access and never stored, so it
			/// follows the current values of the URL properties and the host-header flag.
			/// </summary>
			[XmlIgnore]
			public SPWebApplication DestionationFarmWebApplication => SPWebApplication.Lookup(new Uri(DestinationHostHeaderIsSiteName ? DestinationFarmWebAppUrl : DestionationSiteURL));

			/// <summary>
			/// Resolved from SourceSiteURL, with the same Uri exceptions for null or malformed
			/// input.
			/// </summary>
			[XmlIgnore]
			internal SPWebApplication SourceFarmWebApplication => SPWebApplication.Lookup(new Uri(SourceSiteURL));

			public string SourceFarmBelvovanURL { get; set; }

			public SerializableDictionary<Guid, Guid> ListItemGuidXref { get; set; }

			public List<WorkflowAssociationMigrationData> OOTB_WorkflowAssociationData { get; set; }

			public List<WorkflowAssociationMigrationData> Designer_WorkflowAssociationData { get; set; }

			public List<WebsiteWorkflowAssociationMigrationData> WebsiteMigrationData { get; set; }

			public string ListName { get; set; }

			public bool IncludeListWorkflowAssociations { get; set; }

			public bool IncludeWebWorkflowAssociations { get; set; }

			public bool IncludeSubsitesWorkflowAssociations { get; set; }

			public string ClaimsConflict { get; set; }

			public List<string> ReusableWorkflowNames { get; set; }

			[XmlArray]
			public TaskDetailMessages[] TaskDetails { get; set; }

			[XmlArray]
			public string[] SourceSiteListNames { get; set; }

			[XmlArray]
			public xcListItems[] ListItems { get; set; }

			/// <summary>
			/// Each inner array is read as a pair: index 0 is the source column and index 1 the
			/// destination column, whose DeleteThisColumn flag decides how the pair is displayed.
			/// </summary>
			[XmlArray]
			public xcMappedListItems[][] MappedListItems { get; set; }

			[XmlArray]
			public xcMetadata[] Metadata { get; set; }

			/// <summary>
			/// Only Append displays the "append, save as a newer version" text; any other value
			/// displays Overwrite.
			/// </summary>
			public SPUpdateVersions ImportVersion { get; set; }

			public bool IsVersioningAvaliableAtSrc { get; set; }

			public bool IsVersioningAvaliableAtDest { get; set; }

			public xcListPerms ListPerm { get; set; }

			public xcListItemPerms ListItemPerm { get; set; }

			public xcListFolderPerms ListFolderPerm { get; set; }

			[XmlArray]
			public xcAssignedItems[] SourceAssignedItems { get; set; }

			public bool UseCustomCredential { get; set; }

			public string CustomCredential { get; set; }

			public Guid CopyListItemDestListId { get; set; }

			public Guid CopyListItemDestFolderId { get; set; }

			public bool IsDestinationRootWeb { get; set; }

			public bool IsSourceRootWeb { get; set; }

			public bool IsRetainObjectIdsAvaliable { get; set; }

			public bool RetainObjectIds { get; set; }

			public Guid DestinationSiteGuidListItems { get; set; }

			public Guid SourceSiteGuidListItems { get; set; }

			public Guid DestinationSiteColId { get; set; }

			public int ListTemplateId { get; set; }

			/// <summary>
			/// Rows are appended in call order, so the base class rows come first and the groups
			/// below follow in the sequence written. Calls that pass an empty value add a group
			/// label such as DestinationSettings; the rows after it carry the values.
			/// </summary>
			public override void BuildDisplayTable(DataTable table, int Version)
			{
				base.BuildDisplayTable(table, Version);
				// Written as a separate if rather than part of the else-if chain below, but Action
				// holds one value, so at most one branch adds rows.
				if (Action == ActionTypes.MoveToAnotherContentDB)
				{
					SetValidationPageRow(xcAdminResources.DestinationContentDatabaseSelection, "", table);
					SetValidationPageRow(xcAdminResources.CurrentContentDB, SourceContentDBName, table);
					SetValidationPageRow(xcAdminResources.TargetContentDB, DestinationContentDBName, table);
					// The backup location row appears only when backup/restore is used for the
					// database move.
					if (UseBackupRestore)
					{
						SetValidationPageRow(xcAdminResources.BackupSettings, "", table);
						SetValidationPageRow(xcAdminResources.BackupLocation, DestinationBackupFileLocation, table);
					}
				}
				if (Action == ActionTypes.CopySite || Action == ActionTypes.MoveSite)
				{
					SetValidationPageRow(xcAdminResources.SourceSiteContentSettings, "", table);
					// Defaults to the empty string but is always replaced, because the final else
					// covers every value not matched above.
					string contentChoice = "";
					if (IncludeDescendants == SPIncludeDescendants.All)
					{
						contentChoice = xcAdminResources.AllContent;
					}
					else if (IncludeDescendants == SPIncludeDescendants.Content)
					{
						contentChoice = xcAdminResources.LimitedContent;
					}
					else
					{
						contentChoice = xcAdminResources.NoContent;
					}
					SetValidationPageRow(xcAdminResources.ContentType, contentChoice, table);
					SetValidationPageRow(xcAdminResources.DestinationSettings, "", table);
					SetValidationPageRow(xcAdminResources.TemporaryLocation, FileLocation, table);
					SetValidationPageRow(xcAdminResources.DestinationURL, DestionationSiteFullURL, table);
					if (Action == ActionTypes.MoveSite)
					{
						SetValidationPageRow(xcAdminResources.DeleteSourceSettings, "", table);
						// BackupDays is joined with a space and the resource text, so 30 shows as
						// "30 " plus the days-after-copy text.
						SetValidationPageRow(xcAdminResources.DeleteSource, BackupDays + " " + xcAdminResources.daysaftersuccessfulcopy, table);
						SetValidationPageRow(xcAdminResources.BackupJustBeforetheDelete, BackupBeforeDelete ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupLocation, BackupFileLocation, table);
					}
					SetValidationPageRow(xcAdminResources.OtherSettings, "", table);
					SetValidationPageRow(xcAdminResources.Compress, Compress ? xcAdminResources.yes : xcAdminResources.no, table);
					SetValidationPageRow(xcAdminResources.ExcludeDependencies, ExcludeDependencies ? xcAdminResources.yes : xcAdminResources.no, table);
					// Shows yes if either web or list workflow associations are included;
					// IncludeSubsitesWorkflowAssociations is not consulted here.
					SetValidationPageRow(xcAdminResources.IncludeSelectedContentWorkflow, (IncludeWebWorkflowAssociations || IncludeListWorkflowAssociations) ? xcAdminResources.yes : xcAdminResources.no, table);
					string versionChoice = "";
					// Only these four values set a label; any other ExportVersion leaves
					// versionChoice empty, and the Version row is added with an empty value.
					switch (ExportVersion)
					{
						case SPIncludeVersions.All:
							versionChoice = xcAdminResources.All1;
							break;
						case SPIncludeVersions.CurrentVersion:
							versionChoice = xcAdminResources.CurrentVersion;
							break;
						case SPIncludeVersions.LastMajor:
							versionChoice = xcAdminResources.LastMajor;
							break;
						case SPIncludeVersions.LastMajorAndMinor:
							versionChoice = xcAdminResources.LastMajorAndMinor;
							break;
					}
					SetValidationPageRow(xcAdminResources.Version, versionChoice, table);
					if (DestinationOverwrite)
					{
						// Inside this block DestinationOverwrite is already true, so this row
						// always reads yes.
						SetValidationPageRow(xcAdminResources.OverwriteDestinationSite, DestinationOverwrite ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupDestinationSite, DestinationBackup ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupLocationforDestinationSite, DestinationBackupFileLocation, table);
					}
					SetValidationPageRow(xcAdminResources.SecuritySettings, IncludeSecurity == SPIncludeSecurity.All ? xcAdminResources.yes : xcAdminResources.no, table);
					// A SITE destination that is not overwritten, or any WEB destination, gets the
					// three navigation rows. Everything else, including an overwritten SITE, WAP
					// or null, shows the destination content database instead.
					if ((DestionationObjectType == "SITE" && !DestinationOverwrite) || DestionationObjectType == "WEB")
					{
						SetValidationPageRow(xcAdminResources.ShowthisSiteontheQuickLaunchoftheParentSite, DisplayThisSiteInQuickLunchAtParent ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.DisplaythisSiteintheTopLinkBaroftheParent, DisplayThisSiteInParentTopLinkBar ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.UseTopLinkBarfromParentSite, UseTopLinkBarFromParent ? xcAdminResources.yes : xcAdminResources.no, table);
					}
					else
					{
						SetValidationPageRow(xcAdminResources.DestinationContentDatabase, DestinationContentDBName, table);
					}
					// Only shown when the running SharePoint version is below SPV14; the flag is
					// inverted, so UseBlankSiteTemplate true displays "no" for "same as the source
					// site".
					if (VersionCompatible.VersionNumber < Belvovan.SPAccessCore.SPVersion.SPV14)
					{
						SetValidationPageRow(xcAdminResources.InitialSiteTemplateSameastheSourceSite, UseBlankSiteTemplate ? xcAdminResources.no : xcAdminResources.yes, table);
					}
					// Starts with the AD name and switches to the SharePoint user name only for
					// WAP, SITE or WEB destinations whose two names AreUsersEqual does not match.
					string destinationUser = ADDestinationUserName;
					if (DestionationObjectType == "WAP" || DestionationObjectType == "SITE" || DestionationObjectType == "WEB")
					{
						if (!VersionCompatible.AreUsersEqual(ADDestinationUserName, SPDestinationUserName))
						{
							destinationUser = SPDestinationUserName;
						}
					}
					SetValidationPageRow(xcAdminResources.DestinationUser, destinationUser, table);
				}
				else if (Action == ActionTypes.CopyList || Action == ActionTypes.MoveList)
				{
					SetValidationPageRow(xcAdminResources.DestinationSettings, "", table);
					SetValidationPageRow(xcAdminResources.TemporaryLocation, FileLocation, table);
					SetValidationPageRow(xcAdminResources.DestinationSiteURL, DestionationSiteFullURL, table);
					if (Action == ActionTypes.MoveList)
					{
						SetValidationPageRow(xcAdminResources.DeleteSourceSettings, "", table);
						SetValidationPageRow(xcAdminResources.DeleteSource, BackupDays + " " + xcAdminResources.daysaftersuccessfulcopy, table);
						SetValidationPageRow(xcAdminResources.BackupBeforeDelete, BackupBeforeDelete ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupLocation, BackupFileLocation, table);
					}
					SetValidationPageRow(xcAdminResources.OtherSettings, "", table);
					SetValidationPageRow(xcAdminResources.Compress, Compress ? xcAdminResources.yes : xcAdminResources.no, table);
					SetValidationPageRow(xcAdminResources.ExcludeDependencies, ExcludeDependencies ? xcAdminResources.yes : xcAdminResources.no, table);
					// Only the list-level workflow flag matters here; the web flag used by the
					// site branch is ignored.
					SetValidationPageRow(xcAdminResources.IncludeListWorkflow, IncludeListWorkflowAssociations ? xcAdminResources.yes : xcAdminResources.no, table);
					string versionChoice = "";
					switch (ExportVersion)
					{
						case SPIncludeVersions.All:
							versionChoice = xcAdminResources.All1;
							break;
						case SPIncludeVersions.CurrentVersion:
							versionChoice = xcAdminResources.CurrentVersion;
							break;
						case SPIncludeVersions.LastMajor:
							versionChoice = xcAdminResources.LastMajor;
							break;
						case SPIncludeVersions.LastMajorAndMinor:
							versionChoice = xcAdminResources.LastMajorAndMinor;
							break;
					}
					SetValidationPageRow(xcAdminResources.Version, versionChoice, table);
					if (DestinationOverwrite)
					{
						// DestinationOverwrite is known to be true here, so the overwrite row
						// always reads yes.
						SetValidationPageRow(xcAdminResources.OverwriteDestinationList, DestinationOverwrite ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupDestinationList, DestinationBackup ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupDestinationListLocation, DestinationBackupFileLocation, table);
					}
					SetValidationPageRow(xcAdminResources.CopySecuritySettingforSelectedList, IncludeSecurity == SPIncludeSecurity.All ? xcAdminResources.yes : xcAdminResources.no, table);
					SetValidationPageRow(xcAdminResources.DestinationUser, ADDestinationUserName, table);
				}
				else if (Action == ActionTypes.CopyListItem || Action == ActionTypes.MoveListItem)
				{
					SetValidationPageRow(xcAdminResources.DestinationSettings, "", table);
					SetValidationPageRow(xcAdminResources.TemporaryLocation, FileLocation, table);
					SetValidationPageRow(xcAdminResources.DestinationLocation, DestionationSiteFullURL, table);
					// When MappedListItems is null the whole column mapping group is skipped.
					// Otherwise each inner array must be non-null and hold at least two entries,
					// or the indexing below throws.
					if (MappedListItems != null)
					{
						SetValidationPageRow(xcAdminResources.ColumnMapping, "", table);
						// For a jagged array, GetLength(0) equals the outer Length, so one row is
						// written per column pair.
						for (int i = 0; i < MappedListItems.GetLength(0); i++)
						{
							if (!MappedListItems[i][1].DeleteThisColumn)
							{
								// A kept pair with display names Title and Name shows as "- Title
								// <---> Name".
								SetValidationPageRow("-", MappedListItems[i][0].DisplayName + " <---> " + MappedListItems[i][1].DisplayName, table);
							}
							else
							{
								// A dropped destination column shows the source name followed by a
								// font tag that colors the "not copied" note red where the table
								// is shown as HTML.
								SetValidationPageRow("-", MappedListItems[i][0].DisplayName + " <---> <font color=\"red\">(" + xcAdminResources.Thiscolumnanditsvaluewillnotbecopied + ")</font>", table);
							}
						}
					}
					// The version group appears only when the source list supports versioning;
					// otherwise ExportVersion is not displayed at all for list items.
					if (IsVersioningAvaliableAtSrc)
					{
						SetValidationPageRow(xcAdminResources.SourceListItemVersionSelection, "", table);
						string versionChoice = "";
						switch (ExportVersion)
						{
							case SPIncludeVersions.All:
								versionChoice = xcAdminResources.All1;
								break;
							case SPIncludeVersions.CurrentVersion:
								versionChoice = xcAdminResources.CurrentVersion;
								break;
							case SPIncludeVersions.LastMajor:
								versionChoice = xcAdminResources.LastMajor;
								break;
							case SPIncludeVersions.LastMajorAndMinor:
								versionChoice = xcAdminResources.LastMajorAndMinor;
								break;
						}
						SetValidationPageRow(xcAdminResources.Version, versionChoice, table);
					}
					// For list items the delete-source group comes after the version rows, while
					// for sites and lists it comes right after the destination rows.
					if (Action == ActionTypes.MoveListItem)
					{
						SetValidationPageRow(xcAdminResources.DeleteSourceSettings, "", table);
						SetValidationPageRow(xcAdminResources.DeleteSource, BackupDays + " " + xcAdminResources.daysaftersuccessfulcopy, table);
						SetValidationPageRow(xcAdminResources.BackupSiteBeforeDeleteListItem, BackupBeforeDelete ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupLocation, BackupFileLocation, table);
					}
					SetValidationPageRow(xcAdminResources.OtherSettings, "", table);
					SetValidationPageRow(xcAdminResources.Compress, Compress ? xcAdminResources.yes : xcAdminResources.no, table);
					SetValidationPageRow(xcAdminResources.ExcludeDependencies, ExcludeDependencies ? xcAdminResources.yes : xcAdminResources.no, table);
					SetValidationPageRow(xcAdminResources.CopySecuritySettingsforSelectedListItem, IncludeSecurity == SPIncludeSecurity.All ? xcAdminResources.yes : xcAdminResources.no, table);
					// The append/overwrite choice is shown only when the destination list supports
					// versioning.
					if (IsVersioningAvaliableAtDest)
					{
						SetValidationPageRow(xcAdminResources.OverwriteOption, ImportVersion == SPUpdateVersions.Append ? xcAdminResources.Appendsaveasanewerversion : xcAdminResources.Overwrite, table);
					}
					// Unlike the site and list branches, no "overwrite" row is written here; only
					// the destination backup flag and its location are shown.
					if (DestinationOverwrite)
					{
						SetValidationPageRow(xcAdminResources.BackupDestinationSite, DestinationBackup ? xcAdminResources.yes : xcAdminResources.no, table);
						SetValidationPageRow(xcAdminResources.BackupDestinationSiteLocation, DestinationBackupFileLocation, table);
					}
					// As in the list branch, the AD user name is shown without comparison to
					// SPDestinationUserName.
					SetValidationPageRow(xcAdminResources.DestinationUser, ADDestinationUserName, table);
				}
			}
		}
	}
}
