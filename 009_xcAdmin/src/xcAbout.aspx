<%@ Page Language="C#" Inherits="xcAdmin.xcAbout" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:UpdatePanel ID="GetlanguageList" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<xc:xcLabel ID="lblMinorTitle" runat="server" />
<xc:xcLabel ID="buildVersion" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcLabel ID="installBuildVersion" runat="server" />
<xc:xcLabel ID="lblVersionTitle" runat="server" />
<xc:xcLabel ID="currentVersion" runat="server" />
<xc:xcLabel ID="lblLicense" runat="server" />
<xc:xcLabel ID="lblLicensed" runat="server" />
<xc:xcLabel ID="lblCopyRight" runat="server" />
<asp:LinkButton ID="btnLanguages" runat="server" />
</form>
</body>
</html>
