<%@ Page Language="C#" Inherits="xcAdmin.xcTask" MasterPageFile="~/xcAdminActions.Master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<div runat="server" id="lblConfig"></div>
</asp:Content>
