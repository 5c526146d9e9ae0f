<%@ Control Language="C#" Inherits="xcAdmin.UserControls.xcTaxonomyTree" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<xc:xcPanel ID="pnlTree" runat="server" />
<xc:xcTreeView ID="xcTree" runat="server" OnNodeExpand="xcTree_NodeExpand" />
