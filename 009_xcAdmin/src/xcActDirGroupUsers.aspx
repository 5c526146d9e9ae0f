<%@ Page Language="C#" Inherits="xcAdmin.xcActDirGroupUsers" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcLabel ID="lblGroup" runat="server" />
<xc:xcLabel ID="lblGroupName" runat="server" />
<xc:xcLabel ID="lblWarning" runat="server" />
<xc:xcGrid ID="grdGroupMembers" runat="server" />
</form>
</body>
</html>
