<%@ Page Language="C#" Inherits="xcAdmin.xcObjProperties" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
</form>
</body>
</html>
