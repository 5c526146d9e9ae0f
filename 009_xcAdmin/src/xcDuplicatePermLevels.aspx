<%@ Page Language="C#" Inherits="xcAdmin.xcDuplicatePermLevels" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblModel" runat="server" />
<xc:xcLabel ID="lblSource" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcDropDownList ID="levelsDropDown" runat="server" />
<xc:xcHyperLink ID="lnkLevels" runat="server" />
<xc:xcLabel ID="lblWarning" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<xc:xcRadioButton ID="rbAddToRootSite" runat="server" />
<xc:xcRadioButton ID="rbBreakInheritance" runat="server" />
<xc:xcRadioButton ID="rbSkipIt" runat="server" />
<xc:xcCheckBox ID="chkOverride" runat="server" />
</asp:Content>
