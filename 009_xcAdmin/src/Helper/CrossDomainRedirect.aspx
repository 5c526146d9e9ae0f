<%@ Page Language="C#" Inherits="xcAdmin.Helper.CrossDomainRedirect" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
</form>
</body>
</html>
