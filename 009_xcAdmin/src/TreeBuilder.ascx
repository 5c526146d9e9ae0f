<%@ Control Language="C#" Inherits="xcAdmin.TreeBuilder" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="QuickSearch" Src="~/QuickSearch.ascx" %>
<asp:UpdatePanel ID="updAll" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updRemove" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updMenu" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlChoice" runat="server" />
<xc:xcLabel ID="lblExplanation" runat="server" />
<xc:xcLabel ID="lblExplanation2" runat="server" />
<uc:QuickSearch ID="QuickSearchUC" runat="server" />
<xc:xcPanel ID="pnlMiddle" runat="server" />
<xc:xcButton ID="btnMoveNode" runat="server" OnClick="btnMoveNode_Click" />
<xc:xcButton ID="btnRemove" runat="server" />
<xc:xcLabel ID="lblTargetTitle" runat="server" />
<asp:LinkButton ID="btnClearAll" runat="server" OnClick="btnClearAll_Click" />
<xc:xcPanel ID="pnlResults" runat="server" />
<xc:xcTreeView ID="trMenu" runat="server" OnNodeDrop="trMenu_NodeDrop" OnNodeCheck="trMenu_NodeCheck" />
