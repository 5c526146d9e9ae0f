<%@ Page Language="C#" Inherits="xcAdmin.xcCPLogContentPage" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<telerik:RadScriptManager ID="radScriptManager" runat="server" />
<telerik:RadCodeBlock ID="radCodeBlock" runat="server" />
<telerik:RadAjaxLoadingPanel ID="radAjaxLoadingPanel" runat="server" />
<telerik:RadAjaxPanel ID="radAjaxPanel" runat="server" />
<xc:xcGrid ID="radGrid" runat="server" />
</form>
</body>
</html>
