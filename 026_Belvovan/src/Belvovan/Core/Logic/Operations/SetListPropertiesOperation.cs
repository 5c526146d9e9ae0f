/*
 * Applies a chosen set of list settings to every list reached by a traversal over a selection, and
 * writes a trace line and a task-detail record for each change or refusal. ProcessJob deserializes
 * the settings from the job XML; for a duplicate job it first fills them from a source list
 * through GetListSettingsFromSource. It then hands them to SetListProperties, which builds the
 * traversal; the traversal calls ProcessListAction for each list, and that runs
 * SetListPropertiesAction after a template-type filter. The settings are read back through
 * trv.ActionData, so trv must exist before any per-list step runs. A task summary is written in a
 * finally block whether or not the traversal succeeded.
 */
#region Using Directives
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Web.UI;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Diagnostics;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using galsaRio.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using quaveRex.Logic.CommonProcessing;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
#endregion

namespace Belvovan.Core.Logic.Operations
{
	#region SetListPropertiesOperation Class
	/// <summary>
	/// Each instance holds the state of one run: trv and ListTypesToProcessInOp are set by
	/// SetListProperties and then read by every per-list step.
	/// </summary>
	public class SetListPropertiesOperation : PermissionsOperationBase	
	{
		#region Fields

		public const string LIST_PROPERTIES_SELECTION_SESSION = "LIST_PROPERTIES_SELECTION_SESSION";
		public const string LIST_PROPERTIES_COMMON_SESSION = "LIST_PROPERTIES_COMMON_SESSION";
		/// <summary>
		/// Name used to find, add or remove the attachments column in a list's default view, and to
		/// read back whether that view shows it.
		/// </summary>
		private const string ATTACHMENTS = "Attachments";
		/// <summary>
		/// Display name of the audience field, used to test for it, create it, unseal it, delete it
		/// and read back whether it exists.
		/// </summary>
		private const string TARGET_AUDIENCES = "Target Audiences";
		/// <summary>
		/// Appended to the exception message when the combined list.Update in
		/// SetListPropertiesAction fails, because the settings applied before it may not have been
		/// saved.
		/// </summary>
		private const string FAILURE_NOTE = "Note: It is possible that some properties listed above failed to get updated.";
		/// <summary>
		/// Static, so each constructor call replaces the dictionary that all instances share.
		/// </summary>
		private static Dictionary<galsaRio.Logic.ExcludedListTypes, List<string>> _excludedListTypes;
		/// <summary>
		/// Template names in the form produced by BaseTemplate.ToString(), plus the entry "All"
		/// that matches any list. It starts empty, so no list passes the filter until
		/// SetListProperties assigns it.
		/// </summary>
		private List<string> ListTypesToProcessInOp = new List<string>();
		private static TraceSwitch _setListPropertiesSwitch;

		#endregion Fields 

		#region Properties (2) 

		/// <summary>
		/// Reads the settings back out of trv.ActionData with a cast, so it only works after
		/// SetListProperties has assigned trv.
		/// </summary>
		public ListPropertySettings ListPropertySettings
		{
			get { return (ListPropertySettings)trv.ActionData; }
			set { trv.ActionData = value; }
		}
		public static TraceSwitch SetListPropertiesSwitch
		{
			get
			{
				// Created on first read and then reused for every trace this class writes.
				if (_setListPropertiesSwitch == null)
				{
					_setListPropertiesSwitch = new TraceSwitch("Set List Properties", "Set List Properties Switch");
				}
				return _setListPropertiesSwitch;
			}
		}

		#endregion Properties 

		#region Constructors (1) 

		public SetListPropertiesOperation()
		{
			ReqAllowUnsafeUpdates = true;
			_excludedListTypes = ACSetListProperties.GetExcludedListTypesDictionary();
			ProcessLists = true;
		}

		#endregion Constructors 

		#region Methods

		// Public Methods (5) 

		public override void ProcessListAction(Belvovan.SPObjects.IxcCPList list)
		{
			try
			{
				// Filter example: with ListTypesToProcess = ["DocumentLibrary"], a list whose
				// BaseTemplate is GenericList is skipped without any record, while "All" lets
				// every list through.
				if (ListTypesToProcessInOp.Contains(list.BaseTemplate.ToString()) || ListTypesToProcessInOp.Contains("All"))
				{
					this.SetListPropertiesAction(list);
				}

			}
			catch (Exception ex)
			{
				// Logs the message at Error level and rethrows with the original stack, so the
				// traversal still sees the failure.
				LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, SetListPropertiesSwitch, 452);
				throw;
			}
		}

