<%@ Page Language="C#" Inherits="xcAdmin.Error" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcTextBox ID="txtError" runat="server" />
</asp:Content>
