<%@ Control Language="C#" Inherits="xcAdmin.QuickSearch" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:UpdatePanel ID="updSearch" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlSearch" runat="server" />
<xc:xcLabel ID="lblTitle" runat="server" />
<xc:xcLabel ID="lblGroup" runat="server" />
<xc:xcTextBox ID="txtGroupName" runat="server" />
<xc:xcCheckBox ID="chkExpand" runat="server" OnCheckedChanged="chkExpand_CheckedChanged" />
<xc:xcCheckBox ID="chkShowNoPermsGroups" runat="server" OnCheckedChanged="chkShowNoPermsGroups_CheckedChanged" />
<xc:xcLabel ID="lblName" runat="server" />
<xc:xcTextBox ID="txtName" runat="server" />
<asp:ImageButton ID="btnGo" runat="server" OnClick="btnGo_Click" />
<xc:xcLabel ID="lblURL" runat="server" />
<xc:xcTextBox ID="txtURL" runat="server" />
<xc:xcPanel ID="pnlTree" runat="server" />
<xc:xcTreeView ID="tvQSearch" runat="server" OnContextMenuItemClick="tvQSearch_ContextMenuItemClick" OnNodeClick="tvQSearch_NodeClick" OnNodeDrop="tvQSearch_NodeDrop" />
<telerik:RadTreeViewContextMenu ID="EmptyMenu1" runat="server" />
<telerik:RadTreeViewContextMenu ID="FARMSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WAPSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="SITESMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WEBSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="LISTSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="GROUPSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="USERSMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="SubtreeMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="SubtreeMenuList" runat="server" />
