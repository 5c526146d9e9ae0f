<%@ Page Language="C#" Inherits="xcAdmin.xcSelection" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="Selection1" Src="~/Selection1.ascx" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:UpdatePanel ID="UpdatePanel11" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updMenu" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadMenu ID="SelectionMenu" runat="server" OnItemClick="SelectionMenu_ItemClick" />
<uc:Selection1 ID="Selection1" runat="server" />
<xc:xcHyperLink ID="lnkClose" runat="server" />
</form>
</body>
</html>
