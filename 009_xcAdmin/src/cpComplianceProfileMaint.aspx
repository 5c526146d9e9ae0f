<%@ Page Language="C#" Inherits="xcAdmin.cpComplianceProfileMaint" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updTemplateMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcMultiView ID="mvComplianceProfiles" runat="server">
<xc:xcView ID="vwProfileGrid" runat="server" />
<xc:xcView ID="vwTemplateEdit" runat="server" />
</xc:xcMultiView>
<xc:xcPanel ID="pnlProfiles" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTextBox ID="DeleteProfileConfirmationMessage" runat="server" />
<xc:xcTextBox ID="DeleteSearchTermConfirmationMessage" runat="server" />
<xc:xcGrid ID="grdProfiles" runat="server" OnItemCreated="grdProfiles_ItemCreated" OnNeedDataSource="grdProfiles_NeedDataSource" OnSortCommand="grdProfiles_SortCommand" OnItemCommand="grdProfiles_ItemCommand" />
<asp:UpdatePanel ID="updEdit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblProfileAction" runat="server" />
<xc:xcButton ID="btnOK" runat="server" OnClick="btnOK_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
<xc:xcLabel ID="lblProfileTitle" runat="server" />
<xc:xcTextBox ID="txtProfileName" runat="server" />
<xc:xcLabel ID="lblDescription" runat="server" />
<xc:xcTextBox ID="txtDescription" runat="server" />
<xc:xcCheckBox ID="chkPublic" runat="server" />
<xc:xcLabel ID="lblMildWeight" runat="server" />
<xc:xcLabel ID="lblModerateWeight" runat="server" />
<xc:xcLabel ID="lblSevereWeight" runat="server" />
<xc:xcNumericTextBox ID="txtMildWeight" runat="server" />
<xc:xcNumericTextBox ID="txtModerateWeight" runat="server" />
<xc:xcNumericTextBox ID="txtSevereWeight" runat="server" />
<asp:UpdatePanel ID="pnlSearchTerms" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdSearchTerms" runat="server" OnNeedDataSource="grdSearchTerms_NeedDataSource" OnSortCommand="grdSearchTerms_SortCommand" OnItemCommand="grdSearchTerms_ItemCommand" OnItemDataBound="grdSearchTerms_ItemDataBound" />
<asp:UpdatePanel ID="updTerms" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdTerms" runat="server" OnNeedDataSource="grdTerms_NeedDataSource" OnSortCommand="grdTerms_SortCommand" OnPageSizeChanged="grdTerms_PageSizeChanged" OnPageIndexChanged="grdTerms_PageIndexChanged" OnItemCommand="grdTerms_ItemCommand" OnCancelCommand="grdTerms_CancelCommand" OnUpdateCommand="grdTerms_UpdateCommand" OnItemDataBound="grdTerms_ItemDataBound" />
</asp:Content>
