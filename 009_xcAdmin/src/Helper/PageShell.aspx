<%@ Page Language="C#" Inherits="xcAdmin.Helper.PageShell" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcButton ID="btnOK" runat="server" OnClick="btnOK_Click" />
</asp:Content>
