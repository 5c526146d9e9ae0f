<%@ Page Language="C#" Inherits="xcAdmin.UploaderPage" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<asp:FileUpload ID="_fileUpload" runat="server" />
<input type="text" runat="server" id="txtDocumentName" />
<xc:xcButton ID="cmdLoad" runat="server" OnClick="cmdLoad_Click" />
<xc:xcButton ID="cmdClear" runat="server" OnClick="cmdClear_Click" />
</form>
</body>
</html>
