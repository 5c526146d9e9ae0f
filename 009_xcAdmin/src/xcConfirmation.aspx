<%@ Page Language="C#" Inherits="xcAdmin.xcConfirmation" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcLabel ID="lblMsg" runat="server" />
<asp:PlaceHolder ID="Confirmationcbs" runat="server" />
<xc:xcCheckBox ID="chkUnLinkGroup" runat="server" />
<xc:xcCheckBox ID="chkAllMemberGroups" runat="server" />
<xc:xcCheckBox ID="chkMasterGroup" runat="server" />
<xc:xcCheckBox ID="chkMemberGroup" runat="server" />
<xc:xcButton ID="xcOK" runat="server" />
<xc:xcButton ID="xcCancel" runat="server" />
</form>
</body>
</html>
