<%@ Page Language="C#" Inherits="xcAdmin.xcSiteMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="SetAudit" Src="~/SetAudit.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:HiddenField ID="UserName" runat="server" />
<asp:HiddenField ID="PanelId" runat="server" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblAdmins" runat="server" />
<xc:xcLabel ID="lblUser" runat="server" />
<xc:xcPanel ID="pnlPicker" runat="server" />
<uc:PeopleEditorControl ID="ctrlPeopleEditor" runat="server" />
<asp:UpdatePanel ID="updChoices" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblQuotaHeader" runat="server" />
<xc:xcCheckBox ID="chckQuota" runat="server" OnCheckedChanged="chckQuota_CheckedChanged" />
<xc:xcDropDownList ID="drpQuotaTemplates" runat="server" OnSelectedIndexChanged="drpQuotaTemplates_SelectedIndexChanged" />
<xc:xcCheckBox ID="chckLimit" runat="server" OnCheckedChanged="chckLimit_CheckedChanged" />
<xc:xcNumericTextBox ID="numLimit" runat="server" />
<xc:xcLabel ID="lblMB1" runat="server" />
<xc:xcLabel ID="lblValidationQuota" runat="server" />
<xc:xcCheckBox ID="chckWarning" runat="server" OnCheckedChanged="chckWarning_CheckedChanged" />
<xc:xcNumericTextBox ID="numWarning" runat="server" />
<xc:xcLabel ID="lblMB2" runat="server" />
<asp:UpdatePanel ID="updPortal" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblPortalHeader" runat="server" />
<xc:xcRadioButton ID="rbPortalNoProc" runat="server" OnCheckedChanged="rbPortalNoProc_CheckedChanged" />
<xc:xcRadioButton ID="rbNoPortal" runat="server" OnCheckedChanged="rbNoPortal_CheckedChanged" />
<xc:xcRadioButton ID="rbPortal" runat="server" OnCheckedChanged="rbPortal_CheckedChanged" />
<xc:xcLabel ID="lblPortalAddress" runat="server" />
<xc:xcTextBox ID="txtPortalAddress" runat="server" />
<xc:xcLabel ID="lblPortalName" runat="server" />
<xc:xcTextBox ID="txtPortalName" runat="server" />
<xc:xcLabel ID="lblAuditHeader" runat="server" />
<uc:SetAudit ID="SetAudit" runat="server" />
<xc:xcPanel ID="pnlSearch" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcCheckBox ID="cbModifySearch" runat="server" OnCheckedChanged="cbModifySearch_OnCheckedChanged" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcRadioButton ID="rbUseCustom" runat="server" OnCheckedChanged="rbUseCustom_OnCheckedChanged" />
<xc:xcTextBox ID="txtSearchCUrl" runat="server" />
<xc:xcLabel ID="XcLabel21" runat="server" />
<xc:xcRadioButton ID="rbDoNotUseCustom" runat="server" OnCheckedChanged="rbDoNotUseCustom_OnCheckedChanged" />
<asp:PlaceHolder ID="phSearch2010Visible" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcDropDownList ID="ddlSearchScopes" runat="server" OnSelectedIndexChanged="ddlSearchScopes_SelectedIndexChanged" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<xc:xcTextBox ID="txtSearchResultPage" runat="server" />
<asp:UpdatePanel ID="updSPDesignerSettings" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="titleBoxSharePointDesignerSettings" runat="server" />
<asp:UpdatePanel ID="updSPAuditTrimming" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="titleBoxSPAuditLogTrimming" runat="server" />
<asp:Timer ID="Timer1" runat="server" OnTick="Timer1_Tick" />
</asp:Content>
