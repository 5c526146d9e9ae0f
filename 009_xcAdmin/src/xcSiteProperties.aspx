<%@ Page Language="C#" Inherits="xcAdmin.xcSiteProperties" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="xcTaxonomyGrid" Src="~/UserControls/xcTaxonomyGrid.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updStatus" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<uc:xcTaxonomyGrid ID="taxonomyGrid" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcTextBox ID="txtSourceSiteGuid" runat="server" />
<xc:xcTextBox ID="txtSourceWebGuid" runat="server" />
<xc:xcLabel ID="lblSelectProperties" runat="server" />
<xc:xcLabel ID="lblSourceName" runat="server" />
<xc:xcLabel ID="lblStatus" runat="server" />
<xc:xcPlusButton ID="XcPlusSiteTheme" runat="server" />
<xc:xcLabel ID="Label5" runat="server" />
<xc:xcMultiView ID="mvSiteTheme" runat="server">
<xc:xcView ID="View3" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="cbSiteTheme" runat="server" />
<xc:xcLabel ID="lblModifyTheme" runat="server" />
<div runat="server" id="divThemeControls"></div>
<xc:xcLabel ID="lblSP2010Theme" runat="server" />
<xc:xcListBox ID="lbxThemes" runat="server" OnSelectedIndexChanged="lbxThemes_SelectedIndexChanged" />
<asp:ListBox ID="lbThemeHidden" runat="server" />
<xc:xcLabel ID="lblPreview" runat="server" />
<asp:Image ID="imgTheme" runat="server" />
<xc:xcPlusButton ID="XcPlusSiteIcon" runat="server" />
<xc:xcLabel ID="lblSiteIconHeader" runat="server" />
<xc:xcMultiView ID="mvSiteIcon" runat="server">
<xc:xcView ID="View4" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="XcCheckBoxSiteTitle" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<xc:xcLabel ID="XcLabelSiteTitle" runat="server" />
<xc:xcTextBox ID="XcTextBoxSiteTitle" runat="server" />
<xc:xcCheckBox ID="XcCheckBoxSiteDesc" runat="server" />
<xc:xcLabel ID="XcLabel77" runat="server" />
<xc:xcLabel ID="XcLabelSiteDesc" runat="server" />
<xc:xcTextBox ID="XcTextBoxSiteDesc" runat="server" />
<xc:xcCheckBox ID="cbModifyIcon" runat="server" />
<xc:xcLabel ID="lblAddSiteIcon" runat="server" />
<xc:xcLabel ID="lblAddSiteIconDesc1" runat="server" />
<xc:xcLabel ID="lblAddSiteIconDesc2" runat="server" />
<xc:xcLabel ID="lblIconURL" runat="server" />
<xc:xcTextBox ID="radTxtIconURL" runat="server" />
<asp:CustomValidator ID="CustomValidatorSiteLogoPath" runat="server" OnServerValidate="CustomValidatorSiteLogoPath_ServerValidate" />
<xc:xcLabel ID="XcLabel1_1" runat="server" />
<xc:xcLabel ID="lblIconDesc1" runat="server" />
<xc:xcLabel ID="lblIconDesc2" runat="server" />
<xc:xcTextBox ID="radTxtIconDesc" runat="server" />
<asp:PlaceHolder ID="plVisualUpgrade" runat="server" />
<xc:xcCheckBox ID="cbModifyVisualUpgrade" runat="server" />
<xc:xcLabel ID="lblChooseInterface" runat="server" />
<xc:xcRadioButton ID="rbUsePrevUI" runat="server" />
<xc:xcRadioButton ID="rbPrevUI" runat="server" />
<xc:xcRadioButton ID="rbUpdateUI" runat="server" />
<xc:xcPlusButton ID="XcPlusAccessSettings" runat="server" />
<xc:xcLabel ID="XcLabelAccess" runat="server" />
<xc:xcMultiView ID="mvMultiViewAccess" runat="server">
<xc:xcView ID="vViewAccess" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="XcCheckBoxAllowRequest" runat="server" />
<xc:xcLabel ID="XcLabelAllowRequest" runat="server" />
<xc:xcLabel ID="XcLabelAllowRequest2" runat="server" />
<xc:xcTextBox ID="XcTextBoxRequestEMail" runat="server" />
<xc:xcCheckBox ID="XcCheckBoxAlowAnnonymous" runat="server" />
<xc:xcLabel ID="XcLabelAA" runat="server" />
<xc:xcRadioButton ID="XcRadioButtonAA1" runat="server" />
<xc:xcRadioButton ID="XcRadioButtonAA2" runat="server" />
<xc:xcRadioButton ID="XcRadioButtonAA3" runat="server" />
<xc:xcPlusButton ID="XcPlusSiteNavigation" runat="server" />
<xc:xcLabel ID="lblSiteNavigationHeader" runat="server" />
<xc:xcMultiView ID="mvSiteNavigation" runat="server">
<xc:xcView ID="vwNavigation" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="lblSiteNavigationDesc" runat="server" />
<asp:PlaceHolder ID="plHolderNavMOSS" runat="server" />
<asp:PlaceHolder ID="plNavOffice14" runat="server" />
<asp:CheckBox ID="cbGlobalNav" runat="server" />
<asp:Label ID="Label1" runat="server" />
<telerik:RadioButton ID="inheritTopNavRadioButton" runat="server" />
<telerik:RadioButton ID="uniqueTopNavRadioButton" runat="server" />
<telerik:RadioButton ID="rdShowSubsitesGlobal" runat="server" />
<telerik:RadioButton ID="rdHideSubsitesGlobal" runat="server" />
<telerik:RadioButton ID="rdShowPagesGlobal" runat="server" />
<telerik:RadioButton ID="rdHidePagesGlobal" runat="server" />
<asp:Label ID="Label2" runat="server" />
<asp:TextBox ID="txtMaxDynamicItemsGlobal" runat="server" />
<asp:CheckBox ID="cbCurrentNav" runat="server" />
<asp:Label ID="Label3" runat="server" />
<telerik:RadioButton ID="inheritLeftNavRadioButton" runat="server" />
<telerik:RadioButton ID="showSiblingsLeftNavRadioButton" runat="server" />
<telerik:RadioButton ID="uniqueLeftNavRadioButton" runat="server" />
<telerik:RadioButton ID="rdShowSubsitesCurrent" runat="server" />
<telerik:RadioButton ID="rdHideSubsitesCurrent" runat="server" />
<telerik:RadioButton ID="rdShowPagesCurrent" runat="server" />
<telerik:RadioButton ID="rdHidePagesCurrent" runat="server" />
<asp:Label ID="Label4" runat="server" />
<asp:TextBox ID="txtMaxDynamicItemsCurrent" runat="server" />
<asp:PlaceHolder ID="plNavOffice12" runat="server" />
<xc:xcCheckBox ID="cbModifySub" runat="server" OnCheckedChanged="cbModifySub_OnCheckedChanged" />
<xc:xcLabel ID="lblModifySubsitesPages" runat="server" />
<xc:xcLabel ID="lblModifySubSitesPagesDesc" runat="server" />
<xc:xcRadioButton ID="rbShowSubSites" runat="server" />
<xc:xcLabel ID="lblShowSubsites" runat="server" />
<xc:xcRadioButton ID="rbHideSubSites" runat="server" />
<xc:xcLabel ID="lblHideSubSites" runat="server" />
<xc:xcRadioButton ID="rbShowPages" runat="server" OnCheckedChanged="rbShowPages_CheckedChanged" />
<xc:xcLabel ID="lblShowPages" runat="server" />
<xc:xcRadioButton ID="rbHidePages" runat="server" />
<xc:xcLabel ID="lblHidePages" runat="server" />
<xc:xcCheckBox ID="cbModifiySorting" runat="server" />
<xc:xcLabel ID="lblSiteNavModifySort" runat="server" />
<xc:xcLabel ID="lblSiteNavSortDesc" runat="server" />
<xc:xcRadioButton ID="rbSortA" runat="server" OnCheckedChanged="rbSortA_CheckedChanged" />
<xc:xcLabel ID="lblSiteNavSortAto" runat="server" />
<xc:xcRadioButton ID="rbSortM" runat="server" OnCheckedChanged="rbSortM_CheckedChanged" />
<xc:xcLabel ID="lblSiteNavSortMnl" runat="server" />
<xc:xcCheckBox ID="cbSortStartPages" runat="server" OnCheckedChanged="cbSortStartPages_CheckedChanged" />
<xc:xcLabel ID="lblSiteNavSortStrPg" runat="server" />
<asp:PlaceHolder ID="phSorting" runat="server" />
<xc:xcLabel ID="lblSortBy" runat="server" />
<xc:xcDropDownList ID="xcDdlSortBy" runat="server" />
<xc:xcRadioButton ID="xcrbAsc" runat="server" />
<xc:xcLabel ID="xcLblbAsc" runat="server" />
<xc:xcRadioButton ID="xcrbDesc" runat="server" />
<xc:xcLabel ID="xclblDesc" runat="server" />
<asp:PlaceHolder ID="plRibbon" runat="server" />
<asp:CheckBox ID="cbMdfRibbon" runat="server" />
<xc:xcLabel ID="lblMdfRibbon" runat="server" />
<xc:xcLabel ID="lblModifyRibbon" runat="server" />
<telerik:RadioButton ID="rdShowRibbon" runat="server" />
<telerik:RadioButton ID="rdHideRibbon" runat="server" />
<asp:PlaceHolder ID="pnlNavigationLinks" runat="server" />
<xc:xcCheckBox ID="cbSiteNavDlt" runat="server" />
<xc:xcLabel ID="lblSiteNavDltLnkHeader" runat="server" />
<xc:xcLabel ID="lblTopLinkBarDesc" runat="server" />
<xc:xcLabel ID="lblContains" runat="server" />
<xc:xcLabel ID="lblSiteNavDltTtl" runat="server" />
<xc:xcLabel ID="lblSiteNavDltWebAdd" runat="server" />
<xc:xcTextBox ID="txtDeleteTtl" runat="server" />
<xc:xcLabel ID="lblSiteNavDltAnd" runat="server" />
<xc:xcTextBox ID="txtDeleteWebAddr" runat="server" />
<xc:xcCheckBox ID="cbAddLink" runat="server" />
<xc:xcLabel ID="lblSiteNavAddLink" runat="server" />
<xc:xcLabel ID="lblSiteNavAddLinkTtle" runat="server" />
<xc:xcTextBox ID="txtAddLinkTitle" runat="server" />
<xc:xcLabel ID="lblSiteNavAddLnkURL" runat="server" />
<xc:xcTextBox ID="txtAddLinkURL" runat="server" />
<xc:xcPlusButton ID="XcPlusTreeView" runat="server" />
<xc:xcLabel ID="lblTrVwHdr" runat="server" />
<xc:xcMultiView ID="mvTreeView" runat="server">
<xc:xcView ID="View1" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="lblTrVwDesc" runat="server" />
<xc:xcCheckBox ID="cbModifyQLunch" runat="server" />
<xc:xcLabel ID="lblTrVwMdfQck" runat="server" />
<xc:xcRadioButton ID="rbQuickLch" runat="server" />
<xc:xcLabel ID="lblTrVwMdfQckEnb" runat="server" />
<xc:xcRadioButton ID="rbQuickLchD" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcCheckBox ID="cbModifyTreeVw" runat="server" />
<xc:xcLabel ID="lblTrVwMdfTrVw" runat="server" />
<xc:xcRadioButton ID="rbEnblTrVw" runat="server" />
<xc:xcLabel ID="lblTrVwMdfEnbTr" runat="server" />
<xc:xcRadioButton ID="rbDisTrVw" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcPlusButton ID="XcPlusRegional" runat="server" />
<xc:xcLabel ID="lblRegSetHdr" runat="server" />
<xc:xcMultiView ID="mvRegionalSettings" runat="server">
<xc:xcView ID="View2" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="XcCheckBoxRegionalSettings" runat="server" OnCheckedChanged="XcCheckBoxRegionalSettings_OnCheckedChanged" />
<xc:xcLabel ID="lblRegionalSettings" runat="server" />
<xc:xcCheckBox ID="cbRegSetModfL" runat="server" />
<xc:xcLabel ID="lblRegSetMLcl" runat="server" />
<xc:xcLabel ID="lblRegSetMLclDesc" runat="server" />
<xc:xcDropDownList ID="ddlLocale" runat="server" OnSelectedIndexChanged="ddlLocale_SelectedIndexChanged" />
<xc:xcCheckBox ID="cbSortOrdr" runat="server" />
<xc:xcLabel ID="lblRegSetMSrtOdr" runat="server" />
<xc:xcDropDownList ID="ddlSortOrder" runat="server" />
<xc:xcCheckBox ID="cbModifyZone" runat="server" />
<xc:xcLabel ID="lblRegSetMTZ" runat="server" />
<xc:xcDropDownList ID="ddlTimeZone" runat="server" />
<asp:PlaceHolder ID="PanelTimeFormat" runat="server" />
<xc:xcCheckBox ID="cbMoifyFmt" runat="server" />
<xc:xcLabel ID="lblRegSetMTF" runat="server" />
<xc:xcRadioButton ID="rb12" runat="server" />
<xc:xcLabel ID="lblRegSet12" runat="server" />
<xc:xcRadioButton ID="rb24" runat="server" />
<xc:xcLabel ID="lblRegSet24" runat="server" />
<xc:xcCheckBox ID="cbModifyCalender" runat="server" />
<xc:xcLabel ID="lblRegSetMCS" runat="server" />
<xc:xcDropDownList ID="DdlwebCalTypeWithROC" runat="server" />
<xc:xcDropDownList ID="DdlwebCalType" runat="server" />
<asp:PlaceHolder ID="PanelAdvanceHijri" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<asp:DropDownList ID="DdlwebHijriDays" runat="server" />
<xc:xcCheckBox ID="cbAlterCal" runat="server" />
<xc:xcLabel ID="lblRegSetMACS" runat="server" />
<xc:xcDropDownList ID="DdlwebAltCalTypeWithROC" runat="server" />
<xc:xcDropDownList ID="DdlwebAltCalType" runat="server" />
<xc:xcCheckBox ID="cbWorkWeek" runat="server" />
<xc:xcLabel ID="lblRegSetMWW" runat="server" />
<asp:CheckBoxList ID="ChkListWeeklyMultiDays" runat="server" />
<xc:xcLabel ID="lblRegSetFDW" runat="server" />
<xc:xcDropDownList ID="DdlFirstDayOfWeek" runat="server" />
<xc:xcLabel ID="lblRegSetStrTm" runat="server" />
<xc:xcDropDownList ID="ddlStartTime" runat="server" />
<xc:xcLabel ID="lblRegSetFWY" runat="server" />
<xc:xcDropDownList ID="DdlFirstWeekOfYear" runat="server" />
<xc:xcLabel ID="lblRegSetET" runat="server" />
<xc:xcDropDownList ID="DdlEndTime" runat="server" />
<xc:xcPlusButton ID="XcPlusSearchVis" runat="server" />
<xc:xcLabel ID="xcSearchVisbHeader" runat="server" />
<xc:xcMultiView ID="mvSearchVisibility" runat="server">
<xc:xcView ID="XcView1" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="cbModifySiteCont" runat="server" />
<xc:xcLabel ID="lblModIdxSiteCont" runat="server" />
<xc:xcLabel ID="lblDescIdxSiteCont" runat="server" />
<xc:xcRadioButton ID="rbAllowIdxSiteCont" runat="server" />
<xc:xcLabel ID="lblModifyIdxSiteCont" runat="server" />
<xc:xcRadioButton ID="rbNotAllowIdxSiteCont" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<xc:xcCheckBox ID="cbModifyAPXPageCont" runat="server" />
<xc:xcLabel ID="lblModifyAPXPageCont" runat="server" />
<xc:xcRadioButton ID="rbNotIndxASPX" runat="server" />
<xc:xcLabel ID="lblNotIndxASPX" runat="server" />
<xc:xcRadioButton ID="rbAlwaysIndxASPX" runat="server" />
<xc:xcLabel ID="lblAlwaysIndxASPX" runat="server" />
<xc:xcRadioButton ID="rbNeverIndxASPX" runat="server" />
<xc:xcLabel ID="lblNeverIndxASPX" runat="server" />
<asp:PlaceHolder ID="plOfflineUser" runat="server" />
<xc:xcCheckBox ID="cbModifyOfflineClient" runat="server" />
<xc:xcLabel ID="lblModifyOfflineClientName" runat="server" />
<xc:xcLabel ID="lblModifyOfflineClient" runat="server" />
<xc:xcRadioButton ID="rbOfflineYes" runat="server" />
<xc:xcRadioButton ID="rbOfflineNo" runat="server" />
<asp:PlaceHolder ID="phRSS" runat="server" />
<xc:xcPlusButton ID="XcPlusRSS" runat="server" />
<xc:xcLabel ID="lblRSSHeader" runat="server" />
<xc:xcMultiView ID="mvRSS" runat="server">
<xc:xcView ID="XcView2" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="cbModifyRSSFeed" runat="server" />
<xc:xcLabel ID="lblModifyRSSFeed" runat="server" />
<xc:xcRadioButton ID="rbAllowRSSFeeds" runat="server" />
<xc:xcLabel ID="lblAllowRSSFeeds" runat="server" />
<xc:xcRadioButton ID="rbNotAllowRSSFeeds" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<xc:xcCheckBox ID="cbRSSAdv" runat="server" />
<xc:xcLabel ID="lblRSSAdv" runat="server" />
<xc:xcLabel ID="lblRSSAdvDesc" runat="server" />
<xc:xcLabel ID="lblRSSCopyright" runat="server" />
<xc:xcTextBox ID="txtRSSCopyright" runat="server" />
<xc:xcLabel ID="lblRSSManagingEditor" runat="server" />
<xc:xcTextBox ID="txtRSSManagingEdtr" runat="server" />
<xc:xcLabel ID="lblRSSWebMaster" runat="server" />
<xc:xcTextBox ID="txtRSSWebMaster" runat="server" />
<xc:xcLabel ID="lblRSSTTL" runat="server" />
<xc:xcTextBox ID="txtRSSTTL" runat="server" />
<xc:xcPlusButton ID="XcPlusCustomProperties" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcMultiView ID="mvCustomProperties" runat="server">
<xc:xcView ID="XcView3" runat="server" />
</xc:xcMultiView>
<xc:xcCheckBox ID="cbModifyCustomProperties" runat="server" />
<asp:PlaceHolder ID="CustomPropertiesPlaceHolder" runat="server" />
</asp:Content>
