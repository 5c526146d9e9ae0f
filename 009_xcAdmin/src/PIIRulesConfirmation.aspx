<%@ Page Language="C#" Inherits="xcAdmin.PIIRulesConfirmation" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<xc:xcLabel ID="PageLmabel" runat="server" />
<xc:xcLabel ID="UserActionLabel" runat="server" />
<xc:xcLabel ID="WarningLabel" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<table><tr runat="server" id="DataConfirm"></tr></table>
<xc:xcGrid ID="ApprovalGrid" runat="server" />
<xc:xcLabel ID="DeleteLabel" runat="server" />
<xc:xcButton ID="ConfirmButton" runat="server" />
<xc:xcButton ID="CancelButton" runat="server" />
<img runat="server" id="LoadImage" />
</form>
</body>
</html>
