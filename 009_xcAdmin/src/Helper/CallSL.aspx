<%@ Page Language="C#" Inherits="selraDex.Web.CallSL" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<xc:xcLabel ID="labelTitle" runat="server" />
<xc:xcHyperLink ID="lnkHelp" runat="server" />
</form>
</body>
</html>
