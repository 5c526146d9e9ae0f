<%@ Page Language="C#" Inherits="xcAdmin.xcTelerikReportVwr" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:UpdatePanel ID="updButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updJS" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcButton ID="btnExpand" runat="server" OnClick="btnExpand_Click" />
<telerik:RadDataPager ID="rdpPager" runat="server" OnPageIndexChanged="rdpPager_PageIndexChanged" OnTotalRowCountRequest="rdpPager_TotalRowCountRequest" OnFieldCreated="rdpPager_FieldCreated" />
<xc:xcButton ID="btnSelectAll" runat="server" />
<xc:xcButton ID="btnCSV" runat="server" />
<xc:xcButton ID="btnOpenGrid" runat="server" OnClick="btnOpenGrid_Click" />
<xc:xcTelerikReportViewer ID="rv1" runat="server" />
<xc:xcLabel ID="lblEmpty3" runat="server" />
<xc:xcLabel ID="lblEmpty" runat="server" />
</form>
</body>
</html>
