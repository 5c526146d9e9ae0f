<%@ Page Language="C#" Inherits="xcAdmin.cpOnlineConfiguration" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="loginO365Form">
<telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
<telerik:RadSkinManager ID="RadSkinManager1" runat="server" />
<telerik:RadFormDecorator ID="RadFormDecorator1" runat="server" />
<asp:UpdatePanel ID="UpdatePanel" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:Image ID="LogoImage" runat="server" />
<asp:Label ID="Title" runat="server" />
<asp:Label ID="InformationLabel" runat="server" />
<asp:Login ID="LoginO365" runat="server" />
<asp:Label ID="LabelLogin" runat="server" />
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:Label ID="OutMessageLabel" runat="server" />
<asp:Button ID="GoToButton" runat="server" />
</form>
</body>
</html>
