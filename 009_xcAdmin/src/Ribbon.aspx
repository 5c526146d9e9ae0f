<%@ Page Language="C#" Inherits="xcAdmin.Ribbon" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<asp:UpdatePanel ID="updRibbon" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanel1" runat="server" />
<telerik:RadRibbonBar ID="TopRibbon" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanel2" runat="server" />
<xc:xcDropDownList ID="drpTypes" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcTextBox ID="txtEntries" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcTextBox ID="txtSkin" runat="server" />
<xc:xcButton ID="btnLoad" runat="server" OnClick="btnLoad_Click" />
<xc:xcButton ID="btnLoad1" runat="server" OnClick="btnLoad1_Click" />
</form>
</body>
</html>
