<%@ Page Language="C#" Inherits="xcAdmin.Helper.CPLogin" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<asp:Image ID="imgRobin" runat="server" />
<xc:xcPanel ID="Palel1" runat="server" />
<asp:Login ID="Login_CP" runat="server" />
<xc:xcLabel ID="lblMessage" runat="server" />
<xc:xcButton ID="btnCancel" runat="server" />
</form>
</body>
</html>
