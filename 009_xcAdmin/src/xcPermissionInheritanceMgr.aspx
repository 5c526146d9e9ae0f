<%@ Page Language="C#" Inherits="xcAdmin.xcPermissionInheritanceMgr" MasterPageFile="~/xcAdminActions.Master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
</asp:Content>