		/// <summary>
		/// Runs the whole operation over the selected nodes. It throws when either node argument is
		/// null. The traversal starts at commonSelection and calls back into ProcessListAction for
		/// each list, and the finally block writes the task summary even when the traversal throws.
		/// </summary>
		public void SetListProperties(ListPropertySettings listActionData, List<PTTreeNode> selectionNodes, PTTreeNode commonSelection, string taskId, string user)
		{
			if (selectionNodes != null && commonSelection != null)
			{
				try
				{
					LoggingUtil.WriteTrace(TraceLevel.Verbose, "Starting the Set List Properties Operation...", SetListPropertiesSwitch);

					// Stored for ProcessListAction, which checks it once for each list.
					ListTypesToProcessInOp = listActionData.ListTypesToProcess;
					// From here on, the per-list steps read their settings through trv.ActionData
					// via the ListPropertySettings property.
					trv = TraverseFactory.CreateTraverse(listActionData, false, user);
					trv.ActionData.blnPropagate2Lists = true;
					trv.isAction = true;
					trv.selection = selectionNodes;
					trv.taskID = taskId;

					// One value picks both the traversal task type and one of the custom parameter
					// names, so duplicate runs and plain runs are told apart all the way through.
					string taskType = listActionData.IsDuplicate ? "DUPLICATELISTPROPERTIES" : "SETLISTPROPERTIES";
					string[] customParams = new string[] { "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "WEBURL", "SITEGUID", "WEBGUID", taskType, "USER", "RAWXML" };
					// Walks the farm at LIST level, starting from the common node's guid and type,
					// with this object as the callback that receives each list.
					trv.TraverseFarmbyTypeGuid(SPLevel.LIST, this, taskType, customParams, string.Empty, commonSelection.guid.ToString(), commonSelection.type);

					LoggingUtil.WriteTrace(TraceLevel.Verbose, "Completed the Set List Properties Operation", SetListPropertiesSwitch);
				}
				finally
				{
					// The null-conditional call covers the case where the factory threw before trv
					// was assigned.
					trv?.Dispose();

					string taskCompletionString;

					// The summary's operation text names the source list for duplicates; otherwise
					// it uses the page title resource.
					if (listActionData.IsDuplicate)
					{
						taskCompletionString = string.Format("<UserData><TopInfo><Operation>{0} {1}</Operation></TopInfo></UserData>", xcAdminResources.DuplicateListPropertiesFrom, listActionData.SourceName);
					}
					else
					{
						taskCompletionString = string.Format("<UserData><TopInfo><Operation>{0}</Operation></TopInfo></UserData>", xcAdminResources.SetListPropertiesPageTitle);
					}

					// The task type string passed here matches the same duplicate-or-set choice
					// made above for the traversal.
					TaskWriter.WriteTaskInfo(trv.taskID, taskCompletionString, listActionData.UserName, listActionData.IsDuplicate ? "DuplicateListProperties" : "SetListProperties");
				}
			}
			else
			{
				throw new Exception("You may not pass null values for the selection or common selection");
			}
		}

		/// <summary>
		/// Overload for a raw SharePoint list. It traces at Verbose level and adds a detail row
		/// under the current trv.taskID, so it needs trv to be set.
		/// </summary>
		public void WriteLogAndTaskAuditRecord(Microsoft.SharePoint.SPList list, string taskCompletionMessage)
		{
			LoggingUtil.WriteTrace(TraceLevel.Verbose, taskCompletionMessage, SetListPropertiesSwitch);
			TaskWriter.WriteTaskDetail(trv.taskID, trv, list, taskCompletionMessage);
		}
		/// <summary>
		/// Wrapper-list overload that every per-list step in this class uses; it writes the same
		/// trace line and detail row as the raw-list overload.
		/// </summary>
		public void WriteLogAndTaskAuditRecord(Belvovan.SPObjects.IxcCPList list, string taskCompletionMessage)
		{
			LoggingUtil.WriteTrace(TraceLevel.Verbose, taskCompletionMessage, SetListPropertiesSwitch);
			TaskWriter.WriteTaskDetail(trv.taskID, trv, list, taskCompletionMessage);
		}

		/// <summary>
		/// Entry point for a queued job. It rebuilds the settings from the job's parameter XML,
		/// resolves a duplicate source when needed, runs the operation and copies the warnings into
		/// the job status.
		/// </summary>
		public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
		{
			ListPropertySettings listPropertSettings = CoreCommon.DeserializeXMLToObject<ListPropertySettings>(job.sParmXml);
			if (listPropertSettings.IsDuplicate)
			{
				// The source list id is parsed with new Guid, which throws a FormatException if
				// the stored string is not a valid guid.
				PTTreeNode sourceSelectionNode = SPAccess.GetSelectionNode(listPropertSettings.SourceType, listPropertSettings.SourceWebGuid, listPropertSettings.SourceSiteGuid, new Guid(listPropertSettings.SourceListGuid));
				// With both flags false, SettingIsPicked reduces to the modified flag, so only
				// settings marked as modified are copied from the source.
				listPropertSettings = GetListSettingsFromSource(listPropertSettings, sourceSelectionNode, false, false);
			}

			this.SetListProperties(listPropertSettings, selection, common, TaskID, job.sUser);
			// Read after the run, so any warnings collected during the traversal reach the job
			// status.
			job.sStatus = listPropertSettings.sWarnings;
		}


		// End Public Methods

		// Private Methods

		private string GetYesNoBooleanDisplay(bool value)
		{
			return value ? "Yes" : "No";
		}
		private string GetEnabledDisabledBooleanDisplay(bool value)
		{
			return value ? "Enabled" : "Disabled";
		}

		/// <summary>
		/// Applies every setting to one list in a fixed order. The property steps only assign
		/// values, and one list.Update then saves them together. The title step saves on its own,
		/// and the template, retention and purge steps run after the combined save because they
		/// save or write files themselves.
		/// </summary>
		private void SetListPropertiesAction(Belvovan.SPObjects.IxcCPList list)
		{
			// Opened on the traversal's DB manager before the first audit record for this list is
			// written.
			CommonC.OpenAdminConnection("TASKLOG", trv.DBManager);
			this.UpdateTitleAndDescription(list);
			this.UpdateNavigation(list);
			this.UpdateContentApproval(list);
			this.UpdateDocumentVersionHistory(list);
			this.UpdateDraftItemSecurity(list);
			this.UpdateRequireCheckOut(list);
			this.UpdateAudienceTargeting(list);
			// Validation, default column values, offline, dialog, datasheet, ratings and keyword
			// settings apply only on version SPV14 or later.
			if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
			{
				this.UpdateValidationSettings(list);
				this.UpdateDefaultColumnValueSettings(list);
				this.UpdateOfflineClientSetting(list);
				this.UpdateLaunchFormDialogSetting(list);
				this.UpdateDatasheetEditingSetting(list);
				this.UpdateRatingsSettings(list);
				this.UpdateEnterpriseKeywordsSettings(list);
			}
			this.UpdateAdvancedSettings(list);
			// A failed combined save is recorded with FAILURE_NOTE and not rethrown, so the steps
			// after it still run for this list.
			try
			{
				list.Update();
			}
			catch (Exception ex)
			{
				this.WriteLogAndTaskAuditRecord(list, $"{ex.Message} {FAILURE_NOTE}");
			}

			this.UpdateDocumentTemplateUrl(list);

			this.UpdateRetentionPolicySettings(list);

			// The setting is nullable, so the purge runs only when it is explicitly true.
			if (ListPropertySettings.PurgeListsToMatchVersionSettings != null)
			{
				if (ListPropertySettings.PurgeListsToMatchVersionSettings.Value)
				{
					this.PurgeDocumentVersionHistory(list);
				}
			}
		}

		/// <summary>
		/// Sets the major-with-drafts limit when versioning is MajorVersions or
		/// MajorAndMinorVersions and approval is either requested or already on. It returns true
		/// only when it assigns the limit. Example: MajorVersions with approval required on a
		/// generic list and MinorVersionLimit 5 sets 5 and returns true, while a limit of -1
		/// returns false. Callers must have checked that VersionHistoryType is not null.
		/// </summary>
		private bool SetMajorVersionDraftLimit(Belvovan.SPObjects.IxcCPList list)
		{
			bool isChanged = false;
			if (this.ListPropertySettings.VersionHistoryType.Value == VersionHistoryType.MajorAndMinorVersions
				|| this.ListPropertySettings.VersionHistoryType.Value == VersionHistoryType.MajorVersions)
			{
				if ((this.ListPropertySettings.ContentApprovalIsRequired != null && this.ListPropertySettings.ContentApprovalIsRequired.Value) || list.EnableModeration)
				{
					// Picture libraries are excluded, and a negative limit means no value was
					// chosen.
					if (list.BaseTemplate != SPListTemplateType.PictureLibrary && this.ListPropertySettings.MinorVersionLimit > -1)
					{
						list.MajorWithMinorVersionsLimit = this.ListPropertySettings.MinorVersionLimit;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Major Versions With Drafts Limit: {0}", this.ListPropertySettings.MinorVersionLimit));
						isChanged = true;
					}
				}
			}
			return isChanged;
		}

		/// <summary>
		/// Applies the settings grouped under advanced options, each guarded by its nullable value
		/// or modify flag. Email, document-open behaviour and send-to changes need the wrapper to
		/// be the concrete CPList type; when it is not, those sections change nothing and write no
		/// record.
		/// </summary>
		private void UpdateAdvancedSettings(Belvovan.SPObjects.IxcCPList list)
		{
#pragma warning disable 612
			Belvovan.SPAccessCore.CPList CPList = list as Belvovan.SPAccessCore.CPList;
#pragma warning restore 612

			#region Content Types
			// Applied only when the list reports that it allows content types.
			if (this.ListPropertySettings.ContentTypeManagementIsAllowed != null && list.AllowContentTypes)
			{
				list.ContentTypesEnabled = this.ListPropertySettings.ContentTypeManagementIsAllowed.Value;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Allow Content Types : {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.ContentTypeManagementIsAllowed.Value)));
			}
			#endregion

