<%@ Page Language="C#" Inherits="xcAdmin.TestForm3" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:Label ID="Label1" runat="server" />
<asp:TextBox ID="TextBox1" runat="server" />
</form>
</body>
</html>
