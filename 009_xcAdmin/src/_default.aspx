<%@ Page Language="C#" Inherits="xcAdmin._default" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
</form>
</body>
</html>