			#region Enable Email Notification
			if (this.ListPropertySettings.EnableEmailNotification != null)
			{
				// Only task and Gantt task lists of the generic base type, and issue lists, take
				// the email flag; every other type gets a refusal record.
				if ((list.BaseType == SPBaseType.GenericList && (list.BaseTemplate == SPListTemplateType.Tasks || list.BaseTemplate == SPListTemplateType.GanttTasks)) || list.BaseType == SPBaseType.Issue)
				{
					if (CPList != null)
					{
						list.EnableAssignToEmail = this.ListPropertySettings.EnableEmailNotification.Value;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Enable Email Notification: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.EnableEmailNotification.Value)));
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Email Notification is not supported by this type.");
				}
			}
			#endregion

			#region Document Open Behaver
			if (this.ListPropertySettings.BrowserEnabledDocumentBehavior != null && CPList != null)
			{
				// Converts between the settings enum and the SharePoint enum with the shared
				// converter before assigning.
				list.DefaultItemOpen = CoreCommon.ConvertSPCP<DefaultItemOpen, galsaRio.Logic.CPDefaultItemOpen>(this.ListPropertySettings.BrowserEnabledDocumentBehavior.Value);
				this.WriteLogAndTaskAuditRecord(list, string.Format("Browser-enabled document behavior: {0}", ListPropertySettings.GetDefaultItemOpenTypeDisplay(this.ListPropertySettings.BrowserEnabledDocumentBehavior.Value)));
			}
			#endregion

			#region Set Send To Destination Name & Site
			// A plain flag rather than a nullable value: when it is set, the name and URL are both
			// written as given, even when they are empty.
			if (this.ListPropertySettings.ModifyCustomSendSettings)
			{
				if (list.BaseType == SPBaseType.DocumentLibrary)
				{
					if (CPList != null)
					{
						list.SendToLocationName = this.ListPropertySettings.DestinationName;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Custom Send To Destination Name: {0}", this.ListPropertySettings.DestinationName));
						list.SendToLocationUrl = this.ListPropertySettings.Url;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Custom Send To Destination Url: {0}", this.ListPropertySettings.Url));
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Custom Send To Destination settings are only supported by document libraries");
				}
			}
			#endregion

			#region Folders
			if (this.ListPropertySettings.FolderCommandIsDisplayed != null)
			{
				// Surveys, discussion boards, web page libraries and event lists are refused
				// before any attempt to change folder creation.
				if (list.BaseType != SPBaseType.Survey && ((list.BaseTemplate != SPListTemplateType.DiscussionBoard)
														&& (list.BaseTemplate != SPListTemplateType.WebPageLibrary)
														&& (list.BaseTemplate != SPListTemplateType.Events)
														))
				{
					try
					{
						list.EnableFolderCreation = this.ListPropertySettings.FolderCommandIsDisplayed.Value;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Allow Folders: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.FolderCommandIsDisplayed.Value)));
					}
					catch (SPException ex)
					{
						// Only the known "folders not allowed" message produces a record; any
						// other SPException is caught without one.
						if (ex.Message.ToLower().StartsWith("folders are not allowed for this list template"))
						{
							this.WriteLogAndTaskAuditRecord(list, string.Format("The '{0}' list has a '{1}' template type, which does not support folders.", list.Title, list.BaseTemplate.ToString()));
						}
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Folders are not supported by Surveys, Discussion Boards, Web Page Libraries or Calenders");
				}
			}
			#endregion

			#region Allow Searching
			if (this.ListPropertySettings.SearchingIsAllowed != null)
			{
				// The list stores the opposite of the setting: allowing search means NoCrawl =
				// false.
				list.NoCrawl = !this.ListPropertySettings.SearchingIsAllowed.Value;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Allow Searching: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.SearchingIsAllowed.Value)));
			}
			#endregion

			#region Attachments
			this.UpdateAttachmentSettings(list);
			#endregion

			#region Item Level Permissions
			this.UpdateItemLevelPermissions(list);
			#endregion

			#region Enable Series Items
			if (this.ListPropertySettings.EnableSeriesItems != null)
			{
				// Requires the parent web template "MPS" and excludes the template numbered 202,
				// as stated in the refusal message below.
				if (list.ParentWeb.WebTemplate == "MPS" && (int)list.BaseTemplate != 202)
				{
					if (list.MultipleDataList)
					{
						// Stored inverted: enabling series items sets MultipleDataList to false.
						// Once it is false the branch below refuses any further change.
						list.MultipleDataList = !this.ListPropertySettings.EnableSeriesItems.Value;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Change Items to Series Items: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.EnableSeriesItems.Value)));
					}
					else
						this.WriteLogAndTaskAuditRecord(list, "Series items are already enabled.  The setting cannot be modified.");
				}
				else
					this.WriteLogAndTaskAuditRecord(list, "Series Items can only be enabled on Meeting Sites, for all lists except Attendees lists.");
			}
			#endregion
		}

		private void UpdateValidationSettings(Belvovan.SPObjects.IxcCPList list)
		{
			VersionCompatible.Set2010ValidationListProperties(list, ListPropertySettings, this);
		}

		/// <summary>
		/// Only the first key of NewColumnDefaultValues is matched against field titles, ignoring
		/// case. A match on a non-library, on a taxonomy field, or on a lookup that is not a user
		/// field logs and returns without changes. If no title matches, nothing is written and
		/// nothing is logged. Example: key "Region" matching a text field in a library leads to
		/// Set2010ColumnDefaultListProperties.
		/// </summary>
		private void UpdateDefaultColumnValueSettings(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.NewColumnDefaultValues.Count > 0)
			{
				var useableColumnFound = false;
				foreach (Belvovan.SPObjects.IxcCPField field in list.Fields)
				{
					var CPField = field as Belvovan.SPAccessCore.CPField;
					var lookupTypeField = false;
					// The lookup test needs the concrete CPField wrapper. User fields also derive
					// from SPFieldLookup, which is why the FieldType check below exempts them.
					if (CPField != null && CPField.GetField() is Microsoft.SharePoint.SPFieldLookup)
					{
						lookupTypeField = true;
					}

					if (field.Title.ToLower() == this.ListPropertySettings.NewColumnDefaultValues.Keys.First().ToLower())
					{
						useableColumnFound = true;

						if (list.BaseType != SPBaseType.DocumentLibrary)
						{
							this.WriteLogAndTaskAuditRecord(list, $"Default Column Value Settings support only Libraries, no changes have been made to the column '{field.Title}'");
							return;
						}
						else if (field.TypeAsString == "TaxonomyFieldType" || (lookupTypeField && field.FieldType != SPFieldType.User))
						{
							this.WriteLogAndTaskAuditRecord(list, $"Default Column Value Settings will not update lookup or metadata columns, no changes have been made to the column '{field.Title}'");
							return;
						}
					}
				}

				// Errors from the default-value update are recorded against the list instead of
				// stopping the remaining steps.
				if (list.BaseType == SPBaseType.DocumentLibrary && useableColumnFound)
				{
					try
					{
						VersionCompatible.Set2010ColumnDefaultListProperties(list, ListPropertySettings, this);
					}
					catch (Exception ex)
					{
						this.WriteLogAndTaskAuditRecord(list, string.Format("Failed to update the column's default values for list: {0}. {1}", list.Title, ex.Message));
					}
				}
			}
		}

		private void UpdateLaunchFormDialogSetting(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.LaunchFormDialogs != null)
			{
				VersionCompatible.Set2010FormDialogSetting(list, ListPropertySettings, this);
			}
		}

		private void UpdateDatasheetEditingSetting(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.EnableGridEditing != null)
			{
				VersionCompatible.Set2010DatasheetEditingSetting(list, ListPropertySettings, this);
			}
		}

		private void UpdateEnterpriseKeywordsSettings(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.EnableEnterpriseKeywords != null)
			{
				VersionCompatible.Set2010EnterpriseKeywordsSetting(list, ListPropertySettings, this);
			}
		}

		private void UpdateRetentionPolicySettings(Belvovan.SPObjects.IxcCPList list)
		{
			// Skipped on Foundation-only installs and when no serialized policy was supplied.
			if (!SPAccess.IsFoundationOnly() && !string.IsNullOrEmpty(this.ListPropertySettings.SerializedRetentionPolicy))
			{
				VersionCompatible.SetListRetentionPolicy(list, this.ListPropertySettings.SerializedRetentionPolicy, this.ListPropertySettings.RetentionPolicyDescription, this.ListPropertySettings.workflowMigrationSettings, this);
			}
		}

		private void UpdateRatingsSettings(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.EnableRatings != null)
			{
				VersionCompatible.Set2010RatingsSetting(list, ListPropertySettings, this);
			}
		}

		private void UpdateOfflineClientSetting(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.OfflineClientAvailable != null)
			{
				VersionCompatible.Set2010OfflineClientSetting(list, ListPropertySettings, this);
			}
		}

		/// <summary>
		/// Sets the attachment flag on lists other than libraries and surveys, then adjusts the
		/// default view's attachments column and saves the view. Example: enabling attachments with
		/// AddAttachmentColumnToView false removes an existing column, and disabling attachments
		/// always removes it.
		/// </summary>
		private void UpdateAttachmentSettings(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.EnableAttachments != null)
			{
				if (list.BaseType != SPBaseType.DocumentLibrary && list.BaseType != SPBaseType.Survey)
				{
					list.EnableAttachments = this.ListPropertySettings.EnableAttachments.Value;
					this.WriteLogAndTaskAuditRecord(list, string.Format("Allow Attachments: {0}", this.GetEnabledDisabledBooleanDisplay(this.ListPropertySettings.EnableAttachments.Value)));

					IxcCPView view = list.DefaultView;
					IxcCPViewFieldCollection fields = view.ViewFields;

					if (this.ListPropertySettings.EnableAttachments.Value == true)
					{
						if (this.ListPropertySettings.AddAttachmentColumnToView == true)
						{
							if (fields.Exists(ATTACHMENTS) == false)
							{
								// The column comes from the list's own fields by name, so it is
								// only added after the attachment flag above has been set.
								fields.Add(list.Fields[ATTACHMENTS]);
								this.WriteLogAndTaskAuditRecord(list, "Added the 'Attachments' column to the Default View");
							}
							else
							{
								this.WriteLogAndTaskAuditRecord(list, "The 'Attachments' column already exists in the Default View");
							}
						}
						else
						{
							if (fields.Exists(ATTACHMENTS) == true)
							{
								fields.Delete(ATTACHMENTS);
								this.WriteLogAndTaskAuditRecord(list, "Removed the 'Attachments' column from the Default View");
							}
						}
					}
					else
					{
						if (fields.Exists(ATTACHMENTS) == true)
						{
							fields.Delete(ATTACHMENTS);
							this.WriteLogAndTaskAuditRecord(list, "Removed the 'Attachments' column from the Default View");
						}
					}
					view.Update();
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Attachments are not supported by Document Libraries or Surveys");
				}
			}
		}

		private void UpdateAudienceTargeting(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.EnableAudienceTargeting != null)
			{
				// On SPV12 without the server product installed, no audience field is created or
				// removed and only a record is written.
				if (VersionCompatible.VersionNumber == SPVersion.SPV12 && !SPAccess.isMossInstalled())
				{
					this.WriteLogAndTaskAuditRecord(list, "WSS has no audience targeting available");
				}
				else
				{
					if (this.ListPropertySettings.EnableAudienceTargeting.Value == true)
					{
						if (list.Fields.ContainsField(TARGET_AUDIENCES) == false)
						{
							// The field definition is built as an XML element and passed to
							// AddFieldAsXml as its outer XML string.
							System.Xml.XmlDocument doc = new XmlDocument();
							XmlElement ele = doc.CreateElement("Field");
							ele.SetAttribute("ID", "61cbb965-1e04-4273-b658-eedaa662f48d");
							ele.SetAttribute("Type", "TargetTo");
							ele.SetAttribute("Name", "TargetTo");
							ele.SetAttribute("DisplayName", TARGET_AUDIENCES);
							ele.SetAttribute("Required", "FALSE");

							list.Fields.AddFieldAsXml(ele.OuterXml);

							// The list is saved here only in the server object model, and a
							// failure is recorded instead of thrown.
							if (SPAccessC.isClientOM == false)
							{
								try
								{
									list.Update();
								}
								catch (Exception ex)
								{
									this.WriteLogAndTaskAuditRecord(list, ex.Message);
								}
							}
						}
						// The enabled record is written even when the field already existed.
						this.WriteLogAndTaskAuditRecord(list, string.Format("{0}: Enabled", TARGET_AUDIENCES));
					}
					else
					{
						if (list.Fields.ContainsField(TARGET_AUDIENCES))
						{
							try
							{
								// SharePoint refuses to delete a field that is sealed or marked
								// not deletable, so both flags are cleared first.
								list.Fields.GetField(TARGET_AUDIENCES).AllowDeletion = true;
								list.Fields.GetField(TARGET_AUDIENCES).Sealed = false;
								list.Fields.Delete(TARGET_AUDIENCES);
								if (SPAccessC.isClientOM == false)
								{
									list.Update();
								}
							}
							catch (Exception ex)
							{
								this.WriteLogAndTaskAuditRecord(list, ex.Message);
							}
						}
						this.WriteLogAndTaskAuditRecord(list, string.Format("{0}: Disabled", TARGET_AUDIENCES));
					}
				}

			}
		}

		private void UpdateContentApproval(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.ContentApprovalIsRequired != null)
			{
				// Surveys and picture libraries are refused; other lists take the nullable value.
				if (list.BaseType != SPBaseType.Survey && !(list is SPPictureLibrary))
				{
					list.EnableModeration = this.ListPropertySettings.ContentApprovalIsRequired.Value;
					this.WriteLogAndTaskAuditRecord(list, string.Format("Require Content Approval: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.ContentApprovalIsRequired.Value)));
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Content Approval is not supported by Surveys or Picture Libraries");
				}
			}
		}

		private void UpdateDocumentTemplateUrl(Belvovan.SPObjects.IxcCPList list)
		{
			// Three cases set the library template: both name and URL empty clears it; a name with
			// content uploads that file to the root folder's Forms folder and points the template
			// at it; a URL alone points at Forms/{URL}. Example: root folder "Docs" and name
			// "report.dotx" give "Docs/Forms/report.dotx". SPException messages starting with
			// "invalid" are replaced with a friendlier text.
			if (this.ListPropertySettings.ModifyTemplateSettings)
			{
				// Only document libraries take a template.
				// Other lists get a log entry instead.
				if (list.BaseType == SPBaseType.DocumentLibrary)
				{
					try
					{
						if (string.IsNullOrEmpty(ListPropertySettings.TemplateName) && string.IsNullOrEmpty(ListPropertySettings.TemplatUrl))
						{
							list.DocumentTemplateUrl = string.Empty;
							WriteLogAndTaskAuditRecord(list, "Document Template Url is empty");
						}
						else if (!string.IsNullOrEmpty(ListPropertySettings.TemplateName) && ListPropertySettings.TemplateContent != null)
						{
							// The upload goes to an absolute URL under the parent web, but the
							// template URL stored on the list is relative to the web.
							var fileurl = $"{list.ParentWeb.Url}/{list.RootFolder.Name}/Forms/{ListPropertySettings.TemplateName}";
							list.ParentWeb.Files.Add(fileurl, ListPropertySettings.TemplateContent, true);
							list.DocumentTemplateUrl = $"{list.RootFolder.Name}/Forms/{ListPropertySettings.TemplateName}";
							WriteLogAndTaskAuditRecord(list, string.Format("Document Template Url: {0}", ListPropertySettings.TemplateName));
						}
						else if (!string.IsNullOrEmpty(ListPropertySettings.TemplatUrl))
						{
							//make sure the template exists.  
							var sourceUrl = $"{list.RootFolder.Name}/Forms/{ListPropertySettings.TemplatUrl}";

							//while posting a variable length of files to the serviece the length of the file object
							//in one scenario could be too long, so try to put in server and then move on if not there.
							if (ListPropertySettings.IsDuplicate && !list.ParentWeb.GetFile(sourceUrl).Exists)
							{
								// For duplicates whose template file is missing here, the file is
								// copied from the source list's Forms folder. Each using block
								// closes the source site, web and stream in turn.
								using (var sourceSite = SPAccessC.GetSite(new Guid(ListPropertySettings.SourceSiteGuid), SPAccessC.GetCPURLZone(Common.getWorkingZone(false))))
								{
									using (var sourceWeb = sourceSite.OpenWeb(new Guid(ListPropertySettings.SourceWebGuid)))
									{
										var sourceList = sourceWeb.Lists[new Guid(ListPropertySettings.SourceListGuid)];
										using (var fileStream = sourceWeb.GetFile(string.Format("{0}/Forms/{1}", sourceList.RootFolder.Name, ListPropertySettings.TemplatUrl)).OpenBinaryStream())
										{
											var fileurl = $"{list.ParentWeb.Url}/{list.RootFolder.Name}/Forms/{ListPropertySettings.TemplatUrl}";
											list.ParentWeb.Files.Add(fileurl, fileStream, true);
										}
									}
								}
							}
							list.DocumentTemplateUrl = sourceUrl;

							WriteLogAndTaskAuditRecord(list, string.Format("Document Template Url: {0}", ListPropertySettings.TemplatUrl));
						}

						// This step saves on its own because it runs after the combined save in
						// SetListPropertiesAction.
						if (!SPAccessC.isClientOM)
						{
							list.Update();
						}

					}
					catch (SPException ex)
					{
						string msg;
						if (ex.Message.ToLower().StartsWith("invalid"))
						{
							msg = "The Template Url you entered is not valid.  Please enter a valid Template Url and try again.";
						}
						else
						{
							msg = ex.Message;
						}
						TaskWriter.WriteTaskDetail(this.trv.taskID, this.trv, list, msg, false);
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Document Templates are only supported by Document Libraries");
				}
			}
		}

		/// <summary>
		/// Maps the chosen history type to the two versioning flags, applies the major and draft
		/// limits when their modify flags are set, and optionally counts versions. Minor versions
		/// are turned on only in document libraries; other lists keep major versions and get a
		/// record. Surveys are refused as a whole.
		/// </summary>
		private void UpdateDocumentVersionHistory(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.VersionHistoryType != null)
			{
				if (list.BaseType != SPBaseType.Survey)
				{
					switch (this.ListPropertySettings.VersionHistoryType.Value)
					{
						case VersionHistoryType.NoVersioning:
							list.EnableVersioning = false;
							list.EnableMinorVersions = false;
							this.WriteLogAndTaskAuditRecord(list, "Major Versioning: Disabled");
							this.WriteLogAndTaskAuditRecord(list, "Minor Versioning: Disabled");
							break;
						case VersionHistoryType.MajorVersions:
							list.EnableVersioning = true;
							list.EnableMinorVersions = false;
							this.WriteLogAndTaskAuditRecord(list, "Major Versioning: Enabled");
							this.WriteLogAndTaskAuditRecord(list, "Minor Versioning: Disabled");
							break;
						case VersionHistoryType.MajorAndMinorVersions:
							list.EnableVersioning = true;
							this.WriteLogAndTaskAuditRecord(list, "Major Versioning: Enabled");
							if (list.BaseType == SPBaseType.DocumentLibrary)
							{
								list.EnableMinorVersions = true;
								this.WriteLogAndTaskAuditRecord(list, "Minor Versioning: Enabled");
							}
							else
							{
								list.EnableMinorVersions = false;
								this.WriteLogAndTaskAuditRecord(list, "Only Document Libraries and sub-types support minor versions");
							}
							break;
					}

					if (this.ListPropertySettings.ModifyMajorVersion)
					{
						list.MajorVersionLimit = this.ListPropertySettings.MajorVersionLimit;
						this.WriteLogAndTaskAuditRecord(list, string.Format("Major Version Limit: {0}", this.ListPropertySettings.MajorVersionLimit));
					}

					// Libraries with major and minor versioning take the draft limit directly.
					// Other cases go through SetMajorVersionDraftLimit, and a refusal is recorded
					// only for non-libraries where that call set nothing.
					if (this.ListPropertySettings.ModifyMinorVersion)
					{
						if (list.BaseType == SPBaseType.DocumentLibrary)
						{
							if (this.ListPropertySettings.VersionHistoryType.Value == VersionHistoryType.MajorAndMinorVersions)
							{
								list.MajorWithMinorVersionsLimit = this.ListPropertySettings.MinorVersionLimit;
								this.WriteLogAndTaskAuditRecord(list, string.Format("Major Versions With Drafts Limit: {0}", this.ListPropertySettings.MinorVersionLimit));
							}
							else
							{
								SetMajorVersionDraftLimit(list);
							}
						}
						else
						{
							if (!SetMajorVersionDraftLimit(list))
								this.WriteLogAndTaskAuditRecord(list, "Major version with drafts limits are only supported by document libraries");
						}
					}

					if (this.ListPropertySettings.PurgeListsToMatchVersionSettings != null)
					{
						if (this.ListPropertySettings.PurgeListsToMatchVersionSettings.Value && list.EnableVersioning)
						{
							// Only counts versions across all items for the record; the actual
							// rewrite happens later in PurgeDocumentVersionHistory.
							int versions = 0;


							List<int> allItemIds = SPAccessC.GetListItemIds(list);
							// Batches of 50: 120 ids give 120 / 50 + 1 = 3 passes, and 0 ids give
							// no pass.
							int qIterations = allItemIds.Count > 0 ? (allItemIds.Count / 50) + 1 : 0;

							if (qIterations > 0)
							{
								List<int> iterator = null;
								for (int iIteration = 0; iIteration < qIterations; iIteration++)
								{
									// The first pass reads from the full id list. Each later pass
									// reads from the list returned through the out parameter.
									foreach (IxcCPListItem item in ListItemsCommon.GetIListItemsColl(iterator == null ? allItemIds : iterator, list, "", 50, null, out iterator))
									{
										versions = versions + item.VersionCount;
									}
								}
							}
							this.WriteLogAndTaskAuditRecord(list, $"{versions} Versions for List {list.Title} were looked at for purging");
						}
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Versioning is not supported by Surveys");
				}
			}
		}

		/// <summary>
		/// Rewrites every item in batches of 50 through SystemUpdate, passing false for the
		/// increment-version argument, when versioning is on. In the server object model it saves
		/// the list after each batch and records any save failure without stopping.
		/// </summary>
		private void PurgeDocumentVersionHistory(Belvovan.SPObjects.IxcCPList list)
		{
			if (!list.EnableVersioning)
				return;

			List<int> allItemIds = SPAccessC.GetListItemIds(list);
			int qIterations = allItemIds.Count > 0 ? (allItemIds.Count / 50) + 1 : 0;

			if (qIterations > 0)
			{
				List<int> iterator = null;
				for (int iIteration = 0; iIteration < qIterations; iIteration++)
				{
					foreach (IxcCPListItem item in ListItemsCommon.GetIListItemsColl(iterator == null ? allItemIds : iterator, list, "", 50, null, out iterator))
					{
						item.SystemUpdate(false);
					}
					if (!SPAccessC.isClientOM)
					{
						try
						{
							list.Update();
						}
						catch (Exception ex)
						{
							this.WriteLogAndTaskAuditRecord(list, ex.Message);
						}
					}
				}
			}
		}

		private void UpdateDraftItemSecurity(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.DraftVisibilityType != null)
			{
				if (list.BaseType != SPBaseType.Survey)
				{
					// Converts the settings enum to the SharePoint draft visibility enum before
					// assigning; surveys are refused.
					list.DraftVersionVisibility = CoreCommon.ConvertSPCP<DraftVisibilityType, galsaRio.Logic.CPDraftVisibilityType>(this.ListPropertySettings.DraftVisibilityType.Value);
					this.WriteLogAndTaskAuditRecord(list, string.Format("Draft Item Security Type: {0}", ListPropertySettings.GetDraftVisibilityTypeDisplay(this.ListPropertySettings.DraftVisibilityType.Value)));
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Surveys do not support draft visibility settings");
				}
			}
		}

		private void UpdateItemLevelPermissions(IxcCPList list)
		{
#pragma warning disable 612
			// Lists that are not the concrete CPList wrapper are left unchanged without any
			// record.
			if (list as Belvovan.SPAccessCore.CPList == null) { return; }
#pragma warning restore 612

			if (this.ListPropertySettings.ReadPermissions != null)
			{
				// The nullable enum is cast to its int value, which is the form the list's
				// security properties take.
				list.ReadSecurity = (int)this.ListPropertySettings.ReadPermissions;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Read Permission Setting: {0}", ListPropertySettings.GetListItemSecurityDisplay(this.ListPropertySettings.ReadPermissions.Value)));
			}
			if (this.ListPropertySettings.WritePermissions != null)
			{
				list.WriteSecurity = (int)this.ListPropertySettings.WritePermissions;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Write Permission Setting: {0}", ListPropertySettings.GetListItemSecurityDisplay(this.ListPropertySettings.WritePermissions.Value)));
			}
		}

		/// <summary>
		/// Renames the list unless it carries one of two reserved titles or another list in the
		/// same web already has the new name. A rename is saved at once. The description is set
		/// only when non-empty, so an empty value never clears it.
		/// </summary>
		private void UpdateTitleAndDescription(Belvovan.SPObjects.IxcCPList list)
		{
			if (!string.IsNullOrEmpty(this.ListPropertySettings.Name))
			{
				if (list.Title != "ControlPoint Menus" && list.Title != "ControlPoint Settings")
				{
					bool isSafeToRename = true;
					IxcCPList conflictList = null;
					try
					{
						// The list collection indexer throws an ArgumentException when no list has
						// that title, and that case is treated as no conflict; any other exception
						// is rethrown.
						conflictList = list.ParentWeb.Lists[this.ListPropertySettings.Name];
					}
					catch (ArgumentException)
					{ }
					catch (Exception)
					{
						throw;
					}

					if (conflictList != null)
					{
						this.WriteLogAndTaskAuditRecord(list, string.Format("The list title '{0}' is already in use.  The list using it exists here: '{1}'.  The list title must be unique within a Web Site.  The title of the '{2}' list has not been changed.",
										this.ListPropertySettings.Name,
										conflictList.ParentWebUrl,
										list.Title));
						isSafeToRename = false;
					}

					if (isSafeToRename)
					{
						this.WriteLogAndTaskAuditRecord(list, string.Format("Title: {0}", this.ListPropertySettings.Name));
						list.Title = this.ListPropertySettings.Name;
						list.Update();
					}
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "You cannot change the name of the 'ControlPoint Settings' list or the 'ControlPoint Menus' List");
				}
			}
			if (!string.IsNullOrEmpty(this.ListPropertySettings.Description))
			{
				list.Description = this.ListPropertySettings.Description;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Description: '{0}'", this.ListPropertySettings.Description));
			}
		}

		private void UpdateNavigation(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.DisplayOnQuickLaunch != null)
			{
				// A nullable flag: null leaves the Quick Launch setting as it is, and true or
				// false is applied and recorded.
				list.OnQuickLaunch = this.ListPropertySettings.DisplayOnQuickLaunch.Value;
				this.WriteLogAndTaskAuditRecord(list, string.Format("Display on Quick Launch: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.DisplayOnQuickLaunch.Value)));
			}
		}

		private void UpdateRequireCheckOut(Belvovan.SPObjects.IxcCPList list)
		{
			if (this.ListPropertySettings.CheckOutIsRequired != null)
			{
				// Only document libraries take the check-out flag; other lists get a refusal
				// record.
				if (list.BaseType == SPBaseType.DocumentLibrary)
				{
					list.ForceCheckout = this.ListPropertySettings.CheckOutIsRequired.Value;
					this.WriteLogAndTaskAuditRecord(list, string.Format("Require Check Out: {0}", this.GetYesNoBooleanDisplay(this.ListPropertySettings.CheckOutIsRequired.Value)));
				}
				else
				{
					this.WriteLogAndTaskAuditRecord(list, "Only Document Libraries and sub-types support the require check out setting");
				}
			}
		}

		// End Private Methods


		#region PublicActions

		public static ListPropertySettings GetListSettingsFromSource(ListPropertySettings originalSettings, PTTreeNode SourceNode, bool includeUnmodified, bool excludeModified)
		{
			// Copies setting groups from a source list into originalSettings, mutates it and
			// returns it. When the source node is not of type LIST or LIB, the values come from a
			// blank settings object. In the client object model, version limits, item security,
			// document-open behaviour, email and send-to values are not copied.
			var SelectionNodes = new List<PTTreeNode>();
			SelectionNodes.Add(SourceNode);
			ListPropertySettings SourceSettings = new ListPropertySettings();
			if (SourceNode.type == "LIST" || SourceNode.type == "LIB")
			{
				SourceSettings = GetListPropertySettings(SelectionNodes[0]);
			}
			if (SettingIsPicked(originalSettings.blnModifyName, includeUnmodified, excludeModified))
			{
				originalSettings.Name = SourceSettings.Name;
			}
			if (SettingIsPicked(originalSettings.blnModifyDescription, includeUnmodified, excludeModified))
			{
				originalSettings.Description = SourceSettings.Description;
			}
			//attachments
			if (SettingIsPicked(originalSettings.blnAttachments, includeUnmodified, excludeModified))
			{
				originalSettings.EnableAttachments = SourceSettings.EnableAttachments;
				originalSettings.AddAttachmentColumnToView = SourceSettings.AddAttachmentColumnToView;
			}
			if (SettingIsPicked(originalSettings.blnModifyAudienceTargeting, includeUnmodified, excludeModified))
			{
				originalSettings.EnableAudienceTargeting = SourceSettings.EnableAudienceTargeting;
			}
			if (SettingIsPicked(originalSettings.blnModifyValidationSettings, includeUnmodified, excludeModified))
			{
				originalSettings.ValidationFormula = SourceSettings.ValidationFormula;
				originalSettings.ValidationMessage = SourceSettings.ValidationMessage;
			}
			if (SettingIsPicked(originalSettings.blnModifyContentApproval, includeUnmodified, excludeModified))
			{
				originalSettings.ContentApprovalIsRequired = SourceSettings.ContentApprovalIsRequired;
			}
			if (SettingIsPicked(originalSettings.blnVersionHistory, includeUnmodified, excludeModified))
			{
				originalSettings.VersionHistoryType = SourceSettings.VersionHistoryType;
			}
			if (SettingIsPicked(originalSettings.blnDraftItemSecurity, includeUnmodified, excludeModified))
			{
				originalSettings.DraftVisibilityType = SourceSettings.DraftVisibilityType;
			}
			if (!SPAccessC.isClientOM)
			{
				if (SettingIsPicked(originalSettings.blnVersionHistory, includeUnmodified, excludeModified))
				{
					originalSettings.MajorVersionLimit = SourceSettings.MajorVersionLimit;
					originalSettings.MinorVersionLimit = SourceSettings.MinorVersionLimit;
				}
				//item level security
				if (SettingIsPicked(originalSettings.blnItemLevelSecurity, includeUnmodified, excludeModified))
				{
					originalSettings.ReadPermissions = SourceSettings.ReadPermissions;
					originalSettings.WritePermissions = SourceSettings.WritePermissions;
				}
			}
			//nav
			if (SettingIsPicked(originalSettings.blnNavigation, includeUnmodified, excludeModified))
			{
				originalSettings.DisplayOnQuickLaunch = SourceSettings.DisplayOnQuickLaunch;
			}
			//require checkout
			if (SettingIsPicked(originalSettings.blnRequireCheckOut, includeUnmodified, excludeModified))
			{
				originalSettings.CheckOutIsRequired = SourceSettings.CheckOutIsRequired;
			}
			// These three groups have no modify flag, so having a value in the original settings
			// counts as modified.
			if (SettingIsPicked(originalSettings.ContentTypeManagementIsAllowed != null, includeUnmodified, excludeModified))
			{
				originalSettings.ContentTypeManagementIsAllowed = SourceSettings.ContentTypeManagementIsAllowed;
			}
			if (SettingIsPicked(originalSettings.FolderCommandIsDisplayed != null, includeUnmodified, excludeModified))
			{
				originalSettings.FolderCommandIsDisplayed = SourceSettings.FolderCommandIsDisplayed;
			}
			if (SettingIsPicked(originalSettings.SearchingIsAllowed != null, includeUnmodified, excludeModified))
			{
				originalSettings.SearchingIsAllowed = SourceSettings.SearchingIsAllowed;
			}
			if (!SPAccessC.isClientOM)
			{
				if (SettingIsPicked(originalSettings.blnBroweserEnabledDocuments, includeUnmodified, excludeModified))
				{
					originalSettings.BrowserEnabledDocumentBehavior = SourceSettings.BrowserEnabledDocumentBehavior;
				}
				if (SettingIsPicked(originalSettings.blnEmailNotification, includeUnmodified, excludeModified))
				{
					originalSettings.EnableEmailNotification = SourceSettings.EnableEmailNotification;
				}
				if (SettingIsPicked(originalSettings.blnCustomSendTo, includeUnmodified, excludeModified))
				{
					originalSettings.DestinationName = SourceSettings.DestinationName;
					originalSettings.Url = SourceSettings.Url;
				}
			}
			if (SettingIsPicked(originalSettings.blnSeriesItems, includeUnmodified, excludeModified))
			{
				originalSettings.EnableSeriesItems = SourceSettings.EnableSeriesItems;
			}
			if (SettingIsPicked(originalSettings.ModifyTemplateSettings, includeUnmodified, excludeModified))
			{
				originalSettings.TemplatUrl = SourceSettings.TemplatUrl;
				originalSettings.TemplateName = SourceSettings.TemplateName;
			}
			if (SettingIsPicked(originalSettings.blnEnterpriseKeywords, includeUnmodified, excludeModified))
			{
				originalSettings.EnableEnterpriseKeywords = SourceSettings.EnableEnterpriseKeywords;
			}
			if (SettingIsPicked(originalSettings.blnRetentionPolicy, includeUnmodified, excludeModified))
			{
				originalSettings.SerializedRetentionPolicy = SourceSettings.SerializedRetentionPolicy;
				originalSettings.RetentionPolicyDescription = SourceSettings.RetentionPolicyDescription;
				originalSettings.workflowMigrationSettings = SourceSettings.workflowMigrationSettings;
			}
			return originalSettings;
		}

		/// <summary>
		/// Truth table: (modified, includeUnmodified, excludeModified) = (true,false,false) gives
		/// true; (false,false,false) gives false; (false,false,true) gives true; (true,false,true)
		/// gives false. Whenever includeUnmodified is true, the result is true.
		/// </summary>
		private static bool SettingIsPicked(bool modified, bool includeUnmodified, bool excludeModified)
		{
			return (modified &&
			!excludeModified ||
			(!modified && excludeModified)) |
			includeUnmodified;
		}

		/// <summary>
		/// Opens the site by guid, then the web and the list, prepares the list's properties and
		/// reads them. The using block closes the site after the read.
		/// </summary>
		public static ListPropertySettings GetListPropertySettings(PTTreeNode selectionNode)
		{
			using (var site = SPAccessC.GetSite(selectionNode.SITEGUID))
			{
				var list = site.GetWeb(selectionNode.WEBGUID).GetListByID(selectionNode.guid);
				CoreSPCompatible.InitializePropertiesForSetListPropertiesOperation(list);
				return GetListPropertiesAction(list);
			}
		}

		/// <summary>
		/// Builds a settings object from a list's current state, mirroring the setters above. If
		/// versioning is off while minor versions are on, none of the three branches matches and
		/// VersionHistoryType stays unset. Values read only through the server object model are
		/// left unset in the client model.
		/// </summary>
		public static ListPropertySettings GetListPropertiesAction(Belvovan.SPObjects.IxcCPList list)
		{
			ListPropertySettings propertySettings = new ListPropertySettings();

			propertySettings.Name = list.Title;
			propertySettings.Description = list.Description;
			propertySettings.EnableAttachments = list.EnableAttachments;
			propertySettings.AddAttachmentColumnToView = list.GetDefaultView().ViewFields.Exists(ATTACHMENTS);
			propertySettings.EnableAudienceTargeting = list.Fields.ContainsField(TARGET_AUDIENCES);
			propertySettings.ContentApprovalIsRequired = list.EnableModeration;
			if (!list.EnableVersioning && !list.EnableMinorVersions)
			{
				propertySettings.VersionHistoryType = VersionHistoryType.NoVersioning;
			}
			else if (list.EnableVersioning && !list.EnableMinorVersions)
			{
				propertySettings.VersionHistoryType = VersionHistoryType.MajorVersions;
			}
			else if (list.EnableVersioning && list.EnableMinorVersions)
			{
				propertySettings.VersionHistoryType = VersionHistoryType.MajorAndMinorVersions;
			}
			propertySettings.DraftVisibilityType = CoreCommon.ConvertSPCP<CPDraftVisibilityType, DraftVisibilityType>(list.DraftVersionVisibility);
			if (!SPAccessC.isClientOM)
			{
				propertySettings.MajorVersionLimit = list.MajorVersionLimit;
				propertySettings.MinorVersionLimit = list.MajorWithMinorVersionsLimit;
				propertySettings.ReadPermissions = (ItemLevelPermissions)list.ReadSecurity;
				propertySettings.WritePermissions = (ItemLevelPermissions)list.WriteSecurity;
			}
			propertySettings.DisplayOnQuickLaunch = list.OnQuickLaunch;
			propertySettings.CheckOutIsRequired = list.ForceCheckout;
			if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
			{
				VersionCompatible.Set2010ListPropertySettings(list, propertySettings);
				try
				{
					if (!SPAccess.IsFoundationOnly() && !SPAccessC.isClientOM)
					{
						VersionCompatible.Set2010ListPropertySettings_NonFoundation(list, propertySettings);
					}
				}
				catch (Exception ex)
				{
					// A failure in the non-Foundation read is traced at Error level, and the other
					// settings are still returned.
					LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, SetListPropertiesSwitch, 453);
				}
			}
			propertySettings.ContentTypeManagementIsAllowed = list.ContentTypesEnabled;
			propertySettings.FolderCommandIsDisplayed = list.EnableFolderCreation;
			propertySettings.SearchingIsAllowed = !list.NoCrawl;
			if (!SPAccessC.isClientOM)
			{
				propertySettings.BrowserEnabledDocumentBehavior = CoreCommon.ConvertSPCP<CPDefaultItemOpen, DefaultItemOpen>(list.DefaultItemOpen);
				propertySettings.EnableEmailNotification = list.EnableAssignToEmail;
				propertySettings.DestinationName = list.SendToLocationName;
				propertySettings.Url = list.SendToLocationUrl;
			}
			// Inverted to match the setter: MultipleDataList false reads back as series items
			// enabled.
			propertySettings.EnableSeriesItems = !list.MultipleDataList;
			if (!string.IsNullOrEmpty(list.DocumentTemplateUrl))
			{
				// Keeps only the part after the last slash. For example, "Docs/Forms/report.dotx"
				// becomes "report.dotx", which UpdateDocumentTemplateUrl later prefixes with the
				// target's root folder and "Forms".
				propertySettings.TemplatUrl = list.DocumentTemplateUrl.Substring(list.DocumentTemplateUrl.LastIndexOf("/") + 1);
			}


			return propertySettings;
		}
		#endregion

		#endregion Methods
	}
	#endregion
}
