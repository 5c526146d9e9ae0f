/*
 * Server-side event handlers for a permissions-management page built on Telerik RadGrid,
 * RadComboBox and partial-page update panels. Grid commands, sorting, paging and check box or
 * radio changes adjust dependent controls, then call Update on the matching panel so only that
 * region re-renders. A scope comes either from a tree picker or from a deserialized
 * saved-selection XML. It passes through ValidateSelection into this.Selection, and
 * SetScopeDependentControls then reloads the lists the current task needs. ctrlr supplies data and
 * persistence, and ResetControlsForTabs returns each tab's controls to their defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Data;
using cpPresenter.Presenter;
using Telerik.Web.UI;
using galsaRio.Logic;
using Belvovan.Lib;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using System.Web.UI.HtmlControls;
using xcAdmin.Logic;
using System.Xml.Serialization;

namespace xcAdmin
{
	public partial class xcPermsManagement : xcPage, cpPresenter.IView.IPermsMgrView, Belvovan.CommonCore.xcIView
	{
		#region Members Grid

		/// <summary>
		/// On a row click, the link-member buttons are enabled only when
		/// GetSelectedDependentRowCount reports at least one selected dependent row. All other
		/// commands are ignored.
		/// </summary>
		protected void xcGridMembers_ItemCommand(object source, GridCommandEventArgs e)
		{
	  
				if(e.CommandName == "RowClick")
				{
					SetLinkmemberButtons(GetSelectedDependentRowCount() > 0);               
				}
		}

		protected void xcGridMembers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}


		/// <summary>
		/// Runs per data row. FARMGUID is read from the table's data keys, so it must be one of the
		/// grid's key names.
		/// </summary>
		protected void xcGridMembers_ItemDataBound(object sender, GridItemEventArgs e)
		{
			if(e.Item is GridDataItem)
			{
				this.SetViewDetailNavigateUrl("viewDepLink", e) ;

				GridDataItem item = e.Item as GridDataItem;
				DataRowView drv = (DataRowView) item.DataItem;

				bool isHomeFarm = SPAccessA.IsHomeFarm(CoreCommon.xc2string(item.OwnerTableView.DataKeyValues[item.ItemIndex]["FARMGUID"]));

				xcCheckBox cbSynm = (xcCheckBox) e.Item.FindControl("cbSyncMemberships");
				string syncmemberships = drv["SYNCMEMBERSHIPS"].ToString();
				// A box is checked only when the column text is exactly "1". Any other value,
				// including "True" or an empty value, leaves it unchecked.
				cbSynm.Checked = (syncmemberships == "1") ? true : false;
				// Outside the home farm both boxes show their state but cannot be changed.
				cbSynm.Enabled = isHomeFarm;

				xcCheckBox cbSync = (xcCheckBox) e.Item.FindControl("cbSyncPermissions");
				string syncpermissions = drv["SYNCPERMISSIONS"].ToString();
				cbSync.Checked = (syncpermissions == "1") ? true : false;
				cbSync.Enabled = isHomeFarm;
			}
		}

		#endregion

		#region Reusable Selection Grid Events

		/// <summary>
		/// Adds an ascending expression only when the clicked field has none yet, so repeated
		/// clicks never add a duplicate expression for the same field.
		/// </summary>
		protected void xcGridMembers_SortCommand(object source, GridSortCommandEventArgs e)
		{
			if(!e.Item.OwnerTableView.SortExpressions.ContainsExpression(e.SortExpression))
			{
				GridSortExpression expression = new GridSortExpression();
				expression.FieldName = e.SortExpression;
				expression.SortOrder = GridSortOrder.Ascending;
				e.Item.OwnerTableView.SortExpressions.AddSortExpression(expression);
			}
		}

		/// <summary>
		/// The reusable and saved selection grids bind to the same controller list.
		/// </summary>
		protected void grdReusableSelections_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
		{
			this.grdReusableSelections.DataSource = ctrlr.GetSavedSelectionList();
		}
		
		protected void grdReusableSelections_SortCommand(object source, GridSortCommandEventArgs e)
		{
			this.updSelectScope.Update();
		}

		protected void grdReusableSelections_ItemCommand(object source, GridCommandEventArgs e)
		{
			// Disabled first so that any command other than a click on a data row (sort, page,
			// header) leaves Apply disabled.
			this.btnApplySelection.Enabled = false;

	
				if(e.CommandName == "RowClick")
				{
					if(e.Item is GridDataItem)
					{
						// Re-enabled only while at least one row is actually selected after the
						// click.
						this.btnApplySelection.Enabled = (this.grdReusableSelections.SelectedItems.Count > 0);
						this.updSelectScope.Update();
					}
				}
		}
  
		protected void grdReusableSelections_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
		{
			this.updSelectScope.Update();
			// A page size below 1, for example 0, is cancelled so the grid keeps its previous
			// size. The panel refresh happens either way.
			if (e.NewPageSize < 1 )
			{
				e.Canceled = true;
			}
		}

		protected void grdReusableSelections_PageIndexChanged(object source, GridPageChangedEventArgs e)
		{
			this.updSelectScope.Update();
		}

		protected void grdReusableSelections_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		#endregion

		#region SavedSelection Events

		protected void grdSavedSelections_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
		{
			this.grdSavedSelections.DataSource = ctrlr.GetSavedSelectionList();
		}

		protected void grdSavedSelections_SortCommand(object source, GridSortCommandEventArgs e)
		{
			this.updHowTo.Update();
		}

		protected void grdSavedSelections_ItemCommand(object source, GridCommandEventArgs e)
		{
		
			switch(e.CommandName)
			{
				// Insert and edit share one setup path: clear the duplicate-site tree, reset its
				// quick search to the farm level, and swap the reusable panel for the security
				// panel. The empty name and description and the public default below are what an
				// insert shows.
				case "InitInsert":
				case "EditSelection":
					this.ClearTree(this.DupSiteSelection);
					this.DupSiteSelection.QuickSearch.TopType = "FARM";
					this.DupSiteSelection.QuickSearch.TopGuid = "a";
					this.pnlReusableSelection.Visible = false;
					this.pnlDupSiteSecurity.Visible = true;
					this.phSaveSelectionHeader.Visible = true;

					string selectionName = "";
					string description = "";
					bool isPublic = true;

					// Cleared so that an insert is never tied to a selection edited earlier. Edit
					// sets it to the row's CPUniqueKey.
					this.ReusableSelectionKey = "";

					if(e.CommandName == "EditSelection")
					{
						this.ReusableSelectionKey = e.Item.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["CPUniqueKey"].ToString();
						Hashtable values = new Hashtable();
						e.Item.OwnerTableView.ExtractValuesFromItem(values, (GridDataItem) e.Item);

						selectionName = CoreCommon.xc2string(values["SelectionName"]);
						description = CoreCommon.xc2string(values["Description"]);
						// If the text is not a valid boolean, TryParse sets isPublic to false, so
						// the selection is shown as private.
						Boolean.TryParse(values["PublicSelection"].ToString(), out isPublic);

						string selectionXML = CoreCommon.xc2string(values["SelectionXML"]);
						if(!string.IsNullOrEmpty(selectionXML))
						{
							// The deserialized nodes become root nodes first. Each node is then
							// placed in the picker tree along the path GetNode4Picker resolves for
							// it.
							List<PTTreeNode> searchList = this.ctrlr.DeserializeSaveSelectionXml(selectionXML);
							xcAdmin.Logic.MenuCommon.AddRootNodes(this.DupSiteSelection.trResult, this.DupSiteSelection.trvTB, searchList);

                            foreach (PTTreeNode p in searchList)
                            {
                                List<PTTreeNode> pkDest = SelectionCommonA.GetNode4Picker(this.DupSiteSelection.trvTB.CPURL, p);
                                xcAdmin.Logic.MenuCommon.AddNode(p, this.DupSiteSelection.trResult, this.DupSiteSelection.trvTB, pkDest) ;
                            }
						}
					}

					this.DupSiteSelection.QuickSearch.ShowResults(false);
					this.DupSiteSelection.Resize();

					this.txtSelectionName.Text = selectionName;
					this.txtSelectionDescrp.Text = description;
					this.rbPublicSelection.Checked = isPublic;
					this.rbPrivateSelection.Checked = !isPublic;


					this.phSaveSelection.Visible = true;
					// Cancelling stops the grid's built-in insert or edit form; the separate
					// save-selection panel is used instead.
					e.Canceled = true;
					this.updHowTo.Update();
					break;
				case "RowClick":
					if(e.Item is GridDataItem)
					{
						// Only clicks on data rows refresh the panel; header or footer clicks do
						// nothing.
						this.updHowTo.Update();
					}
					break;
			}
	
		}
  
		/// <summary>
		/// Same page-size guard as the reusable grid: sizes below 1 are cancelled.
		/// </summary>
		protected void grdSavedSelections_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
		{
			this.updHowTo.Update();
			if (e.NewPageSize < 1 )
			{
				e.Canceled = true;
			}

		}

		protected void grdSavedSelections_PageIndexChanged(object source, GridPageChangedEventArgs e)
		{
			this.updHowTo.Update();
		}

		protected void grdSavedSelections_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Deletes by the row's CPUniqueKey. Rebind then refetches the list through NeedDataSource,
		/// so the removed row disappears.
		/// </summary>
		protected void grdSavedSelections_DeleteCommand(object source, GridCommandEventArgs e)
		{
			GridDataItem gridItem = (GridDataItem) e.Item;
			string CPUniqueKey = gridItem.OwnerTableView.DataKeyValues[gridItem.ItemIndex]["CPUniqueKey"].ToString();
			this.ctrlr.DeleteSavedSelection(CPUniqueKey);
			this.grdSavedSelections.Rebind();
			this.updHowTo.Update();
		}

		#endregion

		#region Reports events

		protected void ddReportFormat_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// Items can only be chosen together with lists. Unchecking lists also unchecks and
		/// disables items.
		/// </summary>
		protected void chkLists_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!this.chkLists.Checked)
			{
				this.chkItems.Checked = false;
			}
			this.chkItems.Enabled = this.chkLists.Checked;
			this.updLists.Update();
		
		}
		protected void chkIncludeList_CheckedChanged(object sender, System.EventArgs e)
		{
			// Cached data can be used only when discovery is enabled and lists are not included.
			// Otherwise the button is disabled and its tooltip explains why.
			rbUseCacheData.Enabled = CoreCommon.isDiscoveryEnabled ? !chkIncludeList.Checked : false;
			if (rbUseCacheData.Enabled == false)
			{
				rbUseCacheData.ToolTip = xcAdminResources.RequiresDiscovery2;
			}

			// Including lists forces real-time data. Excluding lists also clears list items,
			// because items depend on lists.
			if (chkIncludeList.Checked)
			{
				if (rbUseCacheData.Checked)
				{
					rbUseCacheData.Checked = false;
				}
                if (!rbUseRealTime.Checked)
                {
                    rbUseRealTime.Checked = true;
                }
			}
			else
			{
				chkIncludeListItems.Checked = false;
			}
			updParameters.Update();
		}

		/// <summary>
		/// Either box counts as including list content. Example: with items checked and list
		/// unchecked, list becomes checked, cached data is unchecked and real time is checked.
		/// </summary>
		protected void chkIncludeListItems_CheckedChanged(object sender, System.EventArgs e)
		{
			bool isIncludingListItems = chkIncludeListItems.Checked || chkIncludeList.Checked;
			rbUseCacheData.Enabled = CoreCommon.isDiscoveryEnabled ? !isIncludingListItems : false;
			if (rbUseCacheData.Enabled == false)
			{
				rbUseCacheData.ToolTip = xcAdminResources.RequiresDiscovery2;
			}

			if (chkIncludeListItems.Checked)
			{
				if (!chkIncludeList.Checked)
				{
					chkIncludeList.Checked = true;
				}
				if (rbUseCacheData.Checked)
				{
					rbUseCacheData.Checked = false;
				}
                if (!rbUseRealTime.Checked)
                {
                    rbUseRealTime.Checked = true;
                }
			}
			updParameters.Update();

		}

		
		protected void ResetAllControlsState()
		{
			this.ResetControlsForTabs();
		}

		/// <summary>
		/// Empties the picker's result tree and target menu nodes, then refreshes only the tree
		/// builder's panel.
		/// </summary>
		protected void ClearTree(TreeBuilder tb)
		{
			tb.trvTB.cleanTree(tb.trResult);
			tb.ClearTargetMenuNodes();
			tb.updTreeBuilder.Update();
		}


		/// <summary>
		/// Resets each tab by its menu Value. "Results" and unknown values are left untouched.
		/// </summary>
		protected void ResetControlsForTabs()
		{		 
			foreach(RadMenuItem mi in this.rmTabs.Items)
			{
				switch(mi.Value)
				{
					case "SelectScope":
						this.rbSelectScope1.Checked = false;
						this.rbSelectScope2.Checked = false;
						this.rbSelectScope3.Checked = false;
						this.ClearTree(this.ChangeSelection);
						this.grdReusableSelections.Rebind();
						// Drops the stored common scope so that a later scope computation starts
						// fresh.
						this.ParentPage.Properties[CommonScope] = null;
						break;
					case "SelectGroups":
					case "SelectUsers":
						if(this.objEditor != null)
						{
							this.objEditor.UpdateUsers(new ArrayList());
						}

						if(this.objEditorFrom != null)
						{
							this.objEditorFrom.UpdateUsers(new ArrayList());
						}
						this.chkSelectUsersAll.Checked = false;
						this.chkSelectUsers1.Checked = false;
						this.chkSelectUsers2.Checked = false;
						this.chkSelectUsers3.Checked = false;
						this.txtUserwc.Text = "";

						// Selecting users by profile property is offered only when the profile
						// service is enabled. The property dropdowns are cleared only in that
						// case.
						this.chkSelectUsers2.Enabled = this.ctrlr.isProfileServiceEnabled;
						if (this.ctrlr.isProfileServiceEnabled)
						{
							if(this.drpPropertyName.SelectedIndex > -1) this.drpPropertyName.SelectedItem.Selected = false;
							if(this.drpPropertyValue.Items.Count > 0)this.drpPropertyValue.Items.Clear();
							this.drpPropertyValue.Text = "";
						}

						this.ClearTree(this.DeleteGrpSelection);

						break;
					case "ReportParams":
						this.rbBySites.Checked = true;
						this.rbByUsers.Checked = false;
						this.chkIncludeList.Checked = false;
						this.chkIncludeListItems.Checked = false;
                        // Report defaults prefer cached data when discovery is enabled and
                        // real-time data otherwise, so exactly one data-source button is checked.
                        this.rbUseCacheData.Enabled = CoreCommon.isDiscoveryEnabled;
                        if (this.rbUseCacheData.Enabled == false)
                        {
                            this.rbUseCacheData.ToolTip = xcAdminResources.RequiresDiscovery2;
                        }
						this.rbUseCacheData.Checked = CoreCommon.isDiscoveryEnabled;
						this.rbUseRealTime.Checked = !(CoreCommon.isDiscoveryEnabled);
						this.chkExpandResults.Checked = true;
						this.chkUniquePerms.Checked = true;
						this.chkIncludeUsersWithADGroup.Checked = false;
						this.chkIncludeADGroupMembers.Checked = false;
						this.chkIncludeDirectPermsOnly.Checked = false;
						this.chkAnonymousOnly.Checked = false;
						// The first permission level becomes selected again.
						this.lstPermLevels.SelectedIndex = 0;
						break;
					case "Options":
						this.ClearTree(this.GrpSelection);

						this.txtSelectionName.Text = "";
						this.rbAddToPerms.Checked = true;
						this.rbReplacePerms.Checked = false;
						this.chkBackupPermsBeforeOp.Checked = false;
						this.ddlDirectPerms.SelectedIndex = 0;
						this.chkLists.Checked = false;
						this.chkItems.Checked = false;
						this.chkDeleteProfile.Checked = false;
						this.chkBackup.Checked = false;
						this.chkLeaveGroupPerms.Checked = false;
						this.chkAlerts.Checked = false;
						break;
					case "Results":
					default:
						break;
				}
			}
		}

		/// <summary>
		/// All three scope panels are hidden first and only the one matching the checked button is
		/// shown, so an unchecked sender leaves all of them hidden.
		/// </summary>
		protected  void rbSelectScope_CheckedChanged(object sender, EventArgs e)
		{
			this.pnlChangeSelection.Visible = false;
			this.phReusableSelection.Visible = false;
			this.pnlSaveCurrentSelection.Visible = false;
			xcRadioButton cb = (xcRadioButton) sender;
			if(cb.Checked)
			{
				switch(cb.ID)
				{
					case "rbSelectScope1":
						this.pnlChangeSelection.Visible = true;
						// The change tree is rebuilt from the current selection so the user edits
						// the existing scope. With an empty selection, the target nodes are
						// cleared instead.
						ChangeSelection.trvTB.cleanTree(this.ChangeSelection.trResult);
						if (this.Selection.SelectionList.Count == 0)
						{
							this.ChangeSelection.ClearTargetMenuNodes();
						}
						else
						{
							MenuCommon.AddRootNodes(this.ChangeSelection.trResult, this.ChangeSelection.trvTB, this.Selection.SelectionList);

							foreach (PTTreeNode p in this.Selection.SelectionList)
							{
								List<PTTreeNode> pkDest = SelectionCommonA.GetNode4Picker(this.ChangeSelection.trvTB.CPURL, p);

								xcAdmin.Logic.MenuCommon.AddNode(p, this.ChangeSelection.trResult, this.ChangeSelection.trvTB, pkDest);
							}
						}

						this.ChangeSelection.QuickSearch.ShowResults(false);
						this.ChangeSelection.Resize();
						this.ChangeSelection.updTreeBuilder.Update();
						break;
					
					case "rbSelectScope2":
						this.phReusableSelection.Visible = true;
						// Rebinding reloads the saved selections. Apply stays disabled until a row
						// is clicked.
						this.grdReusableSelections.Rebind();
						this.btnApplySelection.Enabled = false;
						break;
					case "rbSelectScope3":
					   
						this.txtSaveCurrentSelection.Text = "";
						this.txtCurrentSelectionDescription.Text = "";
						this.rbPublic.Checked = true;
						this.rbPrivate.Checked = false;
						this.pnlSaveCurrentSelection.Visible = true;
						break;
					default:
						break;
				}
				
			}
			this.updSelectScope.Update();

		}



		/// <summary>
		/// The controller returns both a list for binding and a dictionary keyed by property name.
		/// The dictionary is kept in ProfileProp for drpPropertyName_SelectedIndexChanged.
		/// </summary>
		private void LoadProfileProperties()
		{
			PropertyDict  PropList =  ctrlr.GetListData("drpPropertyName", this.Selection.SelectionList );
			List<UserProfileProperty> profProps = (List<UserProfileProperty>) PropList["DataSource"];
			Dictionary<string, UserProfileProperty> profDict = (Dictionary<string, UserProfileProperty> ) PropList["DataSource2"] ;

			this.drpPropertyName.DataSource = profProps;
			this.drpPropertyName.DataTextField = PropList["DataTextField"].ToString();
			this.drpPropertyName.DataValueField = PropList["DataValueField"].ToString();

			this.drpPropertyName.DataBind();
			// The second binding uses Name and DisplayName, so these are the value and text the
			// items end up with.
			this.drpPropertyName.DataValueField = "Name";
			this.drpPropertyName.DataTextField = "DisplayName";
			this.drpPropertyName.DataBind();
			// The "Select" placeholder is inserted after binding so that binding cannot remove it.
			this.drpPropertyName.Items.Insert(0, new RadComboBoxItem(xcAdminResources.Select));
			ProfileProp = profDict ;
		}

		/// <summary>
		/// Does nothing while ProfileProp is null. The placeholder and any unknown value have no
		/// dictionary key and clear the value list.
		/// </summary>
		protected void drpPropertyName_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			Dictionary<string, UserProfileProperty> profDict =   ProfileProp ;
			if(profDict != null)
			{
				string script="";
				if(profDict.ContainsKey(this.drpPropertyName.SelectedValue))
				{
					Guid siteGuid = profDict[this.drpPropertyName.SelectedValue].SiteGuid;
					string   profName = this.drpPropertyName.SelectedValue;
					List<string > PropValues = ctrlr.GetPropertyValues(siteGuid, profName);
					// Values are bound only when the property has any. An empty result leaves the
					// value box empty.
					if (PropValues.Count > 0 )
						this.drpPropertyValue.DataSource = PropValues;
					else
					{
						this.drpPropertyValue.Items.Clear();
						this.drpPropertyValue.Text = ""; 
					}
				}
				else
				{
					this.drpPropertyValue.Items.Clear();
					this.drpPropertyValue.Text = ""; 
				}

				this.drpPropertyValue.DataBind();
				// Client script focuses the value input once the page is ready. It is registered
				// under the control's ClientID as key.
				script = "$(document).ready(function () {var comboBox = $('#" + this.drpPropertyValue.ClientID + "_Input').get(0);comboBox.focus();});";
				System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), this.drpPropertyValue.ClientID, script, true);

				this.updUserSelectCb.Update();
			}
		}
  
		/// <summary>
		/// "All" is exclusive with the three specific options. Checking a specific option unchecks
		/// All when All is visible, and unchecking one re-checks All once none remain. Example:
		/// with only option 2 checked, unchecking it checks All.
		/// </summary>
		protected void chkSelectUsers_CheckedChanged(object sender, EventArgs e)
		{
			// Captured before any change, so the user editor is cleared whenever selection by name
			// was not already active.
			bool wasByName = this.chkSelectUsers1.Checked;
			xcCheckBox cb = (xcCheckBox) sender;
			if(cb.Checked)
			{
				switch(cb.ID)
				{
					case "chkSelectUsersAll":
						this.chkSelectUsers1.Checked = false;
						this.chkSelectUsers2.Checked = false;
						this.chkSelectUsers3.Checked = false;
						break;
					case "chkSelectUsers1":
					case "chkSelectUsers2":
					case "chkSelectUsers3":
						if (this.chkSelectUsersAll.Visible)
						{
							this.chkSelectUsersAll.Checked = false;
						}
						if (this.ctrlr.isProfileServiceEnabled)
						{
							// Profile properties depend on the scope, so they load only when a
							// scope exists and option 2 was the box just checked.
							if(this.Selection.SelectionList.Count > 0)
							{ // need scope
								if( cb.ID == "chkSelectUsers2")
								{
									this.LoadProfileProperties();

								}
							}
						}
						break;
					default:
						break;
				}
			}
			else
			{
				if (this.chkSelectUsersAll.Visible)
				{
					this.chkSelectUsersAll.Checked = (this.chkSelectUsers1.Checked || this.chkSelectUsers2.Checked || this.chkSelectUsers3.Checked) ? false : true;
				}
			}

			if(!wasByName && (this.objEditor != null))
			{
				this.objEditor.UpdateUsers(new ArrayList());
			}

                this.phUserByName.Visible = this.chkSelectUsers1.Checked;
                this.pnlUserByProfileProperty.Visible = this.chkSelectUsers2.Checked;
                this.pnlUserByWildCard.Visible = this.chkSelectUsers3.Checked;


			this.updUserSelectCb.Update();
		}

		protected void btnApplyUp_Click(object sender, EventArgs e)
		{
			// The picker selection must pass validation for the current task. Only then is the
			// page scope replaced, the dependent lists reloaded and the change panel closed.
			List<string > task = GetCurrentTask();
			
			List<PTTreeNode> selection = this.ChangeSelection.trvTB.GetPickerSelection(this.ChangeSelection.trResult);
			if(ValidateSelection(task, selection))
			{
				this.Selection.SelectionList.Clear();
				this.Selection.Refresh(selection);
				
				this.SetScopeDependentControls(task);

				rbSelectScope1.Checked = false;
				this.pnlChangeSelection.Visible = false;
			}
			this.updSelectScope.Update();
		}

		protected void btnApplySelection_Click(object sender, EventArgs e)
		{
			string seriaizereXML = "";
			// Only the first selected row is used; the loop stops after reading it.
			foreach(GridDataItem gridItem in this.grdReusableSelections.SelectedItems)
			{
				seriaizereXML = gridItem["SelectionXML"].Text;
				break;
			}

			if(seriaizereXML == "")
			{
				this.AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.NOVALIDSELECTION); 
			}
			else
			{
				List<PTTreeNode> selections =  this.ctrlr.DeserializeSaveSelectionXml(seriaizereXML);
				// Invalid entries are collected before validation and reported as alerts whether
				// or not validation succeeds.
				List<string > ival = this.CheckForInvalidSelections(selections);

				List<string > task = GetCurrentTask();
				if(ValidateSelection(task, selections))
				{
					this.Selection.SelectionList.Clear();
					this.Selection.Refresh(selections);
					this.SetScopeDependentControls(task);

					this.rbSelectScope2.Checked = false;
					this.phReusableSelection.Visible = false;
				}
				
				if(ival.Count >0)
				{
					this.AlertMsgs.AddRange(ival);
				}
			}
			this.updSelectScope.Update();
		}

		/// <summary>
		/// task[1] names the current task, so the list needs at least two entries. Every report
		/// task reloads the permission-limit list, permission changes also loads its comparison
		/// lists, and direct user permissions loads the security list.
		/// </summary>
		protected void SetScopeDependentControls(List<string > task)
		{
			SetGroupPickerSearch();

			if (this.ctrlr.isProfileServiceEnabled)
			{
				if(this.chkSelectUsers2.Checked)
				{
					this.LoadProfileProperties();

				}

			}

			switch(task[1])
			{
				case "RptSitePerms":
				case "RptListPerms":
				case "RptPermChanges":
				case "RptSPGroupAnal":
					this.LoadLimitPermsList();
					if(task[1] == "RptPermChanges")
					{
						this.LoadPermCompareLists();
					}
					break;
				case "DirectUserPerms":
					this.LoadSecurityList();
					break;
				default:
					break;
			}
		}

		#region group edit

            /// <summary>
            /// Resets the picker and removes any site restriction. When a scope exists, it computes
            /// the common scope and roots quick search at that node. For WAP, SITE or WEB, the
            /// search is limited to the distinct sites of the selection. Example: three WEB nodes
            /// in two sites give two site GUIDs.
            /// </summary>
            protected void SetGroupPickerAvailable(TreeBuilder tb)
            {
                this.ClearTree(tb);
                tb.QuickSearch.AvailableOnlySites = new List<Guid>();
                tb.QuickSearch.trv.AvailableOnlySites = new List<Guid>();

                if (this.Selection.SelectionList.Count > 0)
                {
                    this.SetCommonScope();
                    PTTreeNode common = this.ParentPage.Properties[SelectionCtrlr.CommonScope] as PTTreeNode;
                    List<Guid> siteAvail = new List<Guid>();

                    switch (common.type)
                    {
                        case "WAP":
                        case "SITE":
                        case "WEB":
                            // For any other common type, siteAvail stays empty.
                            siteAvail = this.Selection.SelectionList.Select(p => p.SITEGUID).Distinct().ToList<Guid>();
                            break;
                    }


                    // The picker tree is filled with the current selection, using the same
                    // root-then-path steps as the other trees.
                    MenuCommon.AddRootNodes(tb.trResult, tb.trvTB, this.Selection.SelectionList);

                    foreach (PTTreeNode p in this.Selection.SelectionList)
                    {
                        List<PTTreeNode> pkDest = SelectionCommonA.GetNode4Picker(tb.trvTB.CPURL, p);

                        xcAdmin.Logic.MenuCommon.AddNode(p, tb.trResult, tb.trvTB, pkDest);
                    }

                    tb.QuickSearch.TopType = common.type;
                    tb.QuickSearch.TopGuid = common.guid.ToString();
                    tb.QuickSearch.AvailableOnlySites = siteAvail;
                    tb.QuickSearch.trv.AvailableOnlySites = siteAvail;
                }

                tb.QuickSearch.ShowResults(false);
                tb.Resize();

            }
        #endregion





	}

}
