<%@ Page Language="C#" Inherits="xcAdmin.xcAutoAddUsersToCP" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlAll" runat="server" />
<xc:xcLabel ID="lblAddUsersBasedOn" runat="server" />
<xc:xcCheckBox ID="chkIncludeSCAdmins" runat="server" />
<xc:xcCheckBox ID="chkIncludeOwners" runat="server" />
<asp:UpdatePanel ID="updDirectPerm" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcCheckBox ID="chkIncludePermissions" runat="server" OnCheckedChanged="chkIncludePermissions_CheckedChanged" />
<xc:xcDropDownList ID="ddlPermissions" runat="server" />
<xc:xcCheckBox ID="chkUseParentPermissions" runat="server" />
<xc:xcLabel ID="lblCPSecurityGroups" runat="server" />
<xc:xcDropDownList ID="ddlCPSecurityGroups" runat="server" />
</asp:Content>
