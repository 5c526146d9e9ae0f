<%@ Page Language="C#" Inherits="xcAdmin.xcDuplicatePermissions" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="Selection1" Src="~/Selection1.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcRadioButton ID="rbInheritNextLevel" runat="server" />
<xc:xcRadioButton ID="rbInheritAll" runat="server" />
<xc:xcRadioButton ID="rbUniqueDupLists" runat="server" />
<xc:xcRadioButton ID="rbLeaveUnique" runat="server" />
<asp:UpdatePanel ID="UpdDupFarm" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcLabel ID="lblTarget" runat="server" />
<xc:xcCheckBox ID="cbBackupFirst" runat="server" />
<xc:xcCheckBox ID="cbReplacePerms" runat="server" />
<xc:xcCheckBox ID="cbUniqueDupLists" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcRadioButton ID="rbMergeMembers" runat="server" />
<xc:xcRadioButton ID="rbReplaceMembers" runat="server" />
<xc:xcRadioButton ID="rbDoNotCopy" runat="server" />
<uc:Selection1 ID="Selection91" runat="server" />
<xc:xcPanel ID="pnlValidateFarm" runat="server" />
<xc:xcLabel ID="lblDuplicateToFarm" runat="server" />
<xc:xcButton ID="btnYes" runat="server" OnClick="btnYes_Click" />
<xc:xcButton ID="btnNo" runat="server" OnClick="btnNo_Click" />
</asp:Content>
