<%@ Page Language="C#" Inherits="xcAdmin.xcGovernancePolicy" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="Selection1" Src="~/Selection1.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcGovernanceWizard" Src="~/xcGovernanceWizard.ascx" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
<asp:ScriptManager runat="server" />
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager2" runat="server" OnAjaxRequest="RadAjaxManager2_AjaxRequest" />
<telerik:RadAjaxLoadingPanel ID="loadingPanel1" runat="server" />
<xc:xcPanel ID="LoadPanel" runat="server" />
<xc:xcLabel ID="lblManageGovPolicyTitle" runat="server" />
<xc:xcLabel ID="lblLoggedInUser" runat="server" />
<xc:xcHyperLink ID="lnkHelp" runat="server" />
<asp:UpdatePanel ID="updStatus" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblStatus" runat="server" />
<asp:Timer ID="TimerMaster1" runat="server" />
<asp:UpdatePanel ID="updWizardPolicy" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcMultiView ID="mvGovPolicy" runat="server">
<xc:xcView ID="vwGovPolicies" runat="server" />
<xc:xcView ID="vwGovWizard" runat="server" />
<xc:xcView ID="vwGovPolicyInstanceSelection" runat="server" />
</xc:xcMultiView>
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdGovPolicy" runat="server" OnNeedDataSource="grdGovPolicy_NeedDataSource" OnSortCommand="grdGovPolicy_SortCommand" OnDeleteCommand="grdGovPolicy_DeleteCommand" OnItemCommand="grdGovPolicy_ItemCommand" OnUpdateCommand="grdGovPolicy_UpdateCommand" />
<uc:xcGovernanceWizard ID="GovernanceWizard" runat="server" />
<xc:xcLabel ID="lblWizardInstanceTitle" runat="server" />
<xc:xcLabel ID="lblInstance" runat="server" />
<xc:xcTextBox ID="txtInstanceName" runat="server" />
<xc:xcPanel ID="pnlSelection" runat="server" />
<uc:Selection1 ID="InstanceScopeSelection" runat="server" />
<asp:UpdatePanel ID="updInstanceButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnAddInstance" runat="server" />
<xc:xcButton ID="btnUpdateInstance" runat="server" />
<xc:xcButton ID="btnCancelInstance" runat="server" />
</form>
</body>
</html>
