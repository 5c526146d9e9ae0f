<%@ Page Language="C#" Inherits="xcAdmin.Helper.LicenseActivate" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<xc:xcLabel ID="lblKey" runat="server" />
<xc:xcTextBox ID="txtLicense" runat="server" />
<xc:xcLabel ID="lblStatus" runat="server" />
<xc:xcButton ID="btnActivate" runat="server" OnClick="btnActivate_Click" />
</form>
</body>
</html>
