<%@ Page Language="C#" Inherits="xcAdmin.Helper.Download" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<xc:xcButton ID="btnDownload" runat="server" OnClick="btnDownload_Click" />
</form>
</body>
</html>
