<%@ Page Language="C#" Inherits="xcAdmin.ListItemsPicker" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
<asp:ScriptManager runat="server" />
<asp:UpdatePanel ID="updUpper" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updTree" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updGrid" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updTotal" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<xc:xcCheckBox ID="chckShowAllSelected" runat="server" OnCheckedChanged="chckShowAllSelected_CheckedChanged" />
<xc:xcCheckBox ID="chckList" runat="server" />
<xc:xcLabel ID="lblViews" runat="server" />
<xc:xcDropDownList ID="ddViews" runat="server" OnSelectedIndexChanged="ddViews_SelectedIndexChanged" />
<xc:xcCheckBox ID="cbShowUniqueOnly" runat="server" OnCheckedChanged="cbShowUniqueOnly_CheckedChanged" />
<telerik:RadSplitter ID="RadSplitter1" runat="server" />
<telerik:RadPane ID="RadPane1" runat="server" />
<xc:xcTreeView ID="xcTree" runat="server" OnNodeExpand="xcTree_NodeExpand" OnNodeClick="xcTree_NodeClick" />
<telerik:RadSplitBar ID="RadSplitbar1" runat="server" />
<telerik:RadPane ID="Radpane2" runat="server" />
<xc:xcGrid ID="RadGrid1" runat="server" OnPageIndexChanged="RadGrid1_PageIndexChanged" OnSortCommand="RadGrid1_SortCommand" OnNeedDataSource="RadGrid1_NeedDataSource" OnColumnCreating="RadGrid1_ColumnCreating" OnItemCommand="RadGrid1_ItemCommand" OnItemDataBound="RadGrid1_ItemDataBound" OnItemCreated="RadGrid1_ItemCreated" OnItemEvent="RadGrid1_ItemEvent" />
<xc:xcLabel ID="lblTotal" runat="server" />
<xc:xcLabel ID="lblTotalCount" runat="server" />
<xc:xcButton ID="btnUpdTotal" runat="server" OnClick="btnUpdTotal_Click" />
<xc:xcCheckBox ID="chkBxSelectAll" runat="server" />
<xc:xcButton ID="btnApply" runat="server" OnClick="btnApply_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
<xc:xcButton ID="btnReset" runat="server" OnClick="btnReset_Click" />
</form>
</body>
</html>
