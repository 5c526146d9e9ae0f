<%@ Control Language="C#" Inherits="xcAdmin.UserControls.xcTaxonomyGrid" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<xc:xcGrid ID="xcGrid1" runat="server" OnItemDataBound="xcGrid1_ItemDataBound" />
