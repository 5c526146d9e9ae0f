<%@ Page Language="C#" Inherits="xcAdmin.Governance.Categories" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
<xc:xcHyperLink ID="lnkHelp" runat="server" />
</form>
</body>
</html>
