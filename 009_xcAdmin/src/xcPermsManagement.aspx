<%@ Page Language="C#" Inherits="xcAdmin.xcPermsManagement" MasterPageFile="~/xcAdminTabs.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="Selection1" Src="~/Selection1.ascx" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcPeoplePickerControl" Src="~/UserControls/xcPeoplePickerControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderWorkArea" runat="server">
<telerik:RadSplitter ID="RadSplitter1" runat="server" />
<telerik:RadPane ID="RadPane2" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<telerik:RadPane ID="RadMenuPane" runat="server" />
<asp:UpdatePanel ID="updWhatToDo" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadMenu ID="rmWhatToDo" runat="server" OnItemClick="rmWhatToDo_ItemClick" />
<telerik:RadPane ID="RadFooterPane" runat="server" />
<telerik:RadButton ID="lnkHelp" runat="server" />
<telerik:RadButton ID="lnkAboutPage" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager2" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updTabStrip" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadSplitter ID="rsContainer" runat="server" />
<telerik:RadPane ID="rpRadPane1" runat="server" />
<telerik:RadSplitter ID="RadSplitter3" runat="server" />
<telerik:RadPane ID="RadPane3" runat="server" />
<xc:xcLabel ID="lblTabInstructions" runat="server" />
<xc:xcHyperLink ID="lnkHelpInstructions" runat="server" />
<xc:xcLabel ID="lblNextInstructions" runat="server" />
<telerik:RadPane ID="RadPane5" runat="server" />
<xc:xcMultiView ID="contentMultiPage" runat="server">
<xc:xcView ID="DefaultView" runat="server" />
<xc:xcView ID="SelectScope" runat="server" />
<xc:xcView ID="SelectUsers" runat="server" />
<xc:xcView ID="Options" runat="server" />
<xc:xcView ID="ReportParams" runat="server" />
<xc:xcView ID="Associations" runat="server" />
<xc:xcView ID="AssociationMembers" runat="server" />
<xc:xcView ID="SelectGroups" runat="server" />
<xc:xcView ID="Summary" runat="server" />
<xc:xcView ID="Results" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="lblWhatdoYouWantToDo" runat="server" />
<xc:xcHyperLink ID="lnkHelpWhatToDo" runat="server" />
<xc:xcLabel ID="lblGrantPermChanges" runat="server" />
<xc:xcLabel ID="lblMakePermChanges" runat="server" />
<xc:xcLabel ID="rbRemovePerms" runat="server" />
<xc:xcLabel ID="lblRemovePerms" runat="server" />
<xc:xcLabel ID="rbReportOnPerms" runat="server" />
<xc:xcLabel ID="lblReportOnPerms" runat="server" />
<xc:xcLabel ID="rbMangeSitePerms" runat="server" />
<xc:xcLabel ID="lblManageSitePerms" runat="server" />
<xc:xcLabel ID="rbCreateReusableSelection" runat="server" />
<xc:xcLabel ID="lblCreateWorkSpace" runat="server" />
<asp:UpdatePanel ID="updSelection" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblSelection" runat="server" />
<xc:xcHyperLink ID="lnkHelpSelection" runat="server" />
<uc:Selection1 ID="Selection" runat="server" />
<asp:UpdatePanel ID="updSelectScope" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcRadioButton ID="rbSelectScope1" runat="server" />
<xc:xcPanel ID="pnlChangeSelection" runat="server" />
<xc:xcLabel ID="XcLabel9" runat="server" />
<xc:xcPanel ID="pnlPicker" runat="server" />
<uc:TreeBuilder ID="ChangeSelection" runat="server" />
<xc:xcButton ID="btnApplyUp" runat="server" OnClick="btnApplyUp_Click" />
<xc:xcButton ID="btnCancelApplyUp" runat="server" />
<xc:xcRadioButton ID="rbSelectScope2" runat="server" />
<asp:PlaceHolder ID="phReusableSelection" runat="server" />
<xc:xcLabel ID="XcLabel10" runat="server" />
<xc:xcGrid ID="grdReusableSelections" runat="server" OnNeedDataSource="grdReusableSelections_NeedDataSource" OnSortCommand="grdReusableSelections_SortCommand" OnItemCommand="grdReusableSelections_ItemCommand" OnPageSizeChanged="grdReusableSelections_PageSizeChanged" OnPageIndexChanged="grdReusableSelections_PageIndexChanged" OnSelectedIndexChanged="grdReusableSelections_SelectedIndexChanged" />
<xc:xcButton ID="btnApplySelection" runat="server" OnClick="btnApplySelection_Click" />
<xc:xcButton ID="btnCancelApplySelection" runat="server" />
<xc:xcRadioButton ID="rbSelectScope3" runat="server" />
<xc:xcPanel ID="pnlSaveCurrentSelection" runat="server" />
<xc:xcLabel ID="lblSelectName" runat="server" />
<xc:xcTextBox ID="txtSaveCurrentSelection" runat="server" />
<xc:xcLabel ID="lblSelectDescription" runat="server" />
<xc:xcTextBox ID="txtCurrentSelectionDescription" runat="server" />
<xc:xcLabel ID="lblSelectionScope" runat="server" />
<xc:xcRadioButton ID="rbPublic" runat="server" />
<xc:xcRadioButton ID="rbPrivate" runat="server" />
<xc:xcButton ID="btnSaveSelection2" runat="server" />
<xc:xcButton ID="btnCancelSaveSelection2" runat="server" />
<asp:UpdatePanel ID="updUserSelectCb" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:PlaceHolder ID="phDupFromUser" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<asp:UpdatePanel ID="updPPL2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<uc:xcPeoplePickerControl ID="ctrlPeopleEditor2" runat="server" />
<xc:xcLabel ID="lblUserSelectionHeading" runat="server" />
<xc:xcHyperLink ID="lnkHelpUsers" runat="server" />
<xc:xcPanel ID="pnlSelectAllUsers" runat="server" />
<xc:xcCheckBox ID="chkSelectUsersAll" runat="server" />
<xc:xcCheckBox ID="chkSelectUsers1" runat="server" />
<asp:PlaceHolder ID="phUserByName" runat="server" />
<xc:xcLabel ID="lblSelectUsers" runat="server" />
<asp:UpdatePanel ID="updPPL1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<uc:xcPeoplePickerControl ID="ctrlPeopleEditor" runat="server" />
<xc:xcCheckBox ID="chkSelectUsers2" runat="server" />
<xc:xcPanel ID="pnlUserByProfileProperty" runat="server" />
<xc:xcLabel ID="lblPropertyName" runat="server" />
<xc:xcDropDownList ID="drpPropertyName" runat="server" OnSelectedIndexChanged="drpPropertyName_SelectedIndexChanged" />
<xc:xcLabel ID="lblPropertyValue" runat="server" />
<xc:xcDropDownList ID="drpPropertyValue" runat="server" />
<xc:xcCheckBox ID="chkSelectUsers3" runat="server" />
<xc:xcPanel ID="pnlUserByWildCard" runat="server" />
<xc:xcLabel ID="lblSelectUserWildCard" runat="server" />
<xc:xcTextBox ID="txtUserwc" runat="server" />
<asp:UpdatePanel ID="updHowTo" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:PlaceHolder ID="phHelpOptions" runat="server" />
<xc:xcHyperLink ID="lnkHelpOptions" runat="server" />
<asp:PlaceHolder ID="phDupUserPerms" runat="server" />
<xc:xcCheckBox ID="chkBackupPermsBeforeOp" runat="server" />
<xc:xcRadioButton ID="rbAddToPerms" runat="server" />
<xc:xcRadioButton ID="rbReplacePerms" runat="server" />
<asp:PlaceHolder ID="phGrantDirectPerms" runat="server" />
<xc:xcLabel ID="lblddlPerms" runat="server" />
<xc:xcDropDownList ID="ddlDirectPerms" runat="server" />
<xc:xcPanel ID="pnlPropagate" runat="server" />
<xc:xcCheckBox ID="chkLists" runat="server" OnCheckedChanged="chkLists_CheckedChanged" />
<asp:UpdatePanel ID="updLists" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcCheckBox ID="chkItems" runat="server" />
<asp:PlaceHolder ID="phDeleteUserPerms" runat="server" />
<xc:xcLabel ID="XcLabel11" runat="server" />
<xc:xcCheckBox ID="chkDeleteProfile" runat="server" OnCheckedChanged="chkDeleteProfile_CheckedChanged" />
<xc:xcCheckBox ID="chkLeaveGroupPerms" runat="server" />
<xc:xcCheckBox ID="chkAlerts" runat="server" />
<xc:xcCheckBox ID="chkBackup" runat="server" />
<asp:PlaceHolder ID="phAddUsersToSpGroup" runat="server" />
<xc:xcLabel ID="lblGrpSelection" runat="server" />
<asp:UpdatePanel ID="updGrpPicker" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlGrpPicker" runat="server" />
<uc:TreeBuilder ID="GrpSelection" runat="server" />
<xc:xcPanel ID="pnlReusableSelection" runat="server" />
<xc:xcGrid ID="grdSavedSelections" runat="server" OnNeedDataSource="grdSavedSelections_NeedDataSource" OnSortCommand="grdSavedSelections_SortCommand" OnItemCommand="grdSavedSelections_ItemCommand" OnPageSizeChanged="grdSavedSelections_PageSizeChanged" OnPageIndexChanged="grdSavedSelections_PageIndexChanged" OnSelectedIndexChanged="grdSavedSelections_SelectedIndexChanged" OnDeleteCommand="grdSavedSelections_DeleteCommand" />
<xc:xcPanel ID="pnlDupSiteSecurity" runat="server" />
<asp:PlaceHolder ID="phSaveSelectionHeader" runat="server" />
<xc:xcLabel ID="lblSavedSelection" runat="server" />
<asp:PlaceHolder ID="phDupSiteChks" runat="server" />
<xc:xcLabel ID="lblDupSiteSecurity" runat="server" />
<xc:xcCheckBox ID="cbBackupFirst" runat="server" />
<xc:xcCheckBox ID="cbReplacePerms" runat="server" />
<xc:xcCheckBox ID="cbUniqueDupLists" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcRadioButton ID="rbMergeMembers" runat="server" />
<xc:xcRadioButton ID="rbReplaceMembers" runat="server" />
<xc:xcRadioButton ID="rbDoNotCopy" runat="server" />
<xc:xcPanel ID="pnlDupSitePicker" runat="server" />
<uc:TreeBuilder ID="DupSiteSelection" runat="server" />
<asp:PlaceHolder ID="phSaveSelection" runat="server" />
<xc:xcLabel ID="XcLabel12" runat="server" />
<xc:xcTextBox ID="txtSelectionName" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<xc:xcTextBox ID="txtSelectionDescrp" runat="server" />
<xc:xcLabel ID="XcLabel14" runat="server" />
<xc:xcRadioButton ID="rbPublicSelection" runat="server" />
<xc:xcRadioButton ID="rbPrivateSelection" runat="server" />
<xc:xcButton ID="btnSaveSelection" runat="server" OnClick="btnSaveSelection_Click" />
<xc:xcButton ID="btnCancelSaveSelection" runat="server" />
<asp:PlaceHolder ID="phDupSiteRadioButtons" runat="server" />
<xc:xcRadioButton ID="rbInheritNextLevel" runat="server" />
<xc:xcRadioButton ID="rbInheritAll" runat="server" />
<xc:xcRadioButton ID="rbUniqueDupLists" runat="server" />
<xc:xcRadioButton ID="rbLeaveUnique" runat="server" />
<asp:UpdatePanel ID="updParameters" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlReportParams" runat="server" />
<xc:xcHyperLink ID="lnkHelpParams" runat="server" />
<asp:PlaceHolder ID="phSPGroupAnal" runat="server" />
<xc:xcLabel ID="lblGroupNameIncludes" runat="server" />
<xc:xcTextBox ID="txtSPGroupNameIncludes" runat="server" />
<xc:xcLabel ID="lblSPGroupToShow" runat="server" />
<xc:xcListBox ID="lstSPGroupsToShow" runat="server" />
<xc:xcCheckBox ID="chkIncludeListAndItems" runat="server" />
<xc:xcPanel ID="pnlLimitReportTo" runat="server" />
<xc:xcLabel ID="lblLimitReport" runat="server" />
<xc:xcDropDownList ID="drpLimitReport" runat="server" />
<asp:PlaceHolder ID="phPermReportTypes" runat="server" />
<xc:xcLabel ID="lblGroupBy" runat="server" />
<xc:xcRadioButton ID="rbBySites" runat="server" />
<xc:xcRadioButton ID="rbByUsers" runat="server" />
<asp:PlaceHolder ID="phPermChanges" runat="server" />
<xc:xcLabel ID="lblCompPermsFrom" runat="server" />
<xc:xcDropDownList ID="drpCompPermsFrom" runat="server" />
<xc:xcLabel ID="lblCompPermsTo" runat="server" />
<xc:xcDropDownList ID="drpCompPermsto" runat="server" />
<xc:xcCheckBox ID="chkShowOnlyChanges" runat="server" />
<asp:PlaceHolder ID="phReportParameters" runat="server" />
<asp:PlaceHolder ID="phIncludeListsAndItems" runat="server" />
<xc:xcCheckBox ID="chkIncludeList" runat="server" OnCheckedChanged="chkIncludeList_CheckedChanged" />
<xc:xcCheckBox ID="chkIncludeListItems" runat="server" OnCheckedChanged="chkIncludeListItems_CheckedChanged" />
<xc:xcRadioButton ID="rbUseCacheData" runat="server" />
<xc:xcRadioButton ID="rbUseRealTime" runat="server" />
<asp:PlaceHolder ID="phAdvancedSettings" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:PlaceHolder ID="phReportPermLevels" runat="server" />
<xc:xcLabel ID="lblRptPermLevels" runat="server" />
<xc:xcListBox ID="lstPermLevels" runat="server" />
<asp:PlaceHolder ID="phReportOtherPermLevels" runat="server" />
<xc:xcLabel ID="lblOtherLevels" runat="server" />
<xc:xcTextBox ID="txtOtherLevels" runat="server" />
<asp:PlaceHolder ID="phAdvancedCheckboxes" runat="server" />
<xc:xcCheckBox ID="chkCalcTotUsersWithPerms" runat="server" />
<xc:xcCheckBox ID="chkUniquePerms" runat="server" />
<xc:xcCheckBox ID="chkExpandResults" runat="server" />
<xc:xcCheckBox ID="chkIncludeUsersWithADGroup" runat="server" />
<xc:xcCheckBox ID="chkIncludeADGroupMembers" runat="server" />
<xc:xcCheckBox ID="chkIncludeDirectPermsOnly" runat="server" />
<xc:xcCheckBox ID="chkAnonymousOnly" runat="server" />
<asp:UpdatePanel ID="updmastergroups" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcHyperLink ID="lnkHelpMasterGroups" runat="server" />
<xc:xcGrid ID="xcGridAssociations" runat="server" OnNeedDataSource="xcGridAssociations_NeedDataSource" OnItemCommand="xcGridAssociations_ItemCommand" OnSelectedIndexChanged="xcGridAssociations_SelectedIndexChanged" OnItemDataBound="xcGridAssociations_ItemDataBound" OnUpdateCommand="xcGridAssociations_UpdateCommand" OnSortCommand="xcGridAssociations_SortCommand" OnPageSizeChanged="xcGridAssociations_PageSizeChanged" OnPageIndexChanged="xcGridAssociations_PageIndexChanged" />
<asp:UpdatePanel ID="updAssocButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnNewLinkGroup" runat="server" />
<xc:xcButton ID="btnSyncNow" runat="server" />
<xc:xcButton ID="btnSyncSchedule" runat="server" />
<xc:xcButton ID="btnUnLinkGroups" runat="server" />
<asp:UpdatePanel ID="updmembers" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblLinkedNameTitle" runat="server" />
<xc:xcLabel ID="lblMasterNameTitle" runat="server" />
<xc:xcLabel ID="lblMasterUrlTitle" runat="server" />
<xc:xcHyperLink ID="lnkHelpMemberGroups" runat="server" />
<xc:xcGrid ID="xcGridMembers" runat="server" OnItemCommand="xcGridMembers_ItemCommand" OnSelectedIndexChanged="xcGridMembers_SelectedIndexChanged" OnItemDataBound="xcGridMembers_ItemDataBound" OnSortCommand="xcGridMembers_SortCommand" OnNeedDataSource="xcGridMembers_NeedDataSource" />
<asp:UpdatePanel ID="updMemberButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnNewLinkMember" runat="server" />
<xc:xcButton ID="btnSyncNowMember" runat="server" />
<xc:xcButton ID="btnSyncScheduleMember" runat="server" />
<xc:xcButton ID="btnUnLinkMembers" runat="server" />
<asp:UpdatePanel ID="updSelectedGroups" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlGroups" runat="server" />
<xc:xcLabel ID="lblSelectedGroup" runat="server" />
<xc:xcHyperLink ID="lnkHelpGroups" runat="server" />
<xc:xcPanel ID="pnlDelGrpPicker" runat="server" />
<uc:TreeBuilder ID="DeleteGrpSelection" runat="server" />
<asp:UpdatePanel ID="updSummary" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblReview" runat="server" />
<xc:xcHyperLink ID="lnkHelpSummary" runat="server" />
<asp:PlaceHolder ID="phPreview" runat="server" />
<asp:UpdatePanel ID="updResultsFrame" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlReport" runat="server" />
<asp:HiddenField ID="hfReportUrl" runat="server" />
<telerik:RadSplitBar ID="rsbTabPane" runat="server" />
<telerik:RadPane ID="RadPane1" runat="server" />
<telerik:RadSplitter ID="RadSplitter2" runat="server" />
<telerik:RadPane ID="rpTabsMenu" runat="server" />
<telerik:RadMenu ID="rmTabs" runat="server" OnItemClick="rmTabs_ItemClick" />
<asp:UpdatePanel ID="updNavButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadButton ID="btnSchedule1" runat="server" />
<telerik:RadButton ID="btnReset1" runat="server" />
<telerik:RadButton ID="btnRunNow1" runat="server" />
<telerik:RadButton ID="btnCancel1" runat="server" />
</asp:Content>
