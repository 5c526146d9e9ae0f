<%@ Page Language="C#" Inherits="xcAdmin.UserSelection" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<asp:UpdatePanel ID="updStatus" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblProp" runat="server" />
<xc:xcDropDownList ID="ddlProfileProperty" runat="server" OnSelectedIndexChanged="ddlProfileProperty_SelectedIndexChanged" />
<xc:xcLabel ID="lblPropVal" runat="server" />
<xc:xcDropDownList ID="ddlProfilePropValue" runat="server" />
<xc:xcButton ID="btnOK" runat="server" OnClick="btnOK_Click" />
<xc:xcButton ID="btnReset" runat="server" OnClick="btnReset_Click" />
<xc:xcLabel ID="lblInfo" runat="server" />
</form>
</body>
</html>
