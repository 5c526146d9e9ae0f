<%@ Page Language="C#" Inherits="xcAdmin.UnderConstruction" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<xc:xcLabel ID="Label1" runat="server" />
</form>
</body>
</html>
