<%@ Page Language="C#" Inherits="xcAdmin.xcDeleteLists" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updtDeleteListMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="titleBoxExport" runat="server" />
<xc:xcTitleBox ID="titleBoxDelete" runat="server" />
<xc:xcTitleBox ID="titleBoxTrust" runat="server" />
</asp:Content>
