<%@ Page Language="C#" Inherits="xcAdmin.TestForm1" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<telerik:RadScriptManager ID="ScriptManager" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<xc:xcButton ID="XcButton1" runat="server" OnClick="XcButton1_Click" />
<asp:DropDownList ID="DropDownList1" runat="server" />
</form>
</body>
</html>
